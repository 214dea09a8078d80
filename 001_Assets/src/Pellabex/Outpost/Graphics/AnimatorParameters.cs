using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    /// <summary>
    /// Hashed names (Animator.StringToHash) of the mercenary animator's parameters that the code sets.
    /// </summary>
    public static class AnimatorParameters
    {
        /// <summary>
        /// Hashed once at class load. Each string must match the animator controller's parameter
        /// name exactly; for example, Shoot is "shoot_1".
        /// </summary>
        public static readonly int Tap = Animator.StringToHash("tap");
        public static readonly int Victory = Animator.StringToHash("victory");
        public static readonly int Defeat = Animator.StringToHash("defeat");
        public static readonly int Shoot = Animator.StringToHash("shoot_1");
        public static readonly int ShootSpecial = Animator.StringToHash("shoot_2");
        public static readonly int Grounded = Animator.StringToHash("grounded");
    }
}
