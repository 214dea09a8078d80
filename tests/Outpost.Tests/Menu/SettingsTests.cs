/*
 * Drives the settings panel, opened from the main menu's settingButton, and checks what each
 * control leaves behind. Slider, toggle and language changes are checked in PlayerPrefs; link taps
 * are checked in Host.OpenedUrls; the panel's closing and the restart's quit are checked by
 * stepping the run's frames.
 */
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outpost.Tests.Menu
{
    // The settings panel's volumes, secondary joystick, links and language.
    public class SettingsTests
    {
        [Fact]
        public void SettingsSaveVolumesAndJoystickAndOpenTheLinks()
        {
            // When Isolated.Run returns true, the test returns at once; the body below runs only
            // where it returns false.
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            MetaMenu.Tap(OutpostRun.Find<MainMenuPanelView>(), "settingButton");
            SettingPanelView settings = OutpostRun.Find<SettingPanelView>();
            Assert.Equal(1f, MetaMenu.Part<Slider>(settings, "musicVolumeSlider").value);

            // Setting a slider's value is enough to write PlayerPrefs, with no save step. The
            // values 0.25 and 0.5 differ, so swapped keys would fail.
            MetaMenu.Part<Slider>(settings, "effectVolumeSlider").value = 0.25f;
            MetaMenu.Part<Slider>(settings, "musicVolumeSlider").value = 0.5f;
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("sfx_volume"));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("music_volume"));

            Assert.True(MetaMenu.Part<Toggle>(settings, "useSecondaryJoystickToggle").isOn);
            // The toggle starts on. GetInt's default of 1 would read a missing key as on, so
            // reading 0 proves that the tap wrote the key.
            MetaMenu.Tap(settings, "useSecondaryJoystickToggle");
            Assert.Equal(0, PlayerPrefs.GetInt("use_secondary_joystick", 1));

            MetaMenu.Tap(settings, "facebookButton");
            MetaMenu.Tap(settings, "discordButton");
            MetaMenu.Tap(settings, "forumButton");
            Config config = ConfigManager.Config;
            // The expected URIs are in tap order, so a reordered or extra opening fails.
            Assert.Equal(new[] { config.FacebookUri, config.DiscordUri, config.ForumUri }, Host.OpenedUrls);

            MetaMenu.Tap(settings, "closeButton");
            // RunFor(0.1f) steps Mathf.CeilToInt(0.1 * 60) = 6 frames. After that, Unity's
            // equality makes the destroyed panel compare equal to null.
            run.RunFor(0.1f);
            Assert.True(settings == null, "the settings panel is closed");
        }

        [Fact]
        public void SwitchingLanguageAsksForARestartAndClosingThePopupRevertsIt()
        {
            if (Isolated.Run(this)) return;

            using OutpostRun run = MetaMenu.Start();
            MetaMenu.Tap(OutpostRun.Find<MainMenuPanelView>(), "settingButton");
            SettingPanelView settings = OutpostRun.Find<SettingPanelView>();
            MetaMenu.Tap(settings, "switchLanguateButton");
            // The tap switches the language at once, before the restart popup is answered.
            Assert.Equal("Es", LocalisationManager.CurrentLanguageId);
            PopupView restart = OutpostRun.Find<PopupView>();
            // Closing the popup reverts both the language and the panel's label.
            MetaMenu.Tap(restart, "closeButton");
            Assert.Equal("En", LocalisationManager.CurrentLanguageId);
            Assert.Equal("En", MetaMenu.Part<TMPro.TMP_Text>(settings, "languageIdText").text);

            MetaMenu.Tap(settings, "switchLanguateButton");
            MetaMenu.Tap(OutpostRun.Find<PopupView>(), "optionButtons0");
            // optionButtons0 accepts the restart, so frames run until Host records the quit before
            // the saved id is read.
            run.RunUntil(() => Host.QuitRequested, "the restart's quit");
            Assert.Equal("Es", PlayerPrefs.GetString("selected_language_id"));
        }
    }
}
