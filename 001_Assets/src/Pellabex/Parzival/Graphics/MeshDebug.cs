/*
 * Inspector toggles for drawing back faces, normals, tangents and soft normals, plus a line
 * length; the class declares no methods that read them.
 */
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    [ExecuteInEditMode]
    public class MeshDebug : MonoBehaviour
    {
        [SerializeField]
        private bool drawBackFacing;
        
        [SerializeField]
        private bool drawNormals;

        [SerializeField]
        private bool drawTangents;

        [SerializeField]
        private bool drawSoftNormals;

        [SerializeField]
        private float length = 0.1f;
    }
}
