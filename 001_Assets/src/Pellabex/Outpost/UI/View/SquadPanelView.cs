/*
 * Builds a grid of item views, two per row, with one cell per class in the config. Init subscribes
 * to the app user's property changes and calls Refresh, which tears down the previous rows and
 * child views and rebuilds them. A later change to MercenaryClassMap triggers the same rebuild,
 * and OnDestroy removes the subscription. Each class becomes an owned item, a locked item built
 * from a placeholder mercenary, or a mystery item. Selecting an owned or locked item opens the
 * mercenary info popup.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class SquadPanelView : RootPanelView
    {
        #region Inspector

        [SerializeField]
        private TMP_Text headerText;

        [SerializeField]
        private TMP_Text unlockedMercenaryText;

        [SerializeField]
        private GameObject mercenaryItemPrefabGameObject;

        [SerializeField]
        private GameObject lockedMercenaryItemPrefabGameObject;

        [SerializeField]
        private Transform mercenaryItemVerticalContainer;

        [SerializeField]
        private GameObject mercenaryItemHorizontalContainer;

        #endregion

        #region Private

        /// <summary>
        /// Child views and rows from the last build, kept so Refresh can unregister and destroy
        /// them before rebuilding.
        /// </summary>
        readonly List<BaseUIView> mercenaryItemViews = new List<BaseUIView>();
        readonly List<Transform> mercenaryRows = new List<Transform>();
        /// <summary>
        /// With five classes the rows hold 2, 2 and 1 items.
        /// </summary>
        private const int MercsPerRow = 2;

        /// <summary>
        /// Row that new items are parented to; CreateNewRow replaces it.
        /// </summary>
        Transform currentRowTransform;

        #endregion

        #region Overrides

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            LocalisationManager.ApplyLocaleId(headerText, "squad_panel_header");

            Refresh();
        }

        private void Refresh()
        {
            CMClass[] classes = ConfigManager.ConfigModel.Classes;

            LocalisationManager.ApplyFormattedLocaleId(unlockedMercenaryText, "unlocked_mercenary_count",
                AppUser.Instance.MercenaryCount, classes.Length);

            // Clears whatever sits under the vertical container, then the tracked child views are
            // unregistered, the tracked rows destroyed and both lists emptied.
            mercenaryItemVerticalContainer.gameObject.UnityObjectDestroyGameObjectChildren();

            foreach (BaseUIView mercenaryItemView in mercenaryItemViews)
            {
                RemoveChildrenUIView(mercenaryItemView);
            }

            foreach (Transform mercenaryRow in mercenaryRows)
            {
                Destroy(mercenaryRow.gameObject);
            }

            mercenaryItemViews.Clear();
            mercenaryRows.Clear();

            int mercCount = 0;
            AppUser appUser = AppUser.Instance;

            // The first row is made up front so the first item has a parent; the loop opens
            // another only once the current row already holds MercsPerRow items.
            CreateNewRow();

            List<UserMercenary> userMercenaries = appUser.MercenaryClassMap.Values.ToList();

            userMercenaries.Sort((userMercenary0, userMercenary1) =>
                userMercenary0.CmClass.Index - userMercenary1.CmClass.Index);

            // Trace with MercsPerRow 2: i=0 and i=1 raise mercCount to 1 and 2 in the first row;
            // at i=2 the count is 2, so a new row is created, the count reset to 0 and then raised
            // to 1.
            for (int i = 0; i < classes.Length; i++)
            {
                if (mercCount >= MercsPerRow)
                {
                    CreateNewRow();
                    mercCount = 0;
                }

                mercCount++;

                CMClass cmClass = classes[i];

                UserMercenary userMercenary;
                // Leaves userMercenary null when the user does not own this class.
                appUser.MercenaryClassMap.TryGetValue(cmClass.Id, out userMercenary);

                // An owned class is shown even if it is a mystery or needs a higher arena; only
                // unowned classes reach the arena and mystery checks.
                if (userMercenary != null)
                {
                    AddUserMercenaryItem(userMercenary);
                }
                else if (appUser.ArenaIndex < cmClass.MinArenaIndex || cmClass.IsMystery)
                {
                    AddMysteryMercenaryItem(cmClass.MinArenaIndex);
                }
                else
                {
                    // Placeholder mercenary for an unowned class the user can already reach, so
                    // the regular item view can display it.
                    userMercenary = new UserMercenary(0, classes[i].Id, 0, 1, 0);

                    AddLockedMercenaryItem(userMercenary);
                }
            }
        }

        private void AddUserMercenaryItem(UserMercenary userMercenary)
        {
            // The GameObject name carries the class id, so each owned or locked item is named
            // after its class, while mystery items all share one name.
            MercenaryItemView mercenaryItemView = mercenaryItemPrefabGameObject
                .InstantiateGameObjectWithComponent<MercenaryItemView>(
                    string.Format("{0}:{1}", typeof(MercenaryItemView).Name, userMercenary.ClassId),
                    currentRowTransform);

            mercenaryItemView.Init(mercenaryItemView.gameObject.name, this, userMercenary);
            // Selecting the item opens the info popup; mystery items get no such handler.
            mercenaryItemView.Selected += MercenaryItemViewOnSelected;

            AddChildrenUIView(mercenaryItemView);

            mercenaryItemViews.Add(mercenaryItemView);
        }

        private void AddMysteryMercenaryItem(int arenaLock)
        {
            LockedMercenaryItemView mercenaryItemView = lockedMercenaryItemPrefabGameObject
                .InstantiateGameObjectWithComponent<LockedMercenaryItemView>(
                    string.Format("{0}", typeof(LockedMercenaryItemView).Name),
                    currentRowTransform);

            mercenaryItemView.Init(mercenaryItemView.gameObject.name, this, arenaLock);

            AddChildrenUIView(mercenaryItemView);

            mercenaryItemViews.Add(mercenaryItemView);
        }

        private void AddLockedMercenaryItem(UserMercenary userMercenary)
        {
            MercenaryItemView mercenaryItemView = mercenaryItemPrefabGameObject
                .InstantiateGameObjectWithComponent<MercenaryItemView>(
                    string.Format("{0}:{1}", typeof(MercenaryItemView).Name, userMercenary.ClassId),
                    currentRowTransform);

            mercenaryItemView.Init(mercenaryItemView.gameObject.name, this, userMercenary);
            mercenaryItemView.Selected += MercenaryItemViewOnSelected;

            AddChildrenUIView(mercenaryItemView);

            mercenaryItemViews.Add(mercenaryItemView);
        }

        private void CreateNewRow()
        {
            currentRowTransform = mercenaryItemHorizontalContainer.
                InstantiateGameObject(mercenaryItemHorizontalContainer.gameObject.name,
                    mercenaryItemVerticalContainer).transform;

            mercenaryRows.Add(currentRowTransform);
        }

        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                // Only a change of the mercenary map rebuilds the panel, and the rebuild also
                // refreshes the unlocked count text.
                case "MercenaryClassMap":
                    Refresh();
                    break;
            }
        }

        private void MercenaryItemViewOnSelected(MercenaryItemView source)
        {
            UIManager.ShowMercenaryInfoPopup(source.UserMercenary);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // AppUser.Instance may already be null during teardown, in which case there is nothing
            // to unsubscribe.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }

        #endregion
    }
}
