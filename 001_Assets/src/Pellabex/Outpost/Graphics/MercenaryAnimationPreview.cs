/*
 * An on-screen debug panel for previewing a character's shoot animation: a button fires the
 * "shoot_1" trigger, and a slider picks a shoot angle from -180 to 180 degrees. Each LateUpdate
 * resets the object's local rotation and then overrides the spine's world rotation. When not
 * shooting, the spine faces the body's yaw; while shooting, it faces the chosen angle plus 90. The
 * shoot flag stays set from the button press until OnShootComplete clears it.
 */
using UnityEngine;

using Pellabex.Parzival.UnityObject;

namespace Pellabex.Outpost.Graphics
{
    public class MercenaryAnimationPreview : MonoBehaviour
    {
        private Quaternion baseLocalRotation;

        private Transform spine;

        private float shootAngle;

        private bool shoot;

        private Animator animator;

        private void OnGUI()
        {
            using (new GUILayout.VerticalScope(new GUIStyle()
            {
                padding=new RectOffset(20, 20, 20, 20)
            },
            GUILayout.Width(500)))
            {
                if (GUILayout.Button("Shoot"))
                {
                    animator.SetTrigger("shoot_1");
                    shoot = true;
                }

                GUILayout.Label(string.Format("Shoot Angle {0}", shootAngle));
                shootAngle = GUILayout.HorizontalSlider(shootAngle, -180, 180);
            }
        }

        void Start()
        {
            animator = GetComponent<Animator>();
            
            // Fixed rest orientation of a 90-degree yaw, reapplied at the start of every
            // LateUpdate.
            baseLocalRotation = Quaternion.Euler(0, 90, 0);
            
            spine = animator.GetBoneTransform(HumanBodyBones.Spine);
        }

        private void OnShootStart()
        {

        }

        private void OnShootComplete()
        {
            shoot = false;
        }

        /// <summary>
        /// LateUpdate runs after the Animator has evaluated, so the spine rotation set here
        /// replaces the animated spine pose for this frame.
        /// </summary>
        void LateUpdate()
        {
            transform.localRotation = baseLocalRotation;

            if (!shoot)
            {
                spine.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            }
            else
            {
                // Example: with a body yaw of 90 and shootAngle -30, localRotation is 120, which
                // is above 90, so the object's local yaw becomes 120.
                float localRotation = transform.eulerAngles.y - shootAngle;
                if (localRotation > 90)
                {
                    Vector3 clamp = new Vector3(0, localRotation, 0);
                    transform.localRotation = Quaternion.Euler(clamp);
                }

                if (localRotation < -90)
                {
                    Vector3 clamp = new Vector3(0, localRotation, 0);
                    transform.localRotation = Quaternion.Euler(clamp);
                }

                // Example: a shootAngle of 0 gives a spine world yaw of 90, the same as the rest
                // orientation.
                spine.rotation = Quaternion.Euler(0, shootAngle + 90, 0);

                Transform muzzleLocator = transform.FindRecursive("muzzle_locator");
                if (muzzleLocator != null)
                {
                    Debug.LogFormat("<color=cyan>x: {0}, y: {1}, z: {2}</color>", muzzleLocator.position.x, muzzleLocator.position.y, muzzleLocator.position.z);
                }

                Debug.Break();
        }
    }
    }
}
