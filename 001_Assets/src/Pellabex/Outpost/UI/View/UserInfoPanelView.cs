/*
 * Shows the current user's name and medal count and keeps them updated from the AppUser singleton.
 * Init writes the starting values as literals through LocalisationManager, sets the guild label to
 * the "no_guild" locale entry and subscribes to AppUser's PropertyChanged; OnDestroy removes that
 * subscription.
 */
using Pellabex.Outpost.Model;
using System.ComponentModel;
using System.Linq;
using Pellabex.Outpost.Net;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class UserInfoPanelView : BaseUIView
    {
        #region Fields, Properties and Events

        [SerializeField] private TMP_Text userNameText;
        [SerializeField] private GameObject guildIconGameObject;
        [SerializeField] private TMP_Text guildNameText;
        [SerializeField] private TMP_Text medalText;

        #endregion

        #region Initialisation

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            var appUser = AppUser.Instance;
            appUser.PropertyChanged += AppUserOnPropertyChanged;

            // Initialise text fields from app user.
            LocalisationManager.ApplyLiteral(userNameText, appUser.Name);
            LocalisationManager.ApplyLiteral(medalText, appUser.Medals.ToString());
            LocalisationManager.ApplyLocaleId(guildNameText, "no_guild");
        }

        #endregion

        #region Event Handling Methods

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var user = sender as AppUser;

            // Only "Name" and "Medals" changes are handled, and these write the label text
            // directly rather than through LocalisationManager; every other property name is
            // ignored.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "Name":
                    userNameText.text = user.Name;
                    break;
                case "Medals":
                    medalText.text = user.Medals.ToString();
                    break;
            }
        }

        #endregion

        #region Cleanup

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The null check lets teardown proceed when AppUser has already been released.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }

        #endregion
    }
}
