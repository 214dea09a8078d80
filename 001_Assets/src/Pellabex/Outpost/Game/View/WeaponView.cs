using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The model of a weapon. WeaponPoolFactory puts it on every pooled weapon model, so the same pooled object serves
    /// either as the view of a deployed weapon entity (turrets, goats, animated deployables derive from it), or as a
    /// bare model held by a mercenary (WeaponEntry) or shown on a weapon pick-up (WeaponItemView), which take it from
    /// the pool without an entity.
    /// </summary>
    public class WeaponView : EntityView
    {
        /// <summary>
        /// Filled on first use with every child renderer, inactive ones included. Renderers added
        /// to the model later are not picked up.
        /// </summary>
        private Renderer[] renderers;

        // Public properties ///////////////////////////////////////////////////////////////////////////////////////////

        public Weapon Weapon => Entity as Weapon;

        /// <summary>
        /// Starts true: a fresh model is visible until Hide or SetRenderersEnabled turns it off.
        /// </summary>
        public bool RenderersEnabled { get; private set; } = true;

        // Public methods //////////////////////////////////////////////////////////////////////////////////////////////

        public override void Show()
        {
            base.Show();

            SetRenderersEnabled(true);
        }

        public override void Hide()
        {
            base.Hide();

            SetRenderersEnabled(false);
        }

        /// <summary>
        /// Shows or hides the model's renderers (the object itself stays active, so its locators keep following).
        /// </summary>
        public void SetRenderersEnabled(bool rendererEnabled)
        {
            RenderersEnabled = rendererEnabled;

            Renderer[] modelRenderers = GetRenderers();
            for (int i = 0; i < modelRenderers.Length; i++)
            {
                // A cached renderer that was destroyed compares equal to null and is skipped.
                if (modelRenderers[i] != null)
                {
                    modelRenderers[i].enabled = rendererEnabled;
                }
            }
        }

        /// <summary>
        /// A pooled model comes out as a plain visible model at the origin of its parent.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            // Turns back on any renderers left off by a Hide before the model went back to the
            // pool.
            SetRenderersEnabled(true);
        }

        public override void Return()
        {
            base.Return();

            // The model may next be taken as a bare model: it must stop following the entity it showed
            if (Initialized)
            {
                InitReset();
            }
        }

        // Private methods /////////////////////////////////////////////////////////////////////////////////////////////

        private Renderer[] GetRenderers()
        {
            if (renderers == null)
            {
                renderers = GetComponentsInChildren<Renderer>(true);
            }

            return renderers;
        }
    }
}
