/*
 * Relays an animation callback to the AnimationComplete event; nothing happens if no handler is
 * subscribed.
 */
using System;
using Pellabex.Parzival.Animation;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class SecondaryAnimatorListener : MonoBehaviour
    {
        public event Action AnimationComplete;

        [AnimationCallback]
        public void OnAnimationComplete()
        {
            AnimationComplete?.Invoke();
        }
    }
}
