/*
 * Shows the user's default rewards in up to four fixed slots. Init subscribes to AppUser's
 * PropertyChanged and builds the views, and each RewardMap change destroys them and rebuilds them
 * from DefaultRewards. OnDestroy unsubscribes again. The slot helpers find reward views by
 * searching each container's children, so they see whatever RefreshRewards last placed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using Pellabex.Parzival.UnityObject;
using Pellabex.Outpost.Model;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class DefaultRewardPanelView : BaseUIView
    {
        /// <summary>
        /// Keyed by reward Id; RefreshRewards clears and refills it on every rebuild.
        /// </summary>
        private readonly Dictionary<uint, DefaultRewardView> rewardViewMap = new Dictionary<uint, DefaultRewardView>();

        [SerializeField]
        private GameObject defaultRewardPrefabGameObject;

        /// <summary>
        /// One container per slot, filled by index starting at 0.
        /// </summary>
        [SerializeField]
        private Transform[] rewardViewContainers;

        [SerializeField]
        private TMP_Text[] rewardViewContainerTexts;

        private CrateOverviewView overviewView;

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            foreach(TMP_Text text in rewardViewContainerTexts)
            {
                Parzival.Localisation.LocalisationManager.ApplyLocaleId(text, "default_reward_container_label");    
            }

            RefreshRewards();
        }

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only RewardMap changes trigger a rebuild; other property names are ignored.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "RewardMap":
                    RefreshRewards();
                    break;
            }
        }

        private void RefreshRewards()
        {
            foreach (var defaultRewardView in rewardViewMap.Values)
            {
                // Each view is detached from this view's children before its GameObject is
                // destroyed.
                RemoveChildrenUIView(defaultRewardView);
                Destroy(defaultRewardView.gameObject);
            }

            rewardViewMap.Clear();

            var rewards = AppUser.Instance.DefaultRewards.ToList();
            // Sorted by ascending Id, so lower ids take lower slots.
            rewards.Sort((reward0, reward1) => (int)(reward0.Id - reward1.Id));
            int index = 0;
            foreach (var reward in rewards)
            {
                var defaultRewardView = UnityObjectUtils.InstantiateGameObjectWithComponent<DefaultRewardView>(
                    defaultRewardPrefabGameObject, string.Format("DefaultRewardView{0}", index), rewardViewContainers[index++], false);
                defaultRewardView.Init(defaultRewardView.name, this, reward);
                rewardViewMap.Add(defaultRewardView.Reward.Id, defaultRewardView);

                AddChildrenUIView(defaultRewardView);

                //we only have 4 containers
                if (index == 4)
                {
                    break;
                }
            }
        }

        public void SetRewardVisibility(int slotIndex, bool isVisible)
        {
            // Inactive children are searched too, so a hidden view can be shown again; an empty
            // slot is ignored.
            DefaultRewardView defaultRewardView = rewardViewContainers[slotIndex].GetComponentInChildren<DefaultRewardView>(true);
            if (defaultRewardView == null)
            {
                return;
            }
            defaultRewardView.gameObject.SetActive(isVisible);
        }

        public RectTransform GetRewardSlot(int slotIndex)
        {
            // Returns the container's own RectTransform, not the reward view inside it.
            return rewardViewContainers[slotIndex].GetComponent<RectTransform>();
        }

        public int GetSlotIndex(int rewardId)
        {
            // Returns the first slot whose view holds the reward id. If none matches, it falls
            // back to DefaultRewards.Count - 1, e.g. slot 2 when there are three rewards.
            for (var i = 0; i < rewardViewContainers.Length; i++)
            {
                DefaultRewardView defaultRewardView = rewardViewContainers[i].GetComponentInChildren<DefaultRewardView>(true);

                if (defaultRewardView != null && defaultRewardView.Reward.Id == rewardId)
                {
                    return i;
                }
            }

            return AppUser.Instance.DefaultRewards.Count - 1;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes only when an AppUser instance still exists.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;    
            }
            
        }
    }
}
