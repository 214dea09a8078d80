using System.IO;
using Pellabex.Outpost;
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outpost.Tests.Bootstrap
{
    // The start of the app, from Player's scenes to BootstrapComplete, against the backend stand-in.
    public class BootstrapTests
    {
        [Fact]
        public void NewUserBootstrapsToCompletion()
        {
            // Outside the fresh context this runs the method there and returns true, so the body
            // only ever executes inside it.
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start();
            run.RunUntil(() => SplashScreenPanelView.Instance != null, "the splash");
            SplashScreenPanelView splash = SplashScreenPanelView.Instance;
            // The loading tips turning active is the visible sign that config has arrived; a
            // missing child would make Find return null and the wait would throw.
            run.RunUntil(() => splash.transform.Find("loadingTipsGameObject").gameObject.activeSelf, "the loading tips once config is in");

            run.RunUntilBootstrapped();

            AppUser user = AppUser.Instance;
            Assert.NotNull(user);
            Assert.True(OutpostApp.Instance.Bootstrapped);
            // The id is compared as an int because PlayerPrefs stores ints; the -1 default makes a
            // missing key fail rather than match.
            Assert.Equal((int) user.Id, PlayerPrefs.GetInt("user_id", -1));
            Assert.Equal(user.Uid, PlayerPrefs.GetString("user_uid"));
            Assert.Equal(user.Uid, run.Backend.Users.Get(user.Id).Uid);
            // Exactly one backend user proves the start created a single account.
            Assert.Single(run.Backend.Users.All);
        }

        [Fact]
        public void FirstRunAsksForTheUserNameAndSavesIt()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            // A new user has no name yet, and that empty name is what leads to the name popup.
            Assert.True(string.IsNullOrEmpty(AppUser.Instance.Name));

            // The tutorial pages, then the name popup over the loading panel
            run.RunUntil(() => OutpostRun.Find<TutorialSplashPanelView>() != null, "the tutorial pages");
            TutorialSplashPanelView tutorial = OutpostRun.Find<TutorialSplashPanelView>();
            // The next button is clicked three times in a row, with no frames stepped between the
            // clicks.
            for (int page = 0; page < 3; page++)
            {
                Click(tutorial, "nextButton");
            }
            run.RunUntil(() => OutpostRun.Find<UserNameSelectionPopupView>() != null, "the user name popup");
            Assert.NotNull(OutpostRun.Find<LoadingPanelView>());
            // A short run lets the tutorial panel close before its absence is asserted.
            run.RunFor(0.1f);
            Assert.Null(OutpostRun.Find<TutorialSplashPanelView>());

            UserNameSelectionPopupView popup = OutpostRun.Find<UserNameSelectionPopupView>();
            Button accept = Part<Button>(popup, "acceptButton");
            // Accept stays disabled until the input field holds text, so both states are checked
            // around setting it.
            Assert.False(accept.interactable);
            Part<TMP_InputField>(popup, "inputField").text = "Kestrel";
            Assert.True(accept.interactable);
            accept.onClick.Invoke();

            run.RunUntil(() => AppUser.Instance.Name == "Kestrel", "the name to be set");
            Assert.Equal("Kestrel", run.Backend.Users.Get(AppUser.Instance.Id).Name);
            run.RunFor(0.1f);
            Assert.Null(OutpostRun.Find<UserNameSelectionPopupView>());
        }

        [Fact]
        public void BootstrapErrorShowsAPopupWhoseOptionRetries()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start(backend: false);
            run.RunUntil(() => run.BootstrapErrorStep != null, "the bootstrap error");
            Assert.Equal(BootstrapStep.Config, run.BootstrapErrorStep);
            run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the error popup");
            Assert.False(run.BootstrapCompleted);

            // The backend must be up before the popup's first option retries, or the retry would
            // fail again.
            run.StartBackend();
            PopupView popup = OutpostRun.Find<PopupView>();
            popup.OptionButtonClick(0);

            run.RunUntilBootstrapped();
            Assert.NotNull(AppUser.Instance);
            run.RunFor(0.1f);
            // Uses == null instead of Assert.Null because Unity's overloaded equality reports a
            // destroyed object as null.
            Assert.True(popup == null, "the error popup is gone");
        }

        [Fact]
        public void ReturningUserLogsBackIn()
        {
            if (Isolated.Run(this)) return;

            // A unique temp folder keeps this run's player data and users file apart from every
            // other run; the finally block removes it.
            string folder = Path.Combine(Path.GetTempPath(), "outpost-returning-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                string dataPath = Path.Combine(folder, "player");
                string usersFile = Path.Combine(folder, "users.json");
                uint id;
                using (OutpostRun first = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile))
                {
                    first.RunUntilBootstrapped();
                    id = AppUser.Instance.Id;

                    // What the first run's name popup and tutorial match leave on the backend
                    OutpostServer.User user = first.Backend.Users.Get(id);
                    user.Name = "Kestrel";
                    user.TutorialComplete = true;
                    // Saving writes the edited user to the users file that the second start loads.
                    first.Backend.Users.Save();
                }

                // Only the files carry over into the new context; the id is passed as a string and
                // parsed back there.
                Isolated.InFreshContext(typeof(BootstrapTests), nameof(SecondStart), dataPath, usersFile, id.ToString());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // The second start of ReturningUserLogsBackIn, in a fresh copy of the game
        public static void SecondStart(string dataPath, string usersFile, string id)
        {
            using OutpostRun run = OutpostRun.Start(dataPath: dataPath, usersFile: usersFile);
            run.RunUntilBootstrapped();

            Assert.Equal(uint.Parse(id), AppUser.Instance.Id);
            Assert.Equal("Kestrel", AppUser.Instance.Name);
            Assert.Single(run.Backend.Users.All);
            // These log checks show the Id and Uid login path ran and that no new user was
            // created.
            Assert.Contains(run.Log, line => line.Contains("[BootstrapManager.AuthUserByIdUid] loging using Id and Uid"));
            Assert.DoesNotContain(run.Log, line => line.Contains("creating new user"));
            Assert.DoesNotContain(run.Log, line => line.StartsWith("Exception"));
            Assert.Contains(Firebase.Analytics.FirebaseAnalytics.LoggedEvents, e => e.Name == "BootstrapComplete");

            run.RunFor(0.1f);
            Assert.Null(OutpostRun.Find<SplashScreenPanelView>());
            Assert.Null(OutpostRun.Find<TutorialSplashPanelView>());
            Assert.Contains(OutpostRun.FindAll<AudioSource>(), source => source.isPlaying && source.clip != null && source.clip.name == "menu_music");
        }

        [Fact]
        public void BackButtonClosesTheErrorPopupAndQuits()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start(backend: false);
            run.RunUntil(() => OutpostRun.Find<PopupView>() != null, "the error popup");

            // The error popup registered itself with AndroidBackButtonManager when it was initialised
            Input.SimulateKey(KeyCode.Escape, true);
            run.RunUntil(() => Host.QuitRequested, "the back button to quit");
            Input.SimulateKey(KeyCode.Escape, false);
            run.RunFor(0.1f);
            Assert.Null(OutpostRun.Find<PopupView>());
        }

        [Fact]
        public void PauseAndQuitReachTheApp()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = OutpostRun.Start();
            run.RunUntilBootstrapped();
            var paused = new System.Collections.Generic.List<bool>();
            bool quit = false;
            Pellabex.Parzival.Event.EventManager.On(OutpostApp.EventApplicationPause, (source, data0, data1) => paused.Add((bool) data0));
            OutpostApp.Instance.Quit += source => quit = true;

            // Pausing and then resuming must reach the listener as true followed by false.
            Host.SetPaused(true);
            Host.SetPaused(false);
            Assert.Equal(new[] { true, false }, paused);

            // Application.Quit only raises the quit request; Host.Quit then completes it, which
            // fires the app's Quit event.
            Application.Quit();
            run.RunUntil(() => Host.QuitRequested, "the quit request");
            Host.Quit();
            Assert.True(quit);
        }

        // A UI part the view's prefab holds (the child named after its field)
        private static T Part<T>(Component view, string field) where T : Component
        {
            // The child is looked up by the field's name, and Assert.NotNull fails clearly when
            // the prefab lacks it.
            Transform part = view.transform.Find(field);
            Assert.NotNull(part);
            return part.GetComponent<T>();
        }

        private static void Click(Component view, string buttonField) => Part<Button>(view, buttonField).onClick.Invoke();
    }
}
