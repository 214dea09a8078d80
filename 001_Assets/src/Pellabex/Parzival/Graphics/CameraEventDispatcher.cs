/*
 * Republishes the render callbacks of the Camera on this GameObject as C# events, each passing
 * that camera. PreRendered and PostRendered follow OnPreRender and OnPostRender. Rendered follows
 * OnRenderObject, filtered to this camera.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    public class CameraEventDispatcher : MonoBehaviour
    {
        public delegate void RenderedEventHandler(Camera source);
        public event RenderedEventHandler PreRendered;
        public event RenderedEventHandler Rendered;
        public event RenderedEventHandler PostRendered;

        public Camera Camera { get; private set; }

        private void Awake ()
        {
            // Cached once here and read by every callback; nothing refreshes it later.
            Camera = GetComponent<Camera>();
        }

        private void OnPreRender()
        {
            if (PreRendered == null) return;
            
            PreRendered(Camera);
        }

        private void OnRenderObject()
        {
            // OnRenderObject runs for every camera that renders the scene, so this check limits
            // Rendered to passes of this component's own camera.
            if (Camera.current != Camera) return;

            OnRender();
        }

        private void OnRender()
        {
            if (Rendered == null) return;
            
            Rendered(Camera);
        }

        private void OnPostRender()
        {
            if (PostRendered == null) return;
            
            PostRendered(Camera);
        }

        private void OnDestroy()
        {
            if (PreRendered != null)
            {
                // GetInvocationList returns a snapshot array, so removing each handler inside the
                // loop is allowed. Afterwards the event is null and holds no references to
                // subscribers.
                foreach (var @delegate in PreRendered.GetInvocationList())
                {
                    PreRendered -= (RenderedEventHandler)@delegate;
                }
            }
            
            if (Rendered != null)
            {
                foreach (var @delegate in Rendered.GetInvocationList())
                {
                    Rendered -= (RenderedEventHandler)@delegate;
                }
            }
            
            if (PostRendered != null)
            {
                foreach (var @delegate in PostRendered.GetInvocationList())
                {
                    PostRendered -= (RenderedEventHandler)@delegate;
                }
            }
        }
    }
}
