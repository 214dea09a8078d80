/*
 * Keeps an object sized and placed to fill the camera's view at a chosen depth, every LateUpdate
 * and also in the editor. The depth is the serialized distance, or a point just inside the far or
 * near clip plane. The view height at that depth sets the scale, and the object takes the camera's
 * orientation. It is then placed along the central view ray.
 */
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxBackDrop : MonoBehaviour
    {
        [SerializeField]
        private Camera targetCamera;

        [SerializeField]
        private float distance;

        [SerializeField]
        private Distance setDistance;

        [SerializeField]
        private bool scaleToAspect;

        private void Start()
        {
            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }
        }

        private void LateUpdate()
        {
            var distance = this.distance;

            if (setDistance == Distance.Far)
            {
                // Pulls in by 1/150 of the far plane, e.g. far 1000 gives 993.33.
                distance = targetCamera.farClipPlane - (targetCamera.farClipPlane / 150f);
            }
            else if (setDistance == Distance.Near)
            {
                distance = targetCamera.nearClipPlane + (targetCamera.nearClipPlane / 150f);
            }

            // Frustum height at that depth: field of view 60 and distance 10 give 2·10·tan(30°) ≈
            // 11.55.
            var height = 2f * distance * Mathf.Tan(targetCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // With aspect 16:9 the width is about 20.5; the y scale uses the height only when
            // scaleToAspect is set, otherwise it copies the width and the object stays square.
            var width = height * targetCamera.aspect;

            //fit to screen
            transform.localScale = new Vector3
            (
                width,
                scaleToAspect
                    ? height
                    : width,
                1f
            );

            transform.LookAt(transform.position + (targetCamera.transform.rotation * Vector3.forward),
                targetCamera.transform.rotation * Vector3.up);

            // The ray origin lies on the near plane, so the near distance is subtracted to land at
            // the chosen distance from the camera.
            var backDropDistance = distance - targetCamera.nearClipPlane;

	        // position fetching at "viewport" space routed from the camera through the Z-axis
            var ray = targetCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 1f));
	        var pos = ray.direction;

            // pushing position away from camera by backdrop distance
            pos.Scale(new Vector3(backDropDistance, backDropDistance, backDropDistance));
            var calculated = ray.origin + pos;
            transform.position = calculated;
        }
    }
}
