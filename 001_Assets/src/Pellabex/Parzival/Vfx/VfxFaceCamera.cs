/*
 * Turns the object about the vertical axis to face the camera each frame, in the editor too. The
 * camera is picked once in Awake, preferring the game camera over Camera.main.
 */
using Pellabex.Outpost.Game.Camera;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxFaceCamera : MonoBehaviour
    {
        private Camera mainCamera;

        private void Awake()
        {
            if (GameCamera.Instance != null)
            {
                mainCamera = GameCamera.Instance.UnityCamera;
            }
            else
            {
                mainCamera = Camera.main;
            }
        }

        private void OnEnable()
        {
            FaceCamera();
        }

        private void Update()
        {
            FaceCamera();
        }

        private void FaceCamera()
        {
            var targetPosition = mainCamera.transform.position;
            // Using the object's own height keeps the look direction level, so it only yaws and
            // never tilts.
            transform.LookAt(new Vector3(targetPosition.x, transform.position.y, targetPosition.z));
        }
    }
}
