/*
 * Shows floating damage numbers over entity views, reusing a stack of preloaded EnergyUpdateView
 * objects. FillPool fills the stack and turns pooling on. ShowEnergyUpdateView pops a live view,
 * or takes one from the shared pool manager, initialises it, and listens for Complete.
 * OnEnergyUpdateComplete pushes the view back while pooling is on, or returns it to the shared
 * manager once Reset or OnDestroy has turned pooling off.
 */
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Pooling;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Pooling;
using Pellabex.Outpost.Game.Camera;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class EnergyUpdatePool
    {
        /// <summary>
        /// Set by Reset and OnDestroy and cleared by FillPool; while set, no new numbers are shown
        /// and finished ones leave the stack.
        /// </summary>
        private bool disablePooling;
        /// <summary>
        /// Parent for every view the pool hands out; it is set in FillPool, so FillPool must run
        /// first.
        /// </summary>
        private Transform poolParent;

        private readonly Stack<EnergyUpdateView> energyUpdateViewPool = new Stack<EnergyUpdateView>();

        public void ShowEnergyUpdateView(EntityView entityView, int damage, bool nearDeath, bool critical, bool armor)
        {
            if (disablePooling)
                return;

            if (entityView.Hidden)
                return;

            // Viewport coordinates run from 0 to 1 on screen; the 0.1 margin keeps numbers for
            // entities just off the edge, so x = 1.05 passes while x = 1.2 is dropped.
            var pos = GameCamera.Instance.UnityCamera.WorldToViewportPoint(entityView.transform.position);
            if (pos.x < -0.1f || pos.x > 1.1f || pos.y < -0.1f || pos.y > 1.1f)
                return;

            EnergyUpdateView energyUpdateView = null;

            // Null entries are skipped, and the loop stops at the first view whose Destroyed flag
            // is false.
            while (energyUpdateViewPool.Count > 0)
            {
                energyUpdateView = energyUpdateViewPool.Pop();
                if (energyUpdateView == null)
                    continue;

                if (energyUpdateView.Destroyed == false)
                    break;
            }

            // Falls back to the shared pool manager only when the stack gave nothing.
            if (energyUpdateView == null)
            {
                while (true)
                {
                    energyUpdateView = OutpostGameObjectPoolManager.Instance.Get<EnergyUpdateView>();
                    if (energyUpdateView == null)
                        continue;

                    if (energyUpdateView.Destroyed == false)
                    {
                        energyUpdateView.transform.SetParent(poolParent);
                        break;
                    }
                }
            }

            energyUpdateView.Init(energyUpdateView.gameObject.name, null, damage,
                nearDeath,
                critical,
                armor,
                entityView.DamageTextCount);

            energyUpdateView.SetWorldPositionAndSpeed(entityView.transform.position, entityView.Entity.Speed.ToVector3());
            // The handler removes itself before pushing the view back, so a reused view never
            // carries two subscriptions.
            energyUpdateView.Complete += OnEnergyUpdateComplete;
        }

        private void OnEnergyUpdateComplete(EnergyUpdateView energyUpdateView)
        {
            if (disablePooling == false)
            {
                energyUpdateView.Complete -= OnEnergyUpdateComplete;
                energyUpdateViewPool.Push(energyUpdateView);
            }
            else
            {
                if (energyUpdateView.Destroyed == false)
                    OutpostGameObjectPoolManager.Instance.Return(energyUpdateView);
            }
        }

        public void FillPool(int amount)
        {
            // Clears first, so repeated calls do not stack preloaded views on top of old ones.
            ClearPool();

            poolParent = GameUIView.Instance.MercenaryStatusContainerRectTransform;

            disablePooling = false;
            for (int i = 0; i < amount; i++)
            {
                energyUpdateViewPool.Push(this.CreateEnergyUpdateView());
            }
        }

        private EnergyUpdateView CreateEnergyUpdateView()
        {
            var energyUpdateView = OutpostGameObjectPoolManager.Instance.Get<EnergyUpdateView>();
            energyUpdateView.transform.SetParent(poolParent);
            energyUpdateView.InitForPool();
            return energyUpdateView;
        }

        public void Reset()
        {
            // Pooling is turned off before clearing, so views still on screen go back to the
            // shared manager when they complete, not into the emptied stack.
            disablePooling = true;
            ClearPool();
        }

        private void ClearPool()
        {
            while (energyUpdateViewPool.Count > 0)
            {
                var energyUpdateView = energyUpdateViewPool.Pop();
                if (energyUpdateView.Destroyed == false)
                    OutpostGameObjectPoolManager.Instance.Return(energyUpdateView);
            }
        }

        public void OnDestroy()
        {
            disablePooling = true;
            ClearPool();
        }
    }
}
