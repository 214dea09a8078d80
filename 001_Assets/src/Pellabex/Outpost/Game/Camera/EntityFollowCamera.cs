/*
 * Moves its object to a target's position plus an offset each LateUpdate, easing or snapping, and
 * sets a fixed rotation from the rotation offset; nothing moves until Init supplies a target.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
    public class EntityFollowCamera : MonoBehaviour
    {
        private Transform target;

        public Vector3 positionOffset;
        public Vector3 rotationOffset;
        public float positionEasingFactor = 1f;
        public float rotationEasingFactor = 0.05f;

        public void Init(Transform target, Vector3 positionOffset, Vector3 rotationOffset)
        {
            this.target = target;
            this.positionOffset = positionOffset;
            this.rotationOffset = rotationOffset;
        }

        private void LateUpdate()
        {
            if (target == null || target.gameObject.Equals(null))
            {
                return;
            }

            // Position
            var targetPosition = target.position + positionOffset;
            
            // Below 1, the camera covers that fraction of the remaining gap each frame, so 0.25
            // closes a quarter of it per frame; 1 or more snaps straight to the target.
            if (positionEasingFactor < 1f)
            {
                transform.position = Vector3.Lerp(transform.position, targetPosition, positionEasingFactor);
            }
            else
            {
                transform.position = targetPosition;
            }

            // Rotation
            var eulerAngles = transform.eulerAngles;
            eulerAngles.x = rotationOffset.x;
            // The y offset is in quarter turns, so 2 gives 180 degrees, while x and z are used as
            // plain degrees.
            eulerAngles.y = rotationOffset.y * 90f;
            eulerAngles.z = rotationOffset.z;
            transform.eulerAngles = eulerAngles;
        }
    }
}
