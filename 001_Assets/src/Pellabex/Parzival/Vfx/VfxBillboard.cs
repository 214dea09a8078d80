/*
 * Turns objects to share the camera's orientation every frame, in the editor too. The camera is
 * kept in static fields, so one choice applies to every instance. A camera passed to
 * ChangeTargetCamera wins over the game camera, which wins over Camera.main.
 */
using Pellabex.Outpost.Game.Camera;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxBillboard : MonoBehaviour
    {
        private static Camera targetCamera;
        private static Camera chosenCamera;

        public static void ChangeTargetCamera(Camera newCamera)
        {
            chosenCamera = newCamera;
            targetCamera = newCamera;
        }

        private void OnEnable()
        {
            // Re-resolved on each enable; since the field is static this also changes the camera
            // every other instance uses.
            targetCamera = chosenCamera != null ? chosenCamera : GameCamera.Instance?.UnityCamera;

            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }

            LookAtCamera();
        }

        private void Update()
        {
            LookAtCamera();
        }

        private void LookAtCamera()
        {
            var cameraRotation = targetCamera.transform.rotation;
            // Looking along the camera's forward with its up keeps the object parallel to the view
            // plane rather than pointed at the camera position.
            transform.LookAt(transform.position + cameraRotation * new Vector3(0f, 0f, 1f),
                cameraRotation * new Vector3(0f, 1f, 0f));
        }
    }
}
