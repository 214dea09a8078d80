/*
 * Shop panel built on RootPanelView, so snap events for its panel index disable it and enable it
 * again. Init localises the header and the five category titles, then runs one setup step for each
 * category: special, mercenary, reward, soft currency and hard currency. Each setup step hides
 * that category's timer object.
 */
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
    public class ShopPanelView : RootPanelView
    {
        #region Member Variables
        [SerializeField]
        private TMP_Text headerText;
        
        [SerializeField]
        private TMP_Text specialCategoryText;
        
        [SerializeField]
        private TMP_Text mercenaryCategoryText;
        
        [SerializeField]
        private TMP_Text rewardCategoryText;
        
        [SerializeField]
        private TMP_Text softCurrencyCategoryText;
        
        [SerializeField]
        private TMP_Text hardCurrencyCategoryText;
        
        /// <summary>
        /// Timer objects, one per category; the category setup methods switch them off.
        /// </summary>
        [SerializeField]
        private GameObject specialCategoryTimerGameObject;
        
        [SerializeField]
        private GameObject mercenaryCategoryTimerGameObject;
        
        [SerializeField]
        private GameObject rewardCategoryTimerGameObject;
        
        [SerializeField]
        private GameObject softCurrencyCategoryTimerGameObject;
        
        [SerializeField]
        private GameObject hardCurrencyCategoryTimerGameObject;
        
        /// <summary>
        /// Timer texts that sit alongside the timer objects above, one per category.
        /// </summary>
        [SerializeField]
        private TMP_Text specialCategoryTimerText;
        
        [SerializeField]
        private TMP_Text mercenaryCategoryTimerText;
        
        [SerializeField]
        private TMP_Text rewardCategoryTimerText;
        
        [SerializeField]
        private TMP_Text softCurrencyCategoryTimerText;
        
        [SerializeField]
        private TMP_Text hardCurrencyCategoryTimerText;
        
        /// <summary>
        /// Prefabs for row containers and item entries, assigned in the inspector.
        /// </summary>
        [SerializeField]
        private GameObject rowContainerPrefabGameObject;
        
        [SerializeField]
        private GameObject itemPrefabGameObject;
        #endregion

        /// <summary>
        /// base.Init runs first, then label localisation, then the category setups. Calling Init
        /// again repeats the localisation and hides the timers again.
        /// </summary>
        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            LocalisationManager.ApplyLocaleId(headerText, "shop_panel_header");
            LocalisationManager.ApplyLocaleId(specialCategoryText, "shop_category_special");
            LocalisationManager.ApplyLocaleId(mercenaryCategoryText, "shop_category_mercenary");
            LocalisationManager.ApplyLocaleId(rewardCategoryText, "shop_category_reward");
            LocalisationManager.ApplyLocaleId(softCurrencyCategoryText, "shop_category_soft_currency");
            LocalisationManager.ApplyLocaleId(hardCurrencyCategoryText, "shop_category_hard_currency");

            InitSpecial();
            InitMercenaries();
            InitRewards();
            InitSoftCurrency();
            InitHardCurrency();
        }
        
        #region Special
        /// <summary>
        /// Each category setup leaves its timer object inactive, whatever state the prefab had.
        /// </summary>
        private void InitSpecial()
        {
            specialCategoryTimerGameObject.SetActive(false);
        }
        #endregion
        
        #region Mercenaries
        private void InitMercenaries()
        {
            mercenaryCategoryTimerGameObject.SetActive(false);
        }
        #endregion
        
        #region Rewards
        private void InitRewards()
        {
            rewardCategoryTimerGameObject.SetActive(false);
        }
        #endregion
        
        #region SoftCurrency
        private void InitSoftCurrency()
        {
            softCurrencyCategoryTimerGameObject.SetActive(false);
        }
        #endregion
        
        #region HardCurrency
        private void InitHardCurrency()
        {
            hardCurrencyCategoryTimerGameObject.SetActive(false);
        }
        #endregion
    }
}
