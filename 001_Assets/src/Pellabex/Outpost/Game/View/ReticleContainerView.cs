/*
 * Holds the reticle container at a stored yaw while keeping its x and z Euler angles, and toggles
 * its GameObject only when the active state would change. Unlike the muzzle flash container, it
 * adds no offset and does not reapply the angle every frame.
 */
using Pellabex.Parzival.UnityObject;
using UnityEngine;
using UnityEngine.Rendering;

namespace Pellabex.Outpost.Game.View
{
    public class ReticleContainerView : MonoBehaviour
    {
        private float fireAngle;

        public void SetAngle(float angle)
        {
            fireAngle = angle;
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
            var angles = transform.eulerAngles;
            angles.y = fireAngle;
            transform.eulerAngles = angles;
        }
    }
}
