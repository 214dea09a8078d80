/*
 * Asks the user to choose a display name and submits it to the web service. Init raises a
 * foreground disable overlay, prefills the field from the platform user name when it fits, and
 * dispatches the popup event. The input callbacks keep Accept enabled only for names of at least
 * three characters and manage the placeholder and the touch keyboard. Accepting sends a retriable
 * "user/update/name" request. On success the popup dispatches the selected event, raises Complete
 * with the name it sent and destroys itself, and OnDestroy removes the overlay. On failure, Accept
 * is re-enabled.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using JetBrains.Annotations;
using Pellabex.Parzival.UnityObject;

namespace Pellabex.Parzival.UI.Components
{
    public class UserNameSelectionPopupView : BaseUIView
    {
        #region Delegates and Events

        /// <summary>
        /// Raised once the server accepts the name; the name argument is the value that was sent,
        /// not the field's current text.
        /// </summary>
        public delegate void CompleteEventHandler(UserNameSelectionPopupView source, string name);

        public event CompleteEventHandler Complete;

        #endregion

        #region Fields, Properties and Events

        public const string EventPanelUserNamePopup = "UserNameSelectionPopupView.UserNamePopup";
        public const string EventPanelUserNameSelected = "UserNameSelectionPopupView.UserNameSelected";

        [SerializeField]
        private TMP_Text titleText;
        [SerializeField]
        private TMP_InputField inputField;
        [SerializeField]
        private Button acceptButton;
        [SerializeField]
        private TMP_Text acceptButtonText;

        private string userName;
        private TouchScreenKeyboard mobileKeyboard;

        #endregion

        #region Constants

        /// <summary>
        /// MinCharacters controls whether Accept is enabled; MaxCharacters only decides whether the
        /// platform name is used to prefill the field.
        /// </summary>
        private const uint MinCharacters = 3;
        private const uint MaxCharacters = 16;

        #endregion

        #region Initialisation

        public override void Init(string id, BaseUIView parent = null)
        {
            base.Init(id, parent);

            LocalisationManager.ApplyLocaleId(titleText, "user_name_selection_popup_title");
            LocalisationManager.ApplyLocaleId(acceptButtonText, "option_accept");
            UIManager.ShowDisableOverlay(UILayer.Foreground);

            // Check if user already has username, in which case prefil and enable the Accept button.
            var existingPlatformUserName = AppUser.Instance.PlatformUserName;

            // A missing or over-long platform name leaves the field empty and focused with Accept
            // disabled; otherwise the name is filled in and Accept keeps its current state.
            if (string.IsNullOrEmpty(existingPlatformUserName) || existingPlatformUserName.Length > MaxCharacters)
            {
                acceptButton.interactable = false;
                inputField.Select();
                inputField.ActivateInputField();
            }
            else
            {
                inputField.text = existingPlatformUserName;
            }

            EventManager.Dispatch(null, EventPanelUserNamePopup);            
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UIManager.HideDisableOverlay();
        }

        #endregion

        #region Interaction Handling Methods

        [UsedImplicitly]
        public void InputFieldValueChanged()
        {
            acceptButton.interactable = inputField.text.Length >= MinCharacters;
        }

        [UsedImplicitly]
        public void InputFieldSelected()
        {
            inputField.placeholder.gameObject.SetActive(false);

            // If a mobile keyboard is already active, do nothing else proceed to open the mobile input field.
            if (mobileKeyboard != null && mobileKeyboard.active)
            {
                return;
            }

            // The keyboard opens with empty initial text, and the reference kept here is what
            // InputFieldEndEdit checks for a done submit.
            mobileKeyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false);
        }

        [UsedImplicitly]
        public void InputFieldDeselected()
        {
            inputField.placeholder.gameObject.SetActive(inputField.text.Length == 0);
        }

        [UsedImplicitly]
        public void InputFieldEndEdit()
        {
            // If this is not a mobile keyboard event, do nothing.
            if (mobileKeyboard == null)
            {
                return;
            }

            // done reports whether the touch keyboard was closed with its submit key; submitting
            // also requires Accept to be enabled, so the minimum length rule still applies.
            var mobileKeyboardSubmit = mobileKeyboard.done;

            if (mobileKeyboardSubmit && acceptButton.interactable)
            {
                AcceptButtonClick();
            }
        }

        [UsedImplicitly]
        public void AcceptButtonClick()
        {
            if (!Active)
            {
                return;
            }

            // Accept is disabled while the request is in flight to stop duplicate submissions, and
            // userName is captured so Complete reports the name that was sent even if the field
            // changes.
            acceptButton.interactable = false;
            userName = inputField.text;

            var requestData = new UserUpdateNameRequest(userName);
            OutpostWebServiceManager.RetriableRequest("user/update/name", requestData, OnUserUpdateNameComplete, OnUserUpdateNameError);
        }

        private void OnUserUpdateNameComplete(HTTPRequest request, object data, string stringData, object extraData)
        {
            EventManager.Dispatch(null, EventPanelUserNameSelected);

            if (Complete != null) Complete(this, userName);

            this.SafeDestroy();
        }

        private void OnUserUpdateNameError(HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
        {
            // Re-enables Accept based on the current field length, so the user can retry.
            acceptButton.interactable = inputField.text.Length >= MinCharacters;
        }

        #endregion
    }
}
