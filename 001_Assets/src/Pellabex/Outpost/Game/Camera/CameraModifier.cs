using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
    /// <summary>
    /// Camera modifier base class for adding effects onto a camera
    /// </summary>
    public abstract class CameraModifier : MonoBehaviour
    {
        /// <summary>
        /// Only subclasses can change Active; other code can only read it.
        /// </summary>
        public bool Active { get; protected set; }
        public abstract void Enable(UnityEngine.Camera unityCamera);
        public abstract void UpdateAll(Vector3 position);
    }
}
