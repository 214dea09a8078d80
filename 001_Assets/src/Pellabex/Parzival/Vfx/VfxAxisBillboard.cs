/*
 * Turns the object about its local z axis toward the camera every frame, in the editor as well.
 * Each frame it first restores the serialized base rotation, then writes a fresh z Euler angle.
 */
using Pellabex.Outpost.Game.Camera;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    [ExecuteInEditMode]
    public class VfxAxisBillboard : MonoBehaviour
    {
        private Camera mainCamera;

        [SerializeField]
        private Vector3 baseRotation = Vector3.zero;

        private Quaternion baseLocalRotation;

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

            // Converted once here, so editing baseRotation afterwards has no effect until the next
            // Awake.
            baseLocalRotation = Quaternion.Euler(this.baseRotation);
        }

        private void OnEnable()
        {
            Billboard();
        }

        private void Update()
        {
            Billboard();
        }

        private void Billboard()
        {
            // Restoring the base first keeps the z angle from building up over frames.
            transform.localRotation = baseLocalRotation;

            var pos = mainCamera.transform.position;

            var toCam = pos - transform.position;
            // Angle of the to-camera vector in the world y–z plane; a camera straight above gives
            // atan2(0, 1) = 0.
            var onPlaneAngle = Mathf.Atan2(toCam.z, toCam.y);
            // Scales the angle by how far forward points along the camera's right, so a forward
            // perpendicular to it yields a z angle of zero.
            var direction = Vector3.Dot(transform.forward, mainCamera.transform.right);

            var eulerAngles = transform.eulerAngles;
            eulerAngles.z = direction * onPlaneAngle * Mathf.Rad2Deg;
            transform.eulerAngles = eulerAngles;
        }
    }
}
