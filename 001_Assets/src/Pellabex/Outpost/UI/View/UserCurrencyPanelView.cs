/*
 * Keeps a header panel's XP, level, soft currency and hard currency readouts in step with the
 * AppUser singleton, and controls its two currency buttons, which lead to the shop. Init fills
 * every readout once from AppUser, then subscribes to AppUser's PropertyChanged and to the
 * "OutpostView.PanelSnapStart" event. After that, change notifications refresh only the matching
 * fields, and snap events hide the buttons while the shop is the destination. SetSoftCurrencyText
 * and SetXpFill let other code set the readouts directly without going through AppUser, and
 * OnDestroy undoes both subscriptions made in Init.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using JetBrains.Annotations;
using System.ComponentModel;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class UserCurrencyPanelView : BaseUIView
    {
        #region Fields, Properties and Events

        [SerializeField] private TMP_Text xPText;
        [SerializeField] private TMP_Text levelText;
        [SerializeField] private Image levelSlider;
        [SerializeField] private TMP_Text softCurrencyText;
        [SerializeField] private TMP_Text hardCurrencyText;
        [SerializeField] private Button softCurrencButton;
        [SerializeField] private Button hardCurrencButton;
        [SerializeField] private RectTransform softCurrencyIcon;
        [SerializeField] private RectTransform levelIcon;

        /// <summary>
        /// These getters expose the serialized label, icon and fill image so other views can read
        /// or animate them against this panel.
        /// </summary>
        public TMP_Text SoftCurrencyLabel
        {
            get { return softCurrencyText; }
        }

        public RectTransform SoftCurrencyIcon
        {
            get { return softCurrencyIcon; }
        }

        public TMP_Text XpLabel
        {
            get { return xPText; }
        }

        public Image XpSlider
        {
            get { return levelSlider; }
        }

        public RectTransform LevelIcon
        {
            get { return levelIcon; }
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Must run before the panel is used: it makes the two subscriptions that OnDestroy
        /// removes, and it seeds every readout so the panel is correct before any change
        /// notification arrives.
        /// </summary>
        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            var appUser = AppUser.Instance;
            appUser.PropertyChanged += AppUserOnPropertyChanged;
            EventManager.On("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);

            // Initialise text fields from app user.
            xPText.text = string.Format("{0}/{1}", appUser.XpFromCurrentLevel, appUser.CurrentLevelXp);
            levelText.text = appUser.Level.ToString();
            // The int numerator is cast to float before dividing, so 30 XP into a 120 XP level
            // gives a fill of 0.25 rather than integer 0.
            levelSlider.fillAmount = (float) appUser.XpFromCurrentLevel / appUser.CurrentLevelXp;
            softCurrencyText.text = appUser.SoftCurrency.ToString();
            hardCurrencyText.text = appUser.HardCurrency.ToString();

            // Set the visible state of the buttons.
            if (!ConfigManager.Config.ShopEnabled)
            {
                // With the shop switched off in config, both buttons start hidden, and the snap
                // handler keeps them hidden for the same reason.
                softCurrencButton.gameObject.SetActive(false);
                hardCurrencButton.gameObject.SetActive(false);
            }
        }

        #endregion

        #region State Management

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            softCurrencButton.interactable = true;
            hardCurrencButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            softCurrencButton.interactable = false;
            hardCurrencButton.interactable = false;
        }

        #endregion

        #region Event Handling Methods

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The values are read from the object that raised the change rather than from
            // AppUser.Instance.
            var user = sender as AppUser;

            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SoftCurrency":
                    softCurrencyText.text = user.SoftCurrency.ToString();
                    break;
                case "HardCurrency":
                    hardCurrencyText.text = user.HardCurrency.ToString();
                    break;
                // XP and level changes share one branch because the XP text, the level number and
                // the fill all depend on both values; property names not listed here are ignored.
                case "Xp":
                case "Level":
                    xPText.text = string.Format("{0}/{1}", user.XpFromCurrentLevel, user.CurrentLevelXp);
                    levelText.text = user.Level.ToString();
                    levelSlider.fillAmount = (float) user.XpFromCurrentLevel / user.CurrentLevelXp;
                    break;
                case "Elo":
                    // Not used currently.
                    break;
            }
        }

        private void OnOutpostViewPanelSnapStart(object source, object data0, object data1)
        {
            // data1 is unboxed as int before it is converted to RootPanel, so the dispatcher must
            // pass the destination panel as a boxed int value; null would throw here.
            var args = (int) data1;
            var destSnap = (RootPanel) args;

            // Moving to the shop hides both buttons, since they would only lead back there; any
            // other destination shows them again only if the shop is enabled.
            if (destSnap == RootPanel.Shop)
            {
                softCurrencButton.gameObject.SetActive(false);
                hardCurrencButton.gameObject.SetActive(false);
            }
            else
            {
                softCurrencButton.gameObject.SetActive(ConfigManager.Config.ShopEnabled);
                hardCurrencButton.gameObject.SetActive(ConfigManager.Config.ShopEnabled);
            }
        }

        #endregion

        #region API Methods

        /// <summary>
        /// Sets the soft currency text to the given number.
        /// </summary>
        /// <param name="softCurrencyAmount"></param>
        public void SetSoftCurrencyText(int softCurrencyAmount)
        {
            softCurrencyText.text = softCurrencyAmount.ToString();
        }

        /// <summary>
        /// Sets the xp fill to the given values.
        /// </summary>
        /// <param name="xpAmount"></param>
        /// <param name="maxXp"></param>
        /// <param name="userLevel"></param>
        public void SetXpFill(int xpAmount, int maxXp, int userLevel)
        {
            // Computes the XP within the current level instead of using xpAmount directly. At user
            // level 1, xpAmount is used as is; at the max level, the shown XP is 0; otherwise, the
            // configured LevelXp threshold of userLevel is subtracted. For example, xpAmount 350
            // with threshold 300 and maxXp 200 shows "50/200" and a fill of 0.25. The level-1 and
            // max-level checks read AppUser, not the userLevel argument.
            var user = AppUser.Instance;
            var xp = 0;

            if (user.Level == 1)
            {
                xp = xpAmount;
            }
            else
            {
                xp = user.IsMaxLevel
                    ? 0
                    : xpAmount - ConfigManager.ConfigModel.GetUserLevelByLevel(userLevel).LevelXp;
            }

            xPText.text = string.Format("{0}/{1}", xp, maxXp);
            levelText.text = userLevel.ToString();

            levelSlider.fillAmount = (float) xp / maxXp;
        }

        #endregion

        #region Interaction Handling Methods

        [UsedImplicitly]
        public void SoftCurrencyButtonClick()
        {
            // Clicks are ignored while the view is inactive, and the shop opens only when config
            // enables it; both buttons behave the same way.
            if (!Active)
            {
                return;
            }

            if (ConfigManager.Config.ShopEnabled)
            {
                OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
            }
        }

        [UsedImplicitly]
        public void HardCurrencyButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (ConfigManager.Config.ShopEnabled)
            {
                OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
            }
        }

        #endregion

        #region Cleanup

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // The handler is detached only while an AppUser instance still exists; the snap event
            // is unregistered in either case.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
            EventManager.Unregister("OutpostView.PanelSnapStart", OnOutpostViewPanelSnapStart);
        }

        #endregion
    }
}
