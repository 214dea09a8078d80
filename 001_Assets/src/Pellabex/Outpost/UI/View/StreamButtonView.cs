/*
 * Switches a stream button between a default image and a broadcasting image. Awake runs Init,
 * which initialises the base view and then calls Dispose straight away. Update, Refresh and the
 * click handler do no work beyond the Active check. OnStartBroadcasting only records that a
 * refresh is pending, plus any non-empty error message.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
    public class StreamButtonView : BaseUIView
    {
        #region Inspector

        [SerializeField]
        private bool stopOnly;

        [SerializeField]
        private Image defaultImage;

        [SerializeField]
        private Image broadcastingImage;

        #endregion

        #region Overrides

        protected override void Awake()
        {
            base.Awake();

            Init(gameObject.name, null);
        }

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);
            Dispose();
        }

        private void Update()
        {
        }

        #endregion

        #region Private

        private bool pendingRefresh;
        private string pendingError;

        private void Refresh()
        {
        }

        /// <summary>
        /// ShowDefault and ShowBroadcasting are mutually exclusive: each activates one image's
        /// GameObject and deactivates the other.
        /// </summary>
        private void ShowDefault()
        {
            defaultImage.gameObject.SetActive(true);
            broadcastingImage.gameObject.SetActive(false);
        }

        private void ShowBroadcasting()
        {
            defaultImage.gameObject.SetActive(false);
            broadcastingImage.gameObject.SetActive(true);
        }

        #endregion

        #region UI callbacks

        [UsedImplicitly]
        public void ButtonClick()
        {
            if (!Active)
            {
                return;
            }
        }

        #endregion

        #region Event handlers

        private void OnStartBroadcasting(bool hasStarted, string errorMessage)
        {
            pendingRefresh = true;

            // A null or empty message leaves any earlier error in place rather than clearing it.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                pendingError = errorMessage;
            }
        }

        #endregion
    }
}
