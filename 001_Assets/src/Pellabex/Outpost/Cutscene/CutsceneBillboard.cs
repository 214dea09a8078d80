/*
 * Keeps its object facing the same way as the target camera, both at runtime and in the editor,
 * and logs a warning without turning while no camera is assigned.
 */
using UnityEngine;

namespace Pellabex.Outpost.Cutscene
{
    [ExecuteInEditMode]
    public class CutsceneBillboard : MonoBehaviour
    {
        [SerializeField] private Camera targetCamera;

        private void OnEnable()
        {
            LookAtCamera();
        }

        private void Update()
        {
            LookAtCamera();
        }

        private void LookAtCamera()
        {
            if (targetCamera == null)
            {
                Debug.LogWarningFormat("CutsceneBillboard object: {0} has no camera set", name);
                return;
            }
            
            Quaternion cameraRotation = targetCamera.transform.rotation;

            // Looking toward a point along the camera's forward axis copies the camera's rotation
            // rather than pointing at the camera's position.
            transform.LookAt(transform.position + cameraRotation * new Vector3(0, 0, 1),
                cameraRotation * new Vector3(0, 1, 0));
        }
    }
}
