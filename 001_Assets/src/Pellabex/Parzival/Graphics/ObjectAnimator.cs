/*
 * Moves a target transform along a ballistic, optionally curving path in fixed steps, then hides
 * parts of it and waits before relaunching. Reset launches from startPosition. FixedUpdate bends
 * and drops the velocity and moves the target, and Stop runs once lifetime elapses. The Waiting
 * state counts up to delay, then relaunches only when loop is set.
 */
using Pellabex.Parzival.Vfx;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    public class ObjectAnimator : MonoBehaviour
    {
        private enum State
        {
            Waiting,
            Animating
        }

        [SerializeField]
        private Transform targetTransform;

        [SerializeField]
        private string[] objectsToHideOnStop;

        [SerializeField]
        private bool autoPlay = true;

        [SerializeField]
        private Vector3 startPosition;

        [SerializeField]
        private Vector3 direction;

        [SerializeField]
        private Vector3 angularVelocity;

        [SerializeField]
        private float rotation;

        [SerializeField]
        private float speed;

        [SerializeField]
        private float delay;

        [SerializeField]
        private float lifetime;

        [SerializeField]
        private bool loop = true;

        [SerializeField]
        private float gravity;

        private float time;
        /// <summary>
        /// Defaults to Waiting, so with autoPlay off but loop on, the object still launches once
        /// delay elapses.
        /// </summary>
        private State state;
        private Vector3 velocity;

        private void Start()
        {
            if (autoPlay)
                Reset();
        }

        public void Play()
        {
            if (state == State.Waiting)
                Reset();
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, deltaTime returns the fixed step, so time counts seconds since
            // the last Reset or Stop.
            time += UnityEngine.Time.deltaTime;

            if (state == State.Animating)
            {
                // velocity is a displacement per fixed step. Rotating it by angularVelocity
                // degrees each step bends the path, and gravity/60 comes off its y each step; for
                // example, gravity 6 lowers it by 0.1 per step.
                velocity = Quaternion.Euler(angularVelocity) * velocity;
                velocity.y -= gravity / 60;

                // On the step where lifetime is reached, the target is not moved, and the
                // orientation below still uses the updated velocity.
                if (time >= this.lifetime)
                {
                    Stop();
                }
                else
                {
                    targetTransform.position += velocity;
                }

                // LookRotation points +Z along the velocity, and the -90° yaw applied first maps
                // local +X onto +Z, so +X faces the direction of travel.
                targetTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up) * Quaternion.Euler(0, -90f, 0);
            }
            else if (state == State.Waiting)
            {
                if (time >= this.delay)
                {
                    // Without loop, the object stays waiting until Play is called.
                    if (!loop) return;
                    
                    Reset();
                }
            }
        }

        private void Stop()
        {
            state = State.Waiting;
            time = 0f;

            if (objectsToHideOnStop != null)
            {
                for (int i = 0; i < objectsToHideOnStop.Length; i++)
                {
                    var child = targetTransform.Find(objectsToHideOnStop[i]);
                    if (child != null)
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }

            var destructible = targetTransform.GetComponent<VfxDestroyableRoot>();
            if (destructible != null)
            {
                StartCoroutine(destructible.Destroy());
            }
        }

        private void Reset()
        {
            state = State.Animating;
            time = 0f;
            
            // speed is divided by 60 to get a per-step length; for example, speed 6 moves 0.1
            // units per step. rotation then yaws the launch direction about world Y.
            velocity = direction.normalized * (speed / 60f);
            velocity = Quaternion.Euler(0, rotation, 0) * velocity;
            
            targetTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up) * Quaternion.Euler(0, -90f, 0);

            if (targetTransform == null) return;
            
            if (objectsToHideOnStop != null)
            {
                for (int i = 0; i < objectsToHideOnStop.Length; i++)
                {
                    Transform child = targetTransform.Find(objectsToHideOnStop[i]);
                    if (child != null)
                    {
                        child.gameObject.SetActive(true);
                    }
                }
            }

            targetTransform.position = this.startPosition;

            var destructible = targetTransform.GetComponent<VfxDestroyableRoot>();
            if (destructible != null)
            {
                destructible.ResetAll();
            }
        }
    }
}
