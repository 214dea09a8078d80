/*
 * Shows one entry in the mercenary list: portrait, level, XP progress, medals, the upgrade-ready
 * and max-level markers, and whether the user owns the class. It highlights itself when it holds
 * AppUser's selected mercenary. Init loads the portrait and subscribes to PropertyChanged on both
 * AppUser and its UserMercenary, and each relevant change calls Refresh. OnDestroy removes those
 * subscriptions and every Selected handler. The main button selects the mercenary and saves its
 * class id in PlayerPrefs, while the info button raises Selected.
 */
using System.ComponentModel;
using Pellabex.Outpost.Model;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class MercenaryItemView : BaseUIView
    {
        public static readonly string NameStatic = nameof(MercenaryItemView);

        #region Members

        [SerializeField]
        private Image defaultBackgroundImage = null;
        [SerializeField]
        private Image selectedBackgroundImage = null;
        [SerializeField]
        private Image portraitImage = null;
        [SerializeField]
        private Image portraitDefaultBackgroundImage = null;
        [SerializeField]
        private Image selectedDefaultBackgroundImage0 = null;
        [SerializeField]
        private Image selectedDefaultBackgroundImage1 = null;
        [SerializeField]
        private Image upgradeReadyFill = null;
        [SerializeField]
        private Image upgradeMaxFill = null;
        [SerializeField]
        private GameObject lockHolder = null;
        [SerializeField]
        private GameObject medalsHolder = null;

        [SerializeField]
        private GumSlider xpFill = null;
        [SerializeField]
        private TMP_Text medalTotal = null;
        [SerializeField]
        private TMP_Text levelLabel = null;
        [SerializeField]
        private TMP_Text xpTotal = null;
        [SerializeField]
        private TMP_Text mercName = null;
        [SerializeField]
        private GameObject upgradeArrow = null;

        [SerializeField]
        private Button button = null;
        [SerializeField]
        private Button infoButton = null;
        [SerializeField]
        private GameObject levelHolder = null;

        /// <summary>
        /// Portrait tint for classes the user does not own: white at 30% alpha.
        /// </summary>
        private readonly Color UndiscoveredMercColor = new Color(1, 1, 1, 0.3f);

        #endregion

        #region Events

        /// <summary>
        /// Raised only by InfoButtonClick; choosing the mercenary with the main button does not
        /// raise it.
        /// </summary>
        public delegate void SelectedEventHandler(MercenaryItemView source);

        public event SelectedEventHandler Selected;

        #endregion

        #region Properties

        public UserMercenary UserMercenary { get; private set; }

        #endregion

        #region View Visibility

        /// <summary>
        /// The class config is looked up for the mercenary's class id and level. The portrait
        /// loader tries "&lt;PortraitId&gt;_sprite.png" first, then "&lt;PortraitId&gt;.png", both
        /// from the "mercenaries" bundle, and the portrait is hidden if both fail. Both
        /// subscriptions made here are removed in OnDestroy.
        /// </summary>
        public void Init(string id, BaseUIView parent, UserMercenary userMercenary)
        {
            base.Init(id, parent);
            UserMercenary = userMercenary;

            CMClass cmClass = ConfigManager.ConfigModel.GetClassById(userMercenary.ClassId, userMercenary.Level);
            
            var image = Parzival.Assets.AssetManager.LoadFromBundleAndPath<Sprite>(
                "mercenaries",
                $"Assets/Outpost/Textures/Mercenary/{cmClass.PortraitId}_sprite.png"
            );
            
            if (image == null)
                image = Parzival.Assets.AssetManager.LoadFromBundleAndPath<Sprite>(
                    "mercenaries",
                    $"Assets/Outpost/Textures/Mercenary/{cmClass.PortraitId}.png"
                );
            
            if (image != null)
                portraitImage.sprite = image;
            else
                portraitImage.gameObject.SetActive(false);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;
            UserMercenary.PropertyChanged += UserMercenayOnPropertyChanged;

            Refresh();
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            button.interactable = true;
            infoButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            button.interactable = false;
            infoButton.interactable = false;
        }

        #endregion

        #region Behaviour

        /// <summary>
        /// The selected state swaps the default background and portrait background for the selected
        /// background and both selectedDefaultBackground images, and the unselected state does the
        /// reverse.
        /// </summary>
        private void Refresh()
        {
            if (AppUser.Instance.SelectedMercenary == UserMercenary)
            {
                defaultBackgroundImage.gameObject.SetActive(false);
                selectedBackgroundImage.gameObject.SetActive(true);
                portraitDefaultBackgroundImage.gameObject.SetActive(false);
                selectedDefaultBackgroundImage0.gameObject.SetActive(true);
                selectedDefaultBackgroundImage1.gameObject.SetActive(true);
            }
            else
            {
                defaultBackgroundImage.gameObject.SetActive(true);
                selectedBackgroundImage.gameObject.SetActive(false);
                portraitDefaultBackgroundImage.gameObject.SetActive(true);
                selectedDefaultBackgroundImage0.gameObject.SetActive(false);
                selectedDefaultBackgroundImage1.gameObject.SetActive(false);
            }

            medalTotal.text = UserMercenary.Medals.ToString();
            levelLabel.ApplyLiteral(UserMercenary.Level.ToString());
            // The slider is set only while it is active in the hierarchy; xpTotal shows progress
            // inside the current level, e.g. "40/100".
            if (xpFill.gameObject.activeInHierarchy)
            {
                xpFill.SetFill(UserMercenary.UpgradeNormalizedProgress);
            }
            xpTotal.text = $"{UserMercenary.XpFromCurrentLevel}/{UserMercenary.CurrentLevelXp}";
            mercName.ApplyLocaleId(UserMercenary.CmClass.NameLocaleId);

            upgradeArrow.SetActive(UserMercenary.IsUpgradable);
            upgradeReadyFill.enabled = UserMercenary.IsUpgradable;
            upgradeMaxFill.enabled = UserMercenary.IsMaxLevel;
            // Runs last so that, for a class the user does not own, it can blank the level label,
            // the XP text and the fill set above.
            SetUserHasMercenary();
        }

        void SetUserHasMercenary()
        {
            // Ownership means the class id is a key in AppUser's MercenaryClassMap.
            bool userHasMerc = AppUser.Instance.MercenaryClassMap.ContainsKey(UserMercenary.CmClass.Id);

            portraitImage.color = userHasMerc ? Color.white : UndiscoveredMercColor;
            lockHolder.SetActive(!userHasMerc);
            medalsHolder.SetActive(userHasMerc);

            if (!userHasMerc)
            {
                if (xpFill.gameObject.activeInHierarchy)
                {
                    xpFill.SetFill(0f);
                }
                xpTotal.text = string.Empty;
                levelLabel.text = string.Empty;
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Only SelectedMercenary matters here, since each item's highlight depends on which
        /// mercenary is selected.
        /// </summary>
        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "SelectedMercenary":
                    Refresh();
                    break;
            }
        }

        /// <summary>
        /// Xp, Level and Medals changes refresh the item; other property names are ignored.
        /// </summary>
        private void UserMercenayOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "Xp":
                case "Level":
                case "Medals":
                    Refresh();
                    break;
            }
        }

        #endregion

        #region Clean up

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // AppUser.Instance may already be null during teardown, so it is checked before
            // unsubscribing.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }

            UserMercenary.PropertyChanged -= UserMercenayOnPropertyChanged;

            // Removes each handler still attached, so no subscriber stays referenced by this
            // destroyed item.
            if (Selected != null)
            {
                foreach (SelectedEventHandler handler in Selected.GetInvocationList())
                {
                    Selected -= handler;
                }
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// Clicks on classes the user does not own are ignored; otherwise the mercenary is selected
        /// and its class id is saved under "selected_user_mercenary_class_id", with PlayerPrefs
        /// written out at once.
        /// </summary>
        [UsedImplicitly]
        public void ButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (!AppUser.Instance.HasMercenary(UserMercenary.ClassId))
            {
                return;
            }

            AppUser.Instance.SelectMercenary(UserMercenary);
            PlayerPrefs.SetString("selected_user_mercenary_class_id", UserMercenary.ClassId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        [UsedImplicitly]
        public void InfoButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (Selected == null)
            {
                return;
            }

            Selected(this);
        }

        #endregion
    }
}
