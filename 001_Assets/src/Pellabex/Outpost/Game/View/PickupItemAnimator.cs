/*
 * Animates a pickup with a small yaw wobble and a vertical motion around baseYPosition. Every
 * enable calls Reset, which starts a jump: the item rises by sin(t*bounceSpeed)*jumpHeight until
 * the sine turns negative. It then switches to a gentle cos-based bob of amplitude bounceMax.
 * Reset is public, so callers can start a new jump at any time.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class PickupItemAnimator : MonoBehaviour
    {
        [SerializeField]
        private Transform translateContainer;

        [SerializeField]
        private Transform rotateContainer;

        [SerializeField]
        private float rotationSpeed = 100f;

        [SerializeField]
        private float rotationAmplitude = 1f;

        [SerializeField]
        private float bounceSpeed = 3f;

        [SerializeField]
        private float bounceMax = 0.05f;

        [SerializeField]
        private float baseYPosition = 0.7f;

        [SerializeField]
        private float jumpHeight = 1f;

        private bool jump;
        private float jumpTimer;

        private void Update()
        {
            jumpTimer += Time.deltaTime;

            // With the default values the item swings between -1 and +1 degree of yaw.
            rotateContainer.transform.localRotation = Quaternion.Euler(0, Mathf.Sin(jumpTimer * rotationSpeed) * rotationAmplitude, 0);

            if (jump == false)
            {
                translateContainer.transform.localPosition = new Vector3(0, baseYPosition + (Mathf.Cos(jumpTimer * bounceSpeed) * bounceMax), 0);
            }
            else
            {
                translateContainer.transform.localPosition = new Vector3(0, baseYPosition + (Mathf.Sin(jumpTimer * bounceSpeed) * jumpHeight), 0);

                // With bounceSpeed 3 the sine goes negative just after t = pi/3, about 1.05 s. The
                // bob then starts near cos(pi) = -1, which is a height of 0.65 with the default
                // values.
                if (translateContainer.transform.localPosition.y < baseYPosition)
                {
                    jump = false;
                }
            }
        }

        private void OnEnable()
        {
            Reset();
            translateContainer.rotation = Quaternion.AngleAxis(20, new Vector3(1, 0, 0));
        }

        private void OnDisable()
        {
            jump = false;
            jumpTimer = 0;
        }

        public void Reset()
        {
            rotateContainer.transform.rotation = Quaternion.identity;
            translateContainer.transform.localPosition = new Vector3(0, baseYPosition, 0);

            jump = true;
            jumpTimer = 0;
        }
    }
}
