/*
 * Displays a weapon lying in the world as an item: one or two pooled weapon models on a container,
 * a shadow, and a pooled status widget in the game UI. Init reads the weapon config, creates the
 * status widget if none is held, and records the prefab id and the model count. Show re-creates
 * the models from the prefab pool, while Hide and Return give them back. Return and OnDestroy also
 * return the widget. Update toggles the widget's active state from camera visibility.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Graphics;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.Pooling;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class WeaponItemView : ItemView, IStatusView
    {
        [SerializeField] private GameObject shadow;
        [SerializeField] private Transform weaponContainer;

        /// <summary>
        /// Pool the current models came from; CreateWeaponItem sets it and ReturnToPool clears it.
        /// Both models share one prefab id, so they share this pool.
        /// </summary>
        private PoolManager manager;
        private string weaponPrefab;

        private ItemStatusView itemStatusView;
        /// <summary>
        /// Counts frames since the last visibility check, only while the widget is not Hidden.
        /// </summary>
        private int statusViewVisibilityCheckCounter;
        private int weaponCount;

        private readonly List<WeaponView> weaponInstances = new List<WeaponView>();

        public override void Init(Senso.Model.Entity entity, PoolManager poolManager)
        {
            base.Init(entity, poolManager);
            var item = (Item) entity;

            // Only the first id in CmItem.Value is used for the weapon lookup.
            var cmWeapon = ConfigManager.ConfigModel.GetWeaponById(item.CmItem.Value[0]);

            // The widget is kept across re-inits and fetched only when none is held, e.g. on the
            // first Init or after Return or OnDestroy gave it back.
            if (itemStatusView == null)
            {
                itemStatusView = OutpostGameObjectPoolManager.Instance.Get<ItemStatusView>();
                itemStatusView.name = $"ItemStatus_{Entity.ToString()}";
                itemStatusView.transform.SetParent(GameUIView.Instance.EntityStatusContainerRectTransform, false);
                itemStatusView.Init(itemStatusView.name, null, this, cmWeapon.WeaponRarity);
                // The widget starts hidden until Show.
                itemStatusView.Hide(false, true);
            }

            weaponPrefab = item.CmItem.PrefabId;

            // A handedness of "both" yields two models; any other value yields one.
            weaponCount = cmWeapon.Handedness == "both" ? 2 : 1;
        }

        public override void Show()
        {
            base.Show();

            itemStatusView.Show(false, true);
            itemStatusView.UpdatePosition();

            // Starts a fresh list, so ReturnToPool sees only the models created by this Show.
            weaponInstances.Clear();
            SetWeapon(weaponPrefab);

            shadow.SetActive(true);
        }

        public override void Hide()
        {
            base.Hide();

            itemStatusView.Hide(false, true);

            ReturnToPool();

            shadow.SetActive(false);
        }

        private void ReturnToPool()
        {
            // Models are returned only when a pool was recorded; the list is cleared either way.
            if (manager != null)
            {
                for (var i = 0; i < weaponInstances.Count; i++)
                {
                    var weaponInstance = weaponInstances[i];
                    manager.Return(weaponInstance);
                }

                manager = null;
            }

            weaponInstances.Clear();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (itemStatusView != null)
            {
                OutpostGameObjectPoolManager.Instance.Return(itemStatusView);

                itemStatusView = null;
            }
        }

        public override void Return()
        {
            // Spawns a pooled disappear particle effect at the item's position before the base
            // return.
            var poolManager = PoolingManager.GetPoolManager("item_disappear");
            var particleView = (ParticleView) poolManager.Get();
            particleView.transform.position = transform.position;
            particleView.Init(poolManager, true);

            base.Return();

            // Giving the widget back here means a later Init will fetch a new one.
            if (itemStatusView != null)
            {
                OutpostGameObjectPoolManager.Instance.Return(itemStatusView);

                itemStatusView = null;
            }

            ReturnToPool();
        }

        protected override void Update()
        {
            base.Update();

            if (itemStatusView != null && !itemStatusView.Hidden)
            {
                statusViewVisibilityCheckCounter++;

                // The check runs on every fifth counted frame; the counter then resets to 0.
                if (statusViewVisibilityCheckCounter >= 5)
                {
                    // Only the GameObject's active state is toggled, and the Hidden flag is left
                    // alone. A widget hidden through Hide is skipped by the outer check, so it is
                    // never reactivated here.
                    var planetRevealed = GameCamera.IsWorldPositionVisible(transform.position);

                    if (planetRevealed && !itemStatusView.gameObject.activeSelf)
                    {
                        itemStatusView.gameObject.SetActive(true);
                    }
                    else if (!planetRevealed && itemStatusView.gameObject.activeSelf)
                    {
                        itemStatusView.gameObject.SetActive(false);
                    }

                    statusViewVisibilityCheckCounter = 0;
                }
            }
        }

        private void SetWeapon(string prefabId)
        {
            // A single model sits at the container origin; two models are placed mirror-wise at
            // ±0.1 x and ±0.25 z.
            if (weaponCount == 1)
            {
                CreateWeaponItem(prefabId, Vector3.zero);
            }
            else
            {
                CreateWeaponItem(prefabId, new Vector3(0.1f, 0.0f, 0.25f));
                CreateWeaponItem(prefabId, new Vector3(-0.1f, 0.0f, -0.25f));
            }
        }

        private void CreateWeaponItem(string prefabId, Vector3 positionOffset)
        {
            manager = PoolingManager.GetPoolManager(prefabId);
            // Each model is parented and reset, scaled to 2.4, and then shrunk if its largest
            // extent exceeds 0.75. Finally it is moved so its mesh is centred in x and z and rests
            // on the offset in y.
            var weaponView = (WeaponView) manager.Get();
            weaponView.transform.SetParent(weaponContainer);
            weaponView.transform.localPosition = Vector3.zero;
            weaponView.transform.localRotation = Quaternion.identity;
            weaponView.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);

            var meshFilter = weaponView.GetComponentInChildren<MeshFilter>();
            var renderers = weaponView.GetComponentsInChildren<Renderer>();
            var scaleValue = 2.4f;

            // Only the first renderer's bounds are measured. Example: a largest extent of 1.5
            // gives a scale of 0.75 / 1.5 × 2.4 = 1.2.
            var bounds = renderers[0].bounds;
            var max = Mathf.Max(bounds.extents.x, bounds.extents.y, bounds.extents.z);

            if (max > 0.75f)
            {
                var scale = 0.75f / max * scaleValue;
                weaponView.transform.localScale = new Vector3(scale, scale, scale);
                scaleValue = scale;
            }

            var mesh = meshFilter.sharedMesh.bounds;
            // Mesh bounds are local, so they are multiplied by the chosen scale. Subtracting the
            // centre's x and z and the minimum y places the mesh's base centre at positionOffset.
            var offset = mesh.center * scaleValue;
            var min = mesh.min * scaleValue;

            weaponView.transform.localPosition = new Vector3(-offset.x, -min.y, -offset.z) + positionOffset;
            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                // Both glow keywords are turned off, and every renderer is forced on, because a
                // model taken from the pool may still carry earlier settings.
                renderer.material.DisableKeyword(ShaderKeywords.OutpostMercenaryGlowOn);
                renderer.material.DisableKeyword(ShaderKeywords.OutpostItemGlowOn);
                renderer.enabled = true;
            }

            weaponInstances.Add(weaponView);
        }

        public void HideStatus()
        {
            // ReferenceEquals skips Unity's overloaded null check, so only an unassigned field
            // returns early.
            if (ReferenceEquals(itemStatusView, null))
            {
                return;
            }

            itemStatusView.Hide(false, true);
        }

        public void ShowStatus()
        {
            if (ReferenceEquals(itemStatusView, null))
            {
                return;
            }

            itemStatusView.Show(false, true);
        }
    }
}
