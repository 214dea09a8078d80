/*
 * Holds at most one primary and one special muzzle flash, taken from a pool, and keeps them aimed
 * along a fire angle. SetAngle turns the container to the given angle plus 180 degrees and stores
 * the resulting Euler angles. LateUpdate reapplies those angles every frame, so the yaw holds even
 * if parent transforms rotate the container during Update. AddFlash fills a slot, Fire plays it
 * only while the object is active, and RemoveFlash returns it to its pool.
 */
using Pellabex.Parzival.Pooling;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class MuzzleFlashContainerView : MonoBehaviour
    {
        private float fireAngle;

        private MuzzleFlashView primaryTrigger;
        private MuzzleFlashView specialTrigger;

        /// <summary>
        /// Zero until UpdateAngle runs, so before any angle is set LateUpdate holds the container
        /// at world Euler (0,0,0).
        /// </summary>
        private Vector3 angles;

        private void LateUpdate()
        {
            transform.eulerAngles = angles;
        }

        public void SetAngle(float angle)
        {
            // Example: an angle of 30 gives a yaw of 210.
            fireAngle = angle + 180f;
            UpdateAngle();
        }

        public void Enable()
        {
            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
            }
        }

        public void Disable()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void UpdateAngle()
        {
            angles = transform.eulerAngles;
            angles.y = fireAngle;
            transform.eulerAngles = angles;
        }

        public void AddFlash(string muzzleFlashId, bool isSpecial, float[] offset)
        {
            var poolManager = PoolingManager.GetPoolManager(muzzleFlashId);
            var flash = poolManager.Get() as MuzzleFlashView;
            flash.Init(poolManager);

            flash.transform.SetParent(transform);

            // The offset array is read in reverse, index 2 to x and index 0 to z, so it needs at
            // least three entries.
            flash.transform.localPosition = new Vector3(offset[2], offset[1], offset[0]);
            flash.transform.localRotation = Quaternion.identity;
            flash.transform.localScale = Vector3.one;

            if (isSpecial)
            {
                specialTrigger = flash;
            }
            else
            {
                primaryTrigger = flash;
            }
        }

        public void Fire(bool isSpecial)
        {
            // An inactive container ignores fire requests, and an empty slot is skipped as well.
            if (gameObject.activeSelf == false)
            {
                return;
            }

            if (isSpecial)
            {
                specialTrigger?.Trigger();
            }
            else
            {
                primaryTrigger?.Trigger();
            }
        }

        public void RemoveFlash(bool isSpecial)
        {
            // Returning clears the slot, so a second call for the same slot does nothing.
            if (isSpecial == false)
            {
                if (primaryTrigger != null)
                {
                    primaryTrigger.Return();
                    primaryTrigger = null;
                }
            }
            else if (specialTrigger != null)
            {
                specialTrigger.Return();
                specialTrigger = null;
            }
        }
    }
}
