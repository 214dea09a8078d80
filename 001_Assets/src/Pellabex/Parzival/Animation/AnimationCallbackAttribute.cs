/*
 * Holds a marker attribute with no members, plus an Animator extension that reports whether a
 * named clip is replaced by the animator's override controller.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pellabex.Parzival.Animation
{
    public class AnimationCallbackAttribute : Attribute
    {
        // Attribute used to signify a callable animation event function that's to be invoked via
        // a unique animation event
    }
    
    public static class AnimationExtensions
    {
        public static bool IsOverriden(this Animator animator, string animationName)
        {
            // A controller that is not an AnimatorOverrideController has no overrides, so the
            // answer is false.
            var overrideController = animator.runtimeAnimatorController as AnimatorOverrideController;
            if (overrideController == null)
            {
                return false;
            }

            var overrides = new global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<AnimationClip, AnimationClip>>(overrideController.overridesCount);
            overrideController.GetOverrides(overrides);

            // The first pair whose original clip name matches decides: true only when an override
            // clip is assigned. If no pair matches, the result is false.
            for (var i = 0; i < overrides.Count; i++)
            {
                var animationPair = overrides[i];
                if (animationPair.Key.name != animationName)
                {
                    continue;
                }

                return animationPair.Value != null;
            }
            
            return false;
        }
    }
}
