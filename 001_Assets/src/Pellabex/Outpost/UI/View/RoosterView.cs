/*
 * Shows a small count badge for one rooster id, hiding its image and text when the count is zero
 * or less. In managed mode the view listens on EventManager under the key from
 * RoosterManager.GetRoosterPlayerPrefKey and re-reads the count from RoosterManager on each event.
 * In unmanaged mode the caller pushes counts through UpdateRoosterCount. A view with a serialized
 * roosterId initialises itself in Awake.
 */
using JetBrains.Annotations;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Rooster;
using Pellabex.Parzival.UI.View;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View
{
    public class RoosterView : BaseUIView
    {
        #region Member Variables
        /// <summary>
        /// When set in the inspector, Awake initialises the view in managed mode with the
        /// GameObject name as id; otherwise code must call Init.
        /// </summary>
        [SerializeField]
        private string roosterId;
        
        [SerializeField]
        private Image image;
        
        [SerializeField]
        private TMP_Text valueText;

        /// <summary>
        /// Counts above this show MaxReachedString instead of digits.
        /// </summary>
        private const int MaxAlert = 9;
        private const string MaxReachedString = "···";
#endregion
        
        #region Properties
        public string RoosterId { get; private set; }
        public bool Managed { get; private set; }
        #endregion
        
        protected override void Awake()
        {
            base.Awake();
            if (!string.IsNullOrEmpty(roosterId))
            {
                Init(name, null, roosterId);
            }
        }

        /// <summary>
        /// Unmanaged views start at count 0, which hides them until UpdateRoosterCount gets a
        /// positive number.
        /// </summary>
        public void Init(string id, BaseUIView parent, string roosterId, bool managed = true)
        {
            base.Init(id, parent);

            RoosterId = roosterId;
            Managed = managed;

            if (Managed)
            {
                EventManager.On(RoosterManager.GetRoosterPlayerPrefKey(RoosterId), RoosterManagerOnRoosterUpdated);
                Refresh();
            }
            else
            {
                UpdateRoosterCount(0);
            }
        }

        private void RoosterManagerOnRoosterUpdated(object source, object data0, object data1)
        {
            Refresh();
        }

        /// <summary>
        /// The image and text components are re-enabled here because Hide switches them off
        /// directly.
        /// </summary>
        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);
            image.enabled = true;
            valueText.enabled = true;
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);
            image.enabled = false;
            valueText.enabled = false;
        }
        
        public void Refresh()
        {
            if (Managed)
            {
                var roosterCount = RoosterManager.GetRoosterCount(RoosterId);
                UpdateRoosterCount(roosterCount);
            }
        }

        /// <summary>
        /// For example, 4 shows "4", 10 shows MaxReachedString, and 0 or a negative count clears
        /// the text and hides the badge.
        /// </summary>
        public void UpdateRoosterCount(int roosterCount)
        {
            if (roosterCount <= 0)
            {
                LocalisationManager.ApplyLiteral(valueText, String.Empty);
                Hide();
            }
            else
            {
                LocalisationManager.ApplyLiteral(valueText, roosterCount > MaxAlert ? MaxReachedString : roosterCount.ToString());
                Show();
            }
        }

        /// <summary>
        /// Unregisters under the same RoosterId-derived key that Init registered with.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            EventManager.Unregister(RoosterManager.GetRoosterPlayerPrefKey(RoosterId), RoosterManagerOnRoosterUpdated);
        }
    }
}
