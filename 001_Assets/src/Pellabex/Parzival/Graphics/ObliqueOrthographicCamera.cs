/*
 * While enabled, replaces the attached orthographic camera's projection with a sheared one whose x
 * and y shift with view depth; disabling restores the default projection.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class ObliqueOrthographicCamera : MonoBehaviour
    {
        [SerializeField, Range(0, 0.1f)]
        private float horizontalOffset = 0;

        [SerializeField, Range(0, 0.1f)]
        private float verticalOffset = 0;

        private Camera orthoCamera;
        private float width = 1024f;
        private float height = 1024f;

        private void Awake()
        {
            orthoCamera = GetComponent<Camera>();
        }

        private void OnEnable()
        {
            // Reapplies the offsets and size last stored by ApplyOblique, or 1024x1024 at first.
            ApplyOblique(horizontalOffset, verticalOffset, width, height);
        }

        private void OnDisable()
        {
            orthoCamera.ResetProjectionMatrix();
        }

        public void ApplyOblique (float h, float v, float width, float height)
        {
            orthoCamera.ResetProjectionMatrix();

            horizontalOffset = h;
            verticalOffset = v;

            this.width = width;
            this.height = height;

            Matrix4x4 m = orthoCamera.projectionMatrix;
                    
            // Clip x and y gain h and v times view-space z, which produces the oblique shear.
            m[0, 2] = h;
            m[1, 2] = v;
            
            // Aspect comes from the passed size: orthographic size 5 with 2048x1024 gives 0.1 here
            // and 0.2 below.
            m[0, 0] =  height / width * 1f/orthoCamera.orthographicSize;
            m[1, 1] = 1f/orthoCamera.orthographicSize;
            
            // Depth is fixed rather than taken from the clip planes: view z 0 maps to -1 and view
            // z -100 maps to 1.
            m[2, 2] = -0.02f;
            m[2, 3] = -1;
            
            m[3, 3] = 1f;

            orthoCamera.projectionMatrix = m;
        }

        private void Update()
        {
        
        }
    }
}
