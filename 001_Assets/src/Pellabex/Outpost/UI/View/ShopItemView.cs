/*
 * A single shop entry view holding serialized references to its title, value text, image, a
 * progress bar with its full, max and upgrade markers, an offer label, a cost label and a roster
 * label. Four public entry points take the data for the kinds of item it can show: a class, a
 * reward, or soft or hard currency product data.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
    public class ShopItemView : BaseUIView
    {
        #region Member Variables
        [SerializeField]
        private TMP_Text titleText;
        
        [SerializeField]
        private TMP_Text valueText;
        
        [SerializeField]
        private Image image;
        
        [SerializeField]
        private GameObject progressBarGameObject;
        
        [SerializeField]
        private GumSlider progressBarSlider;
        
        [SerializeField]
        private GameObject progressBaFullGameObject;
        
        [SerializeField]
        private GameObject progressBaMaxGameObject;

        [SerializeField]
        private GameObject progressBaUpgradeGameObject;

        [SerializeField]
        private TMP_Text progressBarText;
        
        [SerializeField]
        private GameObject offerGameObject;
        
        [SerializeField]
        private TMP_Text offerText;
        
        [SerializeField]
        private TMP_Text costText;
        
        [SerializeField]
        private GameObject rosterGameObject;
        
        [SerializeField]
        private TMP_Text rosterText;
        #endregion

        /// <summary>
        /// Callers choose the entry point that matches the item's kind; each one takes a single
        /// model object.
        /// </summary>
        public void InitWithClass(CMClass cMClass)
        {
        }

        public void InitWithReward(CMReward cMReward)
        {
        }
        
        public void InitWithIAPSoftProductData(IAPSoftProductData iAPSoftProductData)
        {
        }
        
        public void InitWithIAPHardProductData(IAPHardProductData iAPHardProductData)
        {
        }
    }
}
