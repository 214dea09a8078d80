using Pellabex.Outpost.Game.Camera;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxBillboard : MonoBehaviour
    {
        private static Camera targetCamera;

        public static void ChangeTargetCamera(Camera newCamera)
        {
            targetCamera = newCamera;
        }

        private void OnEnable()
        {
            targetCamera = GameCamera.Instance?.UnityCamera;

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
            transform.LookAt(transform.position + cameraRotation * new Vector3(0f, 0f, 1f),
                cameraRotation * new Vector3(0f, 1f, 0f));
        }
    }
}
