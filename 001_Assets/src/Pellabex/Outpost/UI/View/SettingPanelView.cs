/*
 * Settings panel that sets up its controls on Awake: volume sliders, the secondary joystick
 * toggle, localised labels and the current language flag. While the panel exists, an
 * input-blocking overlay is shown, and OnDestroy hides it again. Closing through CloseButtonClick
 * or the Android back button therefore also removes the overlay. Changes go straight to
 * OutpostAudioManager or PlayerPrefs and are announced under the two event names below. Switching
 * language shows a popup whose accept quits the app and whose cancel restores the previous
 * language.
 */
using System;
using JetBrains.Annotations;
using Pellabex.Parzival.Assets;
using Pellabex.Outpost.Audio;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
    public class SettingPanelView : BaseUIView
    {
        /// <summary>
        /// Dispatched with the new language id as data0.
        /// </summary>
        public const string EventSwitchLanguage = "SettingPanelView.SwitchLanguage";
        /// <summary>
        /// Dispatched with the new toggle state, a bool, as data0.
        /// </summary>
        public const string EventSwitchJoystick = "SettingPanelView.SwitchJoystick";

        #region Member Variables
        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private TMP_Text titleText;
        
        [SerializeField]
        private TMP_Text volumeLabelText;
        
        [SerializeField]
        private Slider effectVolumeSlider;
        
        [SerializeField]
        private Slider musicVolumeSlider;

        [SerializeField]
        private TMP_Text languageLabelText;
        
        [SerializeField]
        private Image languageIconImage;

        [SerializeField]
        private TMP_Text languageIdText;

        [SerializeField]
        private TMP_Text switchLanguateButtonLabelText;

        [SerializeField]
        private Button switchLanguateButton;

        [SerializeField]
        private TMP_Text controlLabelText;
        
        [SerializeField]
        private TMP_Text useSecondaryJoystickLabelText;
        
        [SerializeField]
        private Toggle useSecondaryJoystickToggle;
        
        [SerializeField]
        private TMP_Text contactTitleText;
        
        [SerializeField]
        private TMP_Text contactBodyText;
        
        [SerializeField]
        private Button facebookButton;
        
        [SerializeField]
        private Button discordButton;
        
        [SerializeField]
        private TMP_Text forumButtonLabelText;
        
        [SerializeField]
        private Button forumButton;

        /// <summary>
        /// Language active before the last switch, restored when the restart popup is cancelled.
        /// </summary>
        private string previousLanguageId;
        #endregion
        
        /// <summary>
        /// Init runs here with the GameObject name as id and no parent, so the panel is set up once
        /// Awake runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            Init(name, null);
        }

        public override void Init(string id, BaseUIView parent)
        {
            // The overlay shown next is paired with HideDisableOverlay in OnDestroy. The joystick
            // pref defaults to 1, so the toggle starts on when nothing has been saved.
            base.Init(id, parent);
            
            // Disable game input
            UIManager.ShowDisableOverlay(UILayer.Foreground, 2);

            // Init volume sliders
            effectVolumeSlider.value = OutpostAudioManager.SfxVolume;
            musicVolumeSlider.value = OutpostAudioManager.MusicVolume;
            
            // Init toggle
            useSecondaryJoystickToggle.isOn = PlayerPrefs.GetInt("use_secondary_joystick", 1) == 1;
            
            // Init labels text
            LocalisationManager.ApplyLocaleId(titleText, "settings_panel_title");
            LocalisationManager.ApplyLocaleId(volumeLabelText, "settings_panel_volume");
            LocalisationManager.ApplyLocaleId(languageLabelText, "settings_panel_language");
            LocalisationManager.ApplyLocaleId(switchLanguateButtonLabelText, "settings_panel_switch_language");
            LocalisationManager.ApplyLocaleId(controlLabelText, "settings_panel_controls");
            LocalisationManager.ApplyLocaleId(useSecondaryJoystickLabelText, "settings_panel_use_secondary_joystick");
            LocalisationManager.ApplyLocaleId(contactTitleText, "settings_panel_contact_title");
            LocalisationManager.ApplyLocaleId(contactBodyText, "settings_panel_contact_body");
            LocalisationManager.ApplyLocaleId(forumButtonLabelText, "settings_panel_forum");

            RefreshLanguage();
        }

        /// <summary>
        /// Locks all eight interactive controls, and Enable below unlocks the same set.
        /// OnAndroidBackButton reads the close button's state to decide whether to close.
        /// </summary>
        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            closeButton.interactable = false;
            effectVolumeSlider.interactable = false;
            musicVolumeSlider.interactable = false;
            switchLanguateButton.interactable = false;
            useSecondaryJoystickToggle.interactable = false;
            facebookButton.interactable = false;
            discordButton.interactable = false;
            forumButton.interactable = false;
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            closeButton.interactable = true;
            effectVolumeSlider.interactable = true;
            musicVolumeSlider.interactable = true;
            switchLanguateButton.interactable = true;
            useSecondaryJoystickToggle.interactable = true;
            facebookButton.interactable = true;
            discordButton.interactable = true;
            forumButton.interactable = true;
        }

        private void RefreshLanguage()
        {
            // The sprite path uses the lower-cased id; for example, "Es" loads
            // Textures/Flags/flag_es. Resources.Load returns null when no such sprite exists,
            // which clears the image.
            languageIconImage.sprite = Resources.Load<Sprite>($"Textures/Flags/flag_{LocalisationManager.CurrentLanguageId.ToLower()}");
            languageIdText.text = LocalisationManager.CurrentLanguageId;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            UIManager.HideDisableOverlay();
        }

        #region UI Events
        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
                return;

            // Destroying the panel runs OnDestroy, which removes the input overlay.
            this.SafeDestroy();
        }

        [UsedImplicitly]
        public void EffectVolumeSliderValueChanged(float value)
        {
            if (!Active)
                return;

            // Reads the slider rather than the passed value and clamps it to 0..1 before storing
            // it.
            OutpostAudioManager.SfxVolume = Mathf.Clamp01(effectVolumeSlider.value);
        }
        
        [UsedImplicitly]
        public void MusicVolumeSliderValueChanged(float value)
        {
            if (!Active)
                return;

            OutpostAudioManager.MusicVolume = Mathf.Clamp01(musicVolumeSlider.value);
        }

        [UsedImplicitly]
        public void SwitchLanguageButtonClick()
        {
            if (!Active)
                return;

            // Only two languages alternate: "En" switches to "Es", and any other id, including
            // "Es", switches to "En".
            previousLanguageId = LocalisationManager.CurrentLanguageId;
            
            if (LocalisationManager.CurrentLanguageId == "En")
            {
                LocalisationManager.SetLanguage("Es");
            }
            else
            {
                LocalisationManager.SetLanguage("En");
            }
            
            RefreshLanguage();
            
            // The single accept option leads to OnRestartPopupOptionSelected; cancelling the popup
            // calls OnRestartPopupOptionCancel.
            UIManager.ShowPopup("restart_for_changes_title".ToLocale(), "restart_for_changes_body".ToLocale(), new[] { "option_accept".ToLocale() }, OnRestartPopupOptionCancel, OnRestartPopupOptionSelected);
            // Listeners get the new id at once, before the popup is answered; a later cancel
            // restores the previous language without dispatching again.
            EventManager.Dispatch(this, EventSwitchLanguage, LocalisationManager.CurrentLanguageId, null);
        }

        private void OnRestartPopupOptionCancel()
        {
            LocalisationManager.SetLanguage(previousLanguageId);
            
            RefreshLanguage();
        }
        
        /// <summary>
        /// Any option index quits, and only one option is offered.
        /// </summary>
        private void OnRestartPopupOptionSelected(uint optionIndex)
        {
            Application.Quit();
        }

        [UsedImplicitly]
        public void UseSecondaryJoystickToggleValueChanged()
        {
            // Stores 1 or 0 and saves immediately, then tells listeners the new state.
            PlayerPrefs.SetInt("use_secondary_joystick", useSecondaryJoystickToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();
            
            EventManager.Dispatch(this, EventSwitchJoystick, useSecondaryJoystickToggle.isOn, null);
        }

        [UsedImplicitly]
        public void FacebookButtonClick()
        {
            if (!Active)
                return;
            
            // Each contact button opens a URI taken from the loaded config.
            Application.OpenURL(ConfigManager.Config.FacebookUri);
        }
        
        [UsedImplicitly]
        public void DiscordButtonClick()
        {
            if (!Active)
                return;
            
            Application.OpenURL(ConfigManager.Config.DiscordUri);
        }

        [UsedImplicitly]
        public void ForumButtonClick()
        {
            if (!Active)
                return;
            
            Application.OpenURL(ConfigManager.Config.ForumUri);
        }

        #endregion

        protected override bool OnAndroidBackButton()
        {
            // Closes only while the panel is not disposed and its close button is interactable, so
            // a disabled panel ignores the back button. False is returned either way.
            if (!Disposed && closeButton != null && closeButton.interactable)
            {
                CloseButtonClick();
            }

            return false;
        }
    }
}
