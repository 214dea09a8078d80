/*
 * Builds a panel of the user's owned mercenaries, sorted by class index and laid out in rows of
 * three. Init creates the rows and MercenaryItemView entries, asks EventManager.Once to close the
 * panel on the disable overlay's mouse-down, and shows the overlay. An item's info button accepts
 * the panel. Accepting fires its events only once and then waits for the app's scene change to
 * destroy the panel, while closing fires its events and destroys the panel at once.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.UI.View
{
    public class MercenarySelectionPanelView : BaseUIView
    {
        public const string EventClosed = "MercenarySelectionPanelView.Closed";
        public const string EventAccepted = "MercenarySelectionPanelView.Accepted";

        #region Members

        [SerializeField]
        private TMP_Text titleText = null;
        [SerializeField]
        private Transform mercenaryItemVerticalContainerTransform = null;
        [SerializeField]
        private GameObject mercenaryItemPrefabGameObject = null;
        [SerializeField]
        private GameObject mercenaryItemHorizontalContainer = null;

        private const int MercsPerRow = 3; 
        private Transform currentRowTransform = null;
        /// <summary>
        /// Guards AcceptButtonClick, so the accept events and the scene-change listener happen at
        /// most once.
        /// </summary>
        private bool accepted;

        #endregion

        #region Events

        public delegate void ClosedEventHandler(MercenarySelectionPanelView source);

        public delegate void AcceptedEventHandler(MercenarySelectionPanelView source);

        public event ClosedEventHandler Closed;

        public event AcceptedEventHandler Accepted;

        #endregion

        #region Init

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            uint mercCount = 0;
            AppUser appUser = AppUser.Instance;
            titleText.ApplyLocaleId("mercenary_selection_title");

            // mercenaries list
            List<UserMercenary> mercenaryList = appUser.MercenaryClassMap.Values.ToList();
            // Orders items by ascending CmClass.Index, so the grid does not depend on the map's
            // iteration order.
            mercenaryList.Sort((userMercenary0,
                                userMercenary1) => userMercenary0.CmClass.Index -
                                                   userMercenary1.CmClass.Index);

            // The first row exists before the loop, and a new row starts only when the current one
            // holds MercsPerRow items, e.g. 7 mercenaries give rows of 3, 3 and 1; an empty map
            // still leaves one empty row.
            CreateNewRow();

            foreach (UserMercenary userMercenary in mercenaryList)
            {
                if (mercCount >= MercsPerRow)
                {
                    CreateNewRow();
                    mercCount = 0;
                }

                mercCount++;

                // The object name includes the class id and is also used as the item's view id.
                MercenaryItemView item = UnityObjectUtils.InstantiateGameObjectWithComponent<MercenaryItemView>(
                    mercenaryItemPrefabGameObject,
                    $"{MercenaryItemView.NameStatic}:{userMercenary.ClassId}",
                    currentRowTransform
                );

                item.Init(item.gameObject.name, this, userMercenary);
                item.Selected += MercenaryItemViewOnSelected;
                AddChildrenUIView(item);
            }

            EventManager.Once("DisableOverlayView.MouseDown", DisableOverlayOnMouseDown);
            UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
        }

        /// <summary>
        /// The source item is ignored: any item's info button accepts the whole panel.
        /// </summary>
        private void MercenaryItemViewOnSelected(MercenaryItemView source)
        {
            AcceptButtonClick();
        }

        #endregion

        private void CreateNewRow()
        {
            // Clones the horizontal container template under the vertical container and makes the
            // clone the row that new items go into.
            currentRowTransform = UnityObjectUtils.InstantiateGameObject(mercenaryItemHorizontalContainer, mercenaryItemHorizontalContainer.gameObject.name
                , mercenaryItemVerticalContainerTransform).transform;
        }

        private void DisableOverlayOnMouseDown( object source, object data0, object data1)
        {
            CloseButtonClick();
        }

        #region Clean up

        /// <summary>
        /// Unregisters the scene-change listener that AcceptButtonClick may have added, and hides
        /// the overlay shown in Init.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            EventManager.Unregister("OutpostApp.SceneChange", OnAppSceneChange);
            UIManager.HideDisableOverlay();
        }

        #endregion

        #region Input

        /// <summary>
        /// The global event is dispatched before the Closed event, and the object is destroyed
        /// last.
        /// </summary>
        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
            {
                return;
            }

            EventManager.Dispatch(this, EventClosed);
            if (Closed != null)
            {
                Closed(this);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Accepting does not destroy the panel; it stays until OnAppSceneChange fires.
        /// </summary>
        [UsedImplicitly]
        public void AcceptButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (accepted)
            {
                return;
            }

            accepted = true;

            EventManager.Dispatch(this, EventAccepted);
            if (Accepted != null)
            {
                Accepted(this);
            }

            EventManager.On("OutpostApp.SceneChange", OnAppSceneChange);
        }

        protected override bool OnAndroidBackButton()
        {
            CloseButtonClick();

            // don't process back button by anyone else
            return false;
        }

        /// <summary>
        /// Runs after the panel was accepted and the scene changes; OnDestroy then unregisters this
        /// listener.
        /// </summary>
        private void OnAppSceneChange(object source
                                      , object data0
                                      , object data1)
        {
            Destroy(gameObject);
        }

        #endregion
    }
}
