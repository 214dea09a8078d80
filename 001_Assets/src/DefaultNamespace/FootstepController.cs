/*
 * Emits alternating left and right footprint particles while the object moves, using dry or water
 * emitters depending on the flag passed in. UpdateSteps compares the current position with the one
 * stored at its previous call and turns the object to face that movement. It adds Time.deltaTime
 * to a timer until a step is due, so it assumes one call per frame.
 */
using UnityEngine;

namespace DefaultNamespace
{
    public class FootstepController : MonoBehaviour
    {
        /// <summary>
        /// Compared against the distance moved since the previous UpdateSteps call, not against
        /// units per second.
        /// </summary>
        [SerializeField] private float minSpeed;
        [SerializeField] private float timeBetweenFootsteps;
        [SerializeField] private ParticleSystem left;
        [SerializeField] private ParticleSystem right;
        [SerializeField] private ParticleSystem leftWater;
        [SerializeField] private ParticleSystem rightWater;

        private Vector3 lastPosition;
        private float footTime;
        private bool flipFlop;
        private float minSpeedSqr;

        private void Start()
        {
            lastPosition = transform.position;
            // Squared once here so UpdateSteps can compare against sqrMagnitude without a square
            // root, e.g. minSpeed 0.05 gives 0.0025; later inspector changes to minSpeed are not
            // picked up.
            minSpeedSqr = minSpeed * minSpeed;
        }

        public void UpdateSteps(bool isInWater)
        {
            var curPosition = transform.position;
            var delta = curPosition - lastPosition;
            var mag = delta.sqrMagnitude;
            
            // Below the threshold the timer resets, so a walk that starts again waits a full
            // interval before its first print.
            if (mag >= minSpeedSqr)
            {
                transform.rotation = Quaternion.LookRotation(delta, Vector3.up);
                footTime += Time.deltaTime;
                if (footTime > timeBetweenFootsteps)
                {
                    // The toggle happens before the emitter is chosen, so the first step uses the
                    // left emitter.
                    flipFlop = !flipFlop;
                    footTime = 0;
                    if (!isInWater)
                    {
                        var ep = new ParticleSystem.EmitParams();
                        // Dry prints take the object's yaw so each footprint points along the
                        // walking direction.
                        ep.rotation = transform.eulerAngles.y;
                        
                        if (flipFlop)
                        {
                            left.Emit(ep, 1);
                        }
                        else
                        {
                            right.Emit(ep, 1);
                        }
                    }
                    else
                    {
                        var ep = new ParticleSystem.EmitParams();
                        
                        if (flipFlop)
                        {
                            var pos = leftWater.transform.position;
                            // The water effect is placed at the foot's horizontal position with a
                            // fixed height of 0.01.
                            pos.y = 0.01f;
                            ep.position = pos;
                            leftWater.Emit(ep, 1);
                        }
                        else
                        {
                            var pos = rightWater.transform.position;
                            pos.y = 0.01f;
                            ep.position = pos;
                            rightWater.Emit(ep, 1);
                        }
                    }
                }
            }
            else
            {
                footTime = 0;
            }

            lastPosition = curPosition;
        }
    }
}
