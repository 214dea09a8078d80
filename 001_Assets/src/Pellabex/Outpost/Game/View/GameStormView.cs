/*
 * Draws the shrinking storm zone as two procedural meshes around the object's position: a wall at
 * the safe radius and a sloped skirt out to outerRadius. UpdateArea stores a start and end circle,
 * and Update lerps between them after the warning time. SetArea moves the object and rebuilds
 * vertices. Reset builds both meshes once, with fixed vertex and triangle buffers for up to 70
 * segments.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Parzival.Math;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [ExecuteInEditMode]
    public class GameStormView : MonoBehaviour
    {
        [Range(0.0f, 100.0f)]
        [SerializeField]
        private float radius;

        [SerializeField]
        private Vector3 position;

        [Range(0.01f, 3f)]
        [SerializeField]
        private float arcLength;

        [SerializeField]
        private float height;

        [SerializeField]
        private MeshFilter eye;

        [SerializeField]
        private MeshFilter top;

        private bool initialised;

        private Mesh topMesh;
        private Mesh eyeMesh;

        private float timer;
        private float warningTime;
        private float shrinkTime;
        private float duration;
        private Vector3 startPosition;
        private float startRadius;
        private float endRadius;

        [SerializeField]
        private float outerRadius = 256f;

        #region Public methods

        public Vector3 EndPosition { get; private set; }
        public float Radius { get { return radius; } }

        private void Update()
        {
            timer += Time.deltaTime;

            // Nothing moves until warningTime has passed; then shrinkTime measures progress
            // through the shrink.
            if (timer >= warningTime)
            {
                shrinkTime += Time.deltaTime;
                if (shrinkTime < duration)
                {
                    // Example: duration 10 and shrinkTime 2.5 give t = 0.25, so a radius shrinking
                    // from 40 to 20 is drawn at 35.
                    var t = Mathf.Clamp01(shrinkTime / duration);

                    position = Vector3.Lerp(startPosition, EndPosition, t);
                    radius = Mathf.Lerp(startRadius, endRadius, t);

                    SetArea(position, radius);
                }
            }
        }

        public void UpdateArea(
            Vector3 startPosition, 
            float startRadius,
            Vector3 endPosition, 
            float endRadius,
            float duration,
            float warningTime)
        {
            SetArea(startPosition, startRadius);

            this.startPosition = startPosition;
            this.startRadius = startRadius;
            EndPosition = endPosition;
            this.endRadius = endRadius;
            this.duration = duration;
            this.warningTime = warningTime;
            timer = 0.0f;
            shrinkTime = 0.0f;
        }

        public void SetArea(Vector3 targetPosition, float targetRadius)
        {
            radius = targetRadius;

            transform.position = targetPosition;

            // Meshes and buffers are built lazily on the first SetArea.
            if (initialised == false)
                Reset();

            UpdateStorm();
        }

        private void UpdateStorm()
        {
            var pivot = Vector3.zero;

            var circumference = 2 * Mathf.PI * radius;
            // Segment length is arcLength times radius / 4 (at least 1), but never shorter than
            // 1/70 of the circumference, which caps the ring at 70 segments.
            var maxCircleLength = Mathf.Max(arcLength * Mathf.Max(1, Mathf.Floor(radius / 4)), circumference / 70f);
            var numFullCircles = Mathf.Min(circumference / maxCircleLength, 70f);
            var integerPart = Mathf.FloorToInt(numFullCircles);
            var fractionalPart = numFullCircles % 1;
            var hasFraction = fractionalPart > 0f;
            var numSegments = integerPart + (hasFraction ? 1 : 0);
            // Example: radius 20 and arcLength 1 give 5-unit segments, 25.13 segments, 26 drawn,
            // degStep 14.32° and a last step of 1.90°, closing at 360°.
            var degStep = (maxCircleLength / radius) * Mathf.Rad2Deg;
            var finalDegs = 360f - degStep * integerPart;
            var x = 0;

            for (int i = 0; i <= numSegments; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    // The last column uses the shorter finalDegs step, so the ring closes at
                    // exactly 360° whatever the fraction.
                    var deg = hasFraction && i == numSegments ? (degStep * (i - 1) + finalDegs) : (degStep * i);
                    var templateTop = new Vector3(0, height * (j + 0), 0) + new Vector3(0, 0, radius);
                    // The eye wall keeps both vertices on radius at heights 0 and height; the top
                    // mesh puts its ground vertex on outerRadius and its upper vertex on radius.
                    var templateBottom = new Vector3(0, height * (j + 0), 0) + new Vector3(0, 0, j == 1 ? radius : outerRadius);
                    var debbugPivot = new Vector3(0, deg, 0);
                    // Each template is passed to RotateAroundPivot about the local origin with
                    // Euler angles (0, deg, 0); the object's transform gives the world centre.
                    var vertexTop = MathUtils.RotateAroundPivot(templateTop, pivot, debbugPivot);
                    var vertexBottom = MathUtils.RotateAroundPivot(templateBottom, pivot, debbugPivot);
                    x = i * 2 + j;
                    eyeMeshVertices[x] = vertexTop;
                    topMeshVertices[x] = vertexBottom;
                }
            }

            // Unused slots copy the last vertex, so the fixed triangles over them collapse to zero
            // area.
            for (int i = x + 1; i < eyeMeshVertices.Count; i++)
            {
                eyeMeshVertices[i] = eyeMeshVertices[x];
                topMeshVertices[i] = topMeshVertices[x];
            }

            // MarkDynamic hints that these meshes are rewritten often.
            eyeMesh.MarkDynamic();
            eyeMesh.SetVertices(eyeMeshVertices);
            eyeMesh.RecalculateBounds();

            topMesh.MarkDynamic();
            topMesh.SetVertices(topMeshVertices);
            topMesh.RecalculateBounds();
        }

        #endregion
        #region Private methods

        private List<Vector3> topMeshVertices;
        private List<int> topMeshTriangles;
        private List<Vector3> eyeMeshVertices;
        private List<int> eyeMeshTriangles;

        public void Reset()
        {
            initialised = true;

            topMesh = new Mesh();
            topMeshVertices = null;
            topMeshTriangles = null;
            eyeMesh = new Mesh();
            eyeMeshVertices = null;
            eyeMeshTriangles = null;

            // 142 vertices are 71 columns of two; 420 indices are 70 quads of six.
            var lenV = 142;
            var lenT = 420;

            eyeMeshVertices = new List<Vector3>(lenV);
            topMeshVertices = new List<Vector3>(lenV);
            for (int i = 0; i < lenV; i++)
            {
                eyeMeshVertices.Add(default(Vector3));
                topMeshVertices.Add(default(Vector3));
            }

            eyeMeshTriangles = new List<int>(lenT);
            topMeshTriangles = new List<int>(lenT);
            for (int i = 0; i < lenT; i++)
            {
                topMeshTriangles.Add(0);
                eyeMeshTriangles.Add(0);
            }

            var total = 70;
            for (int i = 0; i <= total; i++)
            {
                var i2 = i * 2;
                var i3 = (i + 1) * 2;
                var j6 = i * 6;

                for (int k = 0; k < 2; k++)
                {
                    // Only k = 0 and i below 70 build quads, so each column pair i, i+1 gets one
                    // quad.
                    if (i >= total || k >= 1)
                        continue;

                    var i0 = i2 + k;
                    var i1 = i3 + k;
                    var j0 = j6 + (k * 6);
                    eyeMeshTriangles[j0] = i0;
                    eyeMeshTriangles[j0 + 1] = i0 + 1;
                    eyeMeshTriangles[j0 + 2] = i1 + 1;
                    eyeMeshTriangles[j0 + 3] = i0;
                    eyeMeshTriangles[j0 + 4] = i1 + 1;
                    eyeMeshTriangles[j0 + 5] = i1;

                    // Same quad as the eye mesh in reverse order, so the skirt faces the other
                    // way.
                    topMeshTriangles[j0] = i1 + 1;
                    topMeshTriangles[j0 + 1] = i0 + 1;
                    topMeshTriangles[j0 + 2] = i0;
                    topMeshTriangles[j0 + 3] = i1;
                    topMeshTriangles[j0 + 4] = i1 + 1;
                    topMeshTriangles[j0 + 5] = i0;
                }
            }

            eyeMesh.SetVertices(eyeMeshVertices);
            eyeMesh.SetTriangles(eyeMeshTriangles, 0);

            topMesh.SetVertices(topMeshVertices);
            topMesh.SetTriangles(topMeshTriangles, 0);

            eye.mesh = eyeMesh;
            top.mesh = topMesh;
        }

        #endregion
    }
}
