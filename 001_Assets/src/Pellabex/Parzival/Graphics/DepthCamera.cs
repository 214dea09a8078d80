/*
 * Makes the attached camera render a depth texture, in edit mode too, replacing any other
 * depthTextureMode flags.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class DepthCamera : MonoBehaviour
    {
        private void Awake()
        {
            var camera = GetComponent<Camera>();
            camera.depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
