/*
 * Extends the entity view so showing or hiding it also activates or deactivates an optional inner
 * object; when none is assigned, only the base behaviour runs.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class VehicleView : EntityView
    {
        [SerializeField]
        private GameObject innerAssetGameObject;

        public override void Show()
        {
            base.Show();
            if (innerAssetGameObject != null)
            {
                innerAssetGameObject.SetActive(true);
            }
        }

        public override void Hide()
        {
            base.Hide();
            if (innerAssetGameObject != null)
            {
                innerAssetGameObject.SetActive(false);
            }
        }
    }
}
