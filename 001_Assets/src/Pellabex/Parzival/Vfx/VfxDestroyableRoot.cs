/*
 * Treats every VfxDestroyable below this object as one effect. Awake gathers them, inactive
 * children included. Destroy stops each one and then yields until all report Destroyed, polling
 * every 0.1 seconds. WaitForComplete yields until none is Alive. Both are returned as enumerators,
 * so the caller must run them.
 */
using System.Collections;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxDestroyableRoot : MonoBehaviour
    {
        private VfxDestroyable[] destroyables;

        /// <summary>
        /// One instance reused by both polling loops.
        /// </summary>
        private WaitForSeconds waitYield = new WaitForSeconds(0.1f);

        public bool IsNotDestroyed
        {
            get
            {
                // Becomes true as soon as one child is not yet destroyed; with no children it
                // stays false.
                var result = false;

                for (var i = 0; i < destroyables.Length; i++)
                {
                    if (!destroyables[i].Destroyed)
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
        }

        public bool IsAlive
        {
            get
            {
                // One Alive child is enough; an empty array gives false.
                var result = false;

                for (var i = 0; i < destroyables.Length; i++)
                {
                    if (destroyables[i].Alive)
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
        }

        private void Awake()
        {
            // Gathered once, so destroyables added after Awake are not tracked.
            destroyables = GetComponentsInChildren<VfxDestroyable>(true);
        }

        public IEnumerator Destroy()
        {
            for (var i = 0; i < destroyables.Length; i++)
            {
                destroyables[i].StopAll();
            }

            yield return WaitForDestroyables();
        }

        public IEnumerator WaitForComplete()
        {
            while (IsAlive)
            {
                yield return waitYield;
            }
        }

        private IEnumerator WaitForDestroyables()
        {
            while (true)
            {
                // Waits before the first check, so Destroy takes at least one 0.1 s step even when
                // everything is already destroyed.
                yield return waitYield;

                if (!IsNotDestroyed)
                {
                    break;
                }
            }
        }

        public void ResetAll()
        {
            for (var i = 0; i < destroyables.Length; i++)
            {
                destroyables[i].ResetAll();
            }
        }
    }
}
