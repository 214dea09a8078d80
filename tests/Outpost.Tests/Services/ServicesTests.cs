/*
 * Tests that start the game through OutpostRun against a backend, run it until bootstrapped, and
 * then check localisation, audio, notifications, analytics and asset bundles through the views and
 * managers a player would reach. Each test opens with Isolated.Run(this) and skips its body when
 * that returns true. Tests that check what survives a restart keep the player data and the users
 * file in a temporary folder. They dispose the first run and then call a ServicesSecondStarts
 * method by name in a fresh context with those same paths. The folder is deleted in a finally
 * block. OpenSettings and Part are shared by both classes, so the second starts open the settings
 * panel exactly as the first starts do.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Firebase.Analytics;
using Firebase.Messaging;
using OutpostServer;
using Pellabex.Outpost.Audio;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.UI.Components;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outpost.Tests.Services
{
    // The services that start-up wires (localisation, audio, notifications, analytics, asset bundles), each
    // reached from the start of the program against the backend stand-in.
    public class ServicesTests
    {
        // Localisation /////////////////////////////////////////////////////////////////////////////////////////////////

        [Fact]
        public void SavedLanguageChoiceWinsOverTheSystemLanguage()
        {
            if (Isolated.Run(this)) return;

            // The UI culture decides the system language the run sees. It is saved here so the
            // finally block can put it back after the test changes it.
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // The player data and the users file both live under this one folder, so the second
            // start reads only what the first run left. Deleting the folder in finally covers
            // failed assertions too.
            string folder = NewFolder("outpost-language");
            try
            {
                string dataPath = Path.Combine(folder, "player");
                string usersFile = Path.Combine(folder, "users.json");
                // With es-ES the system language is Spanish, which the first start maps to the
                // "Es" language id.
                CultureInfo.CurrentUICulture = new CultureInfo("es-ES");
                // The using block ends and disposes this run before the second start opens the
                // same two paths.
                using (OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile))
                {
                    run.RunUntilBootstrapped();

                    // The system language, with the texts of the model's locale rows
                    Assert.Equal("Es", LocalisationManager.CurrentLanguageId);
                    Assert.Equal("Sí", LocalisationManager.GetLocale("option_yes"));

                    // The player switches language in the settings
                    SettingPanelView settings = OpenSettings(run);
                    // From Es a single click lands on En, as the next two assertions pin.
                    settings.SwitchLanguageButtonClick();
                    Assert.Equal("En", LocalisationManager.CurrentLanguageId);
                    Assert.Equal("Yes", LocalisationManager.GetLocale("option_yes"));
                }

                // LanguageSecondStart is called by name with the same paths. It checks that the
                // stored En choice beats the still-Spanish system language.
                Isolated.InFreshContext(typeof(ServicesSecondStarts), nameof(ServicesSecondStarts.LanguageSecondStart), dataPath, usersFile);
            }
            finally
            {
                // Restored before the folder goes, whether or not the test passed.
                CultureInfo.CurrentUICulture = culture;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SystemLanguageWithoutLocaleRowsStartsWithEnglishTexts()
        {
            if (Isolated.Run(this)) return;

            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                // The model holds En and Es rows only
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                using OutpostRun run = OutpostRun.Start();
                run.RunUntilBootstrapped();

                // The language id still follows the system culture ("Fr") while the text below
                // comes from the En rows. The id and the source of the texts can therefore differ.
                Assert.Equal("Fr", LocalisationManager.CurrentLanguageId);
                Assert.Equal("Yes", LocalisationManager.GetLocale("option_yes"));

                // Every language the bootstrap adds is known, Japanese ("Ja") included
                Assert.True(LocalisationManager.HasLanguage(SystemLanguage.Japanese));
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        // Audio ////////////////////////////////////////////////////////////////////////////////////////////////////////

        [Fact]
        public void VolumesSetInTheSettingsAreKeptForTheNextStart()
        {
            if (Isolated.Run(this)) return;

            // The volumes must outlive this run, so the paths sit in a folder of their own as in
            // the language test.
            string folder = NewFolder("outpost-volumes");
            try
            {
                string dataPath = Path.Combine(folder, "player");
                string usersFile = Path.Combine(folder, "users.json");
                using (OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile))
                {
                    run.RunUntilBootstrapped();

                    // The sliders call the panel as the prefab wires them
                    SettingPanelView settings = OpenSettings(run);
                    Slider sfx = Part<Slider>(settings, "effectVolumeSlider");
                    Slider music = Part<Slider>(settings, "musicVolumeSlider");
                    sfx.onValueChanged.AddListener(settings.EffectVolumeSliderValueChanged);
                    music.onValueChanged.AddListener(settings.MusicVolumeSliderValueChanged);
                    // Setting value raises onValueChanged, which reaches the panel's handlers
                    // through the listeners added above.
                    sfx.value = 0.25f;
                    music.value = 0.5f;

                    // The mixer's exposed volumes, in decibels, read back as the sliders' values
                    Assert.Equal(0.25f, AudioManager.Instance.GetGroupVolume("SfxVolume"), 2);
                    Assert.Equal(0.5f, AudioManager.Instance.GetGroupVolume("MusicVolume"), 2);

                    // What the first run's name popup and tutorial match leave on the backend
                    OutpostServer.User user = run.Backend.Users.Get(AppUser.Instance.Id);
                    user.Name = "Kestrel";
                    user.TutorialComplete = true;
                    run.Backend.Users.Save();
                }

                // VolumesSecondStart checks that the stored volumes come back, that the menu music
                // plays at them and that it fades out.
                Isolated.InFreshContext(typeof(ServicesSecondStarts), nameof(ServicesSecondStarts.VolumesSecondStart), dataPath, usersFile);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EventSoundsPlayOnTheirEventAndGoBackToThePool()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();

            // A sound for two occurrences of an event, with a clip from the initial bundle
            Host.Call(() =>
            {
                // The effect volume of 0.5 times the trigger's 0.8 gives the 0.4 asserted on each
                // source below. The count of 2 lets only two of the three dispatches play.
                OutpostAudioManager.SfxVolume = 0.5f;
                OutpostAudioManager.AddAudioSfxEventTrigger("RewardManager.RewardOpen", new AudioSfxEventTrigger("sfx_explosion", 0.8f, count: 2));
                for (int i = 0; i < 3; i++)
                {
                    EventManager.Dispatch(null, "RewardManager.RewardOpen");
                }
            });

            // Only sources that currently hold the clip are counted, so the third dispatch adds
            // none.
            AudioSource[] played = OutpostRun.FindAll<AudioSource>().Where(s => s.clip != null && s.clip.name == "sfx_explosion").ToArray();
            Assert.Equal(2, played.Length);
            Assert.All(played, s => Assert.Equal(0.4f, s.volume, 3));

            // Both sources go back to the pool once played
            run.RunFor(1f);
            Assert.DoesNotContain(OutpostRun.FindAll<AudioSource>(), s => s.clip != null && s.clip.name == "sfx_explosion");
        }

        // Notifications ////////////////////////////////////////////////////////////////////////////////////////////////

        [Fact]
        public void AllowingNotificationsSchedulesRemindersAndSendsThePushToken()
        {
            if (Isolated.Run(this)) return;

            string folder = NewFolder("outpost-notifications");
            try
            {
                string dataPath = Path.Combine(folder, "player");
                string usersFile = Path.Combine(folder, "users.json");
                using (OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile))
                {
                    run.RunUntilBootstrapped();
                    // Bootstrap alone schedules nothing; reminders wait for the permission.
                    Assert.Empty(EtceteraAndroid.ScheduledNotifications);

                    // The tutorial pages ask for the permission; the player accepts
                    run.RunUntil(() => OutpostRun.Find<TutorialSplashPanelView>() != null && OutpostRun.Find<PopupView>() != null, "the permission popup");
                    OutpostRun.Find<PopupView>().OptionButtonClick(1);

                    // GetInt falls back to 0 when the key is missing, so 1 can only come from the
                    // accepted popup.
                    Assert.Equal(1, PlayerPrefs.GetInt("notifications_enabled", 0));
                    AssertReminders();

                    // The push service hands a token over: it reaches the user on the backend
                    ServicesSecondStarts.AssertTokenReachesTheBackend(run, "push-token-1");
                }

                // The next start schedules them again and listens for the token
                Isolated.InFreshContext(typeof(ServicesSecondStarts), nameof(ServicesSecondStarts.NotificationsSecondStart), dataPath, usersFile);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The short and long reminders: 1 and 3 days (the backend's config) counted from today's reminder hour
        internal static void AssertReminders()
        {
            // Ordering by secondsFromNow makes index 0 the short reminder and index 1 the long
            // one.
            AndroidNotificationConfiguration[] reminders = EtceteraAndroid.ScheduledNotifications.Values.OrderBy(n => n.secondsFromNow).ToArray();
            Assert.Equal(2, reminders.Length);
            // Today's reminder hour can lie up to a day before or after now. One day from it
            // therefore falls between 0 and 2 days from now, and three days between 2 and 4 days.
            Assert.InRange(reminders[0].secondsFromNow, 0, 2 * 86400);
            Assert.InRange(reminders[1].secondsFromNow, 2 * 86400, 4 * 86400);
            Assert.All(reminders, n => Assert.Equal(LocalisationManager.GetLocale("reminder_notification_title"), n.title));
            // The short reminder's key in PlayerPrefs is checked as well as the scheduled entries.
            Assert.True(PlayerPrefs.HasKey(NotificationManager.ShortReminderNotificationKey));
        }

        // Analytics ////////////////////////////////////////////////////////////////////////////////////////////////////

        [Fact]
        public void GameEventsReachFirebaseAndUnityAnalytics()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();

            // Once bootstrapped, collection is on, the Firebase user id is the app user's id as
            // text, and the Config bootstrap step has been logged.
            Assert.True(FirebaseAnalytics.CollectionEnabled);
            Assert.Equal(AppUser.Instance.Id.ToString(), FirebaseAnalytics.UserId);
            Assert.Contains(FirebaseAnalytics.LoggedEvents, e => e.Name == "FirstBootstrapStep" && e.Parameters.Any(p => p.Name == "step" && (string) p.Value == "Config"));

            // A settings event goes to both, with the user's properties for Unity Analytics
            OpenSettings(run).SwitchLanguageButtonClick();
            // The event's id parameter carries the language the click switched to.
            Assert.Contains(FirebaseAnalytics.LoggedEvents, e => e.Name == "SwitchLanguage" && e.Parameters.Any(p => p.Name == "id" && (string) p.Value == LocalisationManager.CurrentLanguageId));
            // The last SwitchLanguage record is a Custom event. Its data carries the user property
            // u:level, stored as the string "1".
            UnityEngine.Analytics.AnalyticsRecord record = UnityEngine.Analytics.Analytics.Records.Last(r => r.Name == "SwitchLanguage");
            Assert.Equal("Custom", record.Kind);
            Assert.Equal("1", record.Data["u:level"]);
        }

        // Asset bundles ////////////////////////////////////////////////////////////////////////////////////////////////

        [Fact]
        public void AssetBundlesDownloadOnceThenLoadFromTheCache()
        {
            if (Isolated.Run(this)) return;

            string folder = NewFolder("outpost-bundles");
            try
            {
                string dataPath = Path.Combine(folder, "player");
                string usersFile = Path.Combine(folder, "users.json");
                string serverData = Path.Combine(folder, "server");
                using (OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile))
                {
                    run.RunUntilBootstrapped();

                    Assert.NotNull(AssetManager.GetAssetBundle("initial"));
                    Assert.True(AssetManager.HasObject<AudioClip>("menu_music"));
                    // The downloaded bundle is written under the player's data path. That file is
                    // what the second start has to load from.
                    Assert.True(File.Exists(Path.Combine(dataPath, "UnityCache", "initial", "3.bundle")));

                    // The next start's backend holds the same model but no bundle files
                    CopyFolder(run.Backend.Data.Folder, serverData);
                    Directory.Delete(Path.Combine(serverData, "asset_bundles"), true);
                }

                // serverData is passed as well, because BundlesSecondStart starts its own backend
                // on it.
                Isolated.InFreshContext(typeof(ServicesSecondStarts), nameof(ServicesSecondStarts.BundlesSecondStart), dataPath, usersFile, serverData);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // Helpers //////////////////////////////////////////////////////////////////////////////////////////////////////

        // The settings panel, as the main menu's settings button opens it
        internal static SettingPanelView OpenSettings(OutpostRun run)
        {
            OutpostRun.Find<MainMenuPanelView>().SettingButtonClick();
            // A short run lets the panel open before it is looked up. The NotNull assertion fails
            // the test if it never appeared.
            run.RunFor(0.05f);
            SettingPanelView settings = OutpostRun.Find<SettingPanelView>();
            Assert.NotNull(settings);
            return settings;
        }

        // A UI part the view's prefab holds (the child named after its field)
        internal static T Part<T>(Component view, string field) where T : Component
        {
            // Transform.Find with a plain name searches the view's direct children only. A missing
            // child fails the assertion. A child without a T component makes GetComponent return
            // null.
            Transform part = view.transform.Find(field);
            Assert.NotNull(part);
            return part.GetComponent<T>();
        }

        private static string NewFolder(string prefix)
        {
            // A GUID in "N" format (32 hex digits, no hyphens) keeps every test run in a folder of
            // its own.
            string folder = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void CopyFolder(string from, string to)
        {
            // Files are copied recursively and each target directory is created first. Empty
            // directories are not copied, and File.Copy throws if a target file already exists.
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }

    // The second starts of the tests above, each in a fresh copy of the game (Isolated.InFreshContext)
    public static class ServicesSecondStarts
    {
        public static void LanguageSecondStart(string dataPath, string usersFile)
        {
            using OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile);
            run.RunUntilBootstrapped();

            // The system language is still Spanish here, so the "En" below can only come from the
            // choice stored by the first start.
            Assert.Equal(SystemLanguage.Spanish, Application.systemLanguage);
            Assert.Equal("En", LocalisationManager.CurrentLanguageId);
            Assert.Equal("Yes", LocalisationManager.GetLocale("option_yes"));
        }

        public static void VolumesSecondStart(string dataPath, string usersFile)
        {
            using OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile);
            run.RunUntilBootstrapped();

            // Both volumes come back from the player data written in the first start, matching the
            // slider values set there.
            Assert.Equal(0.25f, OutpostAudioManager.SfxVolume);
            Assert.Equal(0.5f, OutpostAudioManager.MusicVolume);
            Assert.Equal(0.25f, AudioManager.Instance.GetGroupVolume("SfxVolume"), 2);

            // The menu music plays at the music volume
            AudioSource menuMusic = OutpostRun.FindAll<AudioSource>().Single(s => s.isPlaying && s.clip != null && s.clip.name == "menu_music");
            Assert.True(menuMusic.loop);
            Assert.Equal(0.5f, menuMusic.volume);

            // The music fades out (as OutpostApp does when leaving for a match)
            OutpostAudioManager.StopMusic(0.5f);
            run.RunFor(0.25f);
            Assert.InRange(menuMusic.volume, 0.1f, 0.4f);
            run.RunFor(0.5f);
            Assert.False(menuMusic.isPlaying);

            SettingPanelView settings = ServicesTests.OpenSettings(run);
            // The sliders open at the restored values rather than at their prefab defaults.
            Assert.Equal(0.25f, ServicesTests.Part<Slider>(settings, "effectVolumeSlider").value);
            Assert.Equal(0.5f, ServicesTests.Part<Slider>(settings, "musicVolumeSlider").value);
        }

        public static void NotificationsSecondStart(string dataPath, string usersFile)
        {
            using OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile);
            run.RunUntilBootstrapped();

            ServicesTests.AssertReminders();
            // A new token is delivered, so it can only reach the backend if this start listens for
            // tokens again.
            AssertTokenReachesTheBackend(run, "push-token-2");
        }

        internal static void AssertTokenReachesTheBackend(OutpostRun run, string token)
        {
            // The token is handed over first, and then the run is driven until the backend user
            // stores it. The string names what RunUntil was waiting for.
            FirebaseMessaging.DeliverToken(token);
            uint id = AppUser.Instance.Id;
            run.RunUntil(() => run.Backend.Users.Get(id).NotificationToken == token, "the token on the backend");
        }

        public static void BundlesSecondStart(string dataPath, string usersFile, string serverData)
        {
            using OutpostRun run = OutpostRun.Start(backend: false, dataPath: dataPath);
            using Backend backend = Backend.Start(new BackendOptions { HttpPort = run.Port, DataFolder = serverData, UsersFile = usersFile });
            run.RunUntilBootstrapped();

            // The bundle and its menu music still load although the backend has no bundle files,
            // so they come from the cache.
            Assert.NotNull(AssetManager.GetAssetBundle("initial"));
            Assert.True(AssetManager.HasObject<AudioClip>("menu_music"));
        }
    }
}
