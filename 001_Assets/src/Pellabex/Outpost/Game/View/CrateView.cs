/*
 * Drives the on-map view of a crate: a pooled status widget showing its energy, a shadow and
 * optional parachute while it is above ground, and a swappable interaction material. Init takes a
 * status view from the shared pool once, parents it under the entity status container and leaves
 * it hidden. Show and Hide toggle it with the inner model, and UpdateEnergy keeps the bar in step
 * with the crate's energy. Update culls the widget against the camera and reacts to the crate's
 * height. Reset, OnDestroy and Return all hand the widget back to the pool.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Pooling;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Pooling;
using Pellabex.Parzival.Vfx;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class CrateView : EntityView, IStatusView
    {
        [SerializeField]
        private GameObject innerAssetGameObject;
        [SerializeField]
        private GameObject shadowProjector;
        [SerializeField]
        private Material interactionMaterial;
        [SerializeField]
        private VfxShaderAnimator shaderAnimator;
        [SerializeField]
        private Renderer interactionRenderer;
        [SerializeField]
        private MercenaryParachuteView mercenaryParachuteView;

        /// <summary>
        /// Held between Init and Reset, OnDestroy or Return; each of those returns it to the pool
        /// and nulls it, so the next Init fetches a fresh one.
        /// </summary>
        private CrateStatusView crateStatusView;
        /// <summary>
        /// Counts Update calls so the camera visibility test runs on every fifth frame, not every
        /// frame.
        /// </summary>
        private int statusViewVisibilityCheckCounter;
        private bool dropped;
        private Material oldMaterial;

        public override void Init(Entity entity, PoolManager poolManager)
        {
            base.Init(entity, poolManager);

            // Skipped on a re-Init while the widget is still held, so a crate never owns two
            // status views.
            if (crateStatusView == null)
            {
                crateStatusView = OutpostGameObjectPoolManager.Instance.Get<CrateStatusView>();
                crateStatusView.gameObject.name = string.Format("CrateStatus_{0}", Entity);
                crateStatusView.gameObject.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
                crateStatusView.Init(crateStatusView.gameObject.name, null, this, true);
                var crateEnergy = ((Crate) Entity).Energy;
                // Fill is the energy fraction: energy 30 with MaxEnergy 120 gives 0.25.
                crateStatusView.UpdateHealthBarFill(crateEnergy / ((Crate) Entity).MaxEnergy);
                crateStatusView.UpdateHealthText(crateEnergy);
                crateStatusView.HideHealthBar();
                // Starts hidden; Show reveals it through ShowStatusView.
                crateStatusView.Hide(false, true);
            }

            shaderAnimator.enabled = false;
            shadowProjector.SetActive(false);

            // Null-conditional because the parachute reference is optional on the prefab.
            mercenaryParachuteView?.Hide();
        }

        public override void Show()
        {
            base.Show();

            // Positions the widget before revealing it, so it does not appear at the place it was
            // last drawn.
            crateStatusView.UpdatePosition();
            innerAssetGameObject.SetActive(true);
            ShowStatusView();
        }

        public override void Hide()
        {
            base.Hide();

            innerAssetGameObject.SetActive(false);
            HideStatusView();
        }

        public void ShowStatusView()
        {
            // At full energy only the bare widget is shown, without a health bar.
            if (crateStatusView.Fill < 1f) crateStatusView.ShowHealthBar();
            crateStatusView.Show(false, true);
        }

        public void HideStatusView()
        {
            crateStatusView.Hide(false, true);
        }

        public void UpdateEnergy(float energy)
        {
            // Example: energy 45 with MaxEnergy 60 gives 0.75, which takes the else branch and
            // shows the bar; 60 gives 1 and hides the whole widget.
            var health = energy / ((Crate) Entity).MaxEnergy;
            if (health >= 1)
            {
                crateStatusView.UpdateHealthBarFill(health);
                crateStatusView.UpdateHealthText(energy);
                crateStatusView.Hide(false, true);
            }
            else
            {
                crateStatusView.UpdateHealthBarFill(health);
                crateStatusView.UpdateHealthText(energy);
                crateStatusView.ShowHealthBar();
                crateStatusView.Show(false, true);
            }
        }

        public void ShowEnergyUpdateView(int damage)
        {
            GameView.Instance.ShowEnergyUpdateView(this, damage, false, false, false);
        }

        protected override void Update()
        {
            base.Update();

            if (!crateStatusView.Hidden)
            {
                statusViewVisibilityCheckCounter++;
                // Visibility changes only touch the widget's GameObject, separate from its own
                // Hidden state, which guards this block.
                if (statusViewVisibilityCheckCounter >= 5)
                {
                    var positionVisible = GameCamera.IsWorldPositionVisible(transform.position);
                    if (positionVisible && !crateStatusView.gameObject.activeSelf)
                        crateStatusView.gameObject.SetActive(true);
                    else if (!positionVisible && crateStatusView.gameObject.activeSelf)
                        crateStatusView.gameObject.SetActive(false);
                    statusViewVisibilityCheckCounter = 0;
                }
            }

            // Above 0.01 units the crate counts as airborne; the activeSelf checks make the
            // parachute and shadow toggle only when that state flips.
            var improbable = transform.position.y > 0.01f;
            if (improbable && !shadowProjector.activeSelf)
            {
                mercenaryParachuteView?.Show();
                shadowProjector.SetActive(true);
            }
            if (!improbable && shadowProjector.activeSelf)
            {
                mercenaryParachuteView?.Hide();
                shadowProjector.SetActive(false);
            }
        }

        public override void Reset()
        {
            base.Reset();

            if (crateStatusView != null)
            {
                OutpostGameObjectPoolManager.Instance.Return(crateStatusView);
                crateStatusView = null;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (crateStatusView != null)
            {
                OutpostGameObjectPoolManager.Instance.Return(crateStatusView);
                crateStatusView = null;
            }
        }
        
        public override void Return()
        {
            // The disappear particle is placed at the crate's current position before the view
            // goes back to its pool.
            var pool = PoolingManager.GetPoolManager("item_disappear");
            ParticleView part = (ParticleView) pool.Get();

            part.transform.position = this.transform.position;
            part.Init(pool, true);
            
            base.Return();
            
            if (crateStatusView != null)
            {
                OutpostGameObjectPoolManager.Instance.Return(crateStatusView);
                crateStatusView = null;
            }
        }

        public void ShowInteraction()
        {
            if (shaderAnimator == null)
                return;
            shaderAnimator.enabled = true;
            // Saves the current material for HideInteraction; ShowInteraction must be paired with
            // HideInteraction, since a second call in between saves the interaction material
            // instead.
            oldMaterial = interactionRenderer.sharedMaterial;
            interactionRenderer.material = interactionMaterial;
        }

        public void HideInteraction()
        {
            if (shaderAnimator == null)
                return;
            shaderAnimator.enabled = false;
            // Restores the material saved by ShowInteraction.
            interactionRenderer.sharedMaterial = oldMaterial;
        }
        
        public void HideStatus()
        {
            crateStatusView?.Hide(false, true);
        }
        
        public void ShowStatus()
        {
            crateStatusView?.Show(false, true);
        }
    }
}
