/*
 * Spins the object by direction degrees per second about its local axes, optionally only while it
 * moves. When disabled it puts the local rotation back to what Start saw.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxRotator : MonoBehaviour
    {
        [SerializeField]
        private Vector3 direction;

        [SerializeField]
        private bool stopOnNoMovement;

        [SerializeField]
        private float stopTolerance;

        private Quaternion baseRotation;
        private Vector3 lastPosition;
        /// <summary>
        /// Squared once per enable so Update compares sqrMagnitude without a square root; a
        /// tolerance of 0.01 gives 0.0001.
        /// </summary>
        private float stopToleranceSqr;
        private bool initialised;

        private void Start()
        {
            baseRotation = transform.localRotation;
            initialised = true;
        }

        private void OnDisable()
        {
            // Without this, disabling before Start would write an unset rotation.
            if (!initialised)
            {
                return;
            }

            transform.localRotation = baseRotation;
        }

        private void OnEnable()
        {
            lastPosition = transform.position;
            stopToleranceSqr = stopTolerance * stopTolerance;
        }

        private void Update()
        {
            var movement = transform.position - lastPosition;

            if (stopOnNoMovement)
            {
                // Movement is measured per frame, so the tolerance is a distance per frame and its
                // effect changes with frame rate.
                if (movement.sqrMagnitude > stopToleranceSqr)
                {
                    transform.Rotate(direction * UnityEngine.Time.deltaTime, Space.Self);
                }
            }
            else
            {
                transform.Rotate(direction * UnityEngine.Time.deltaTime, Space.Self);
            }

            lastPosition = transform.position;
        }
    }
}
