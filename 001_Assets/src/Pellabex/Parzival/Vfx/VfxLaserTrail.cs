/*
 * Draws a laser bolt as two quads built in code, a short head and a tail, submitted each frame
 * with Graphics.DrawMesh instead of a renderer. Awake builds both meshes and private copies of the
 * two materials. OnEnable and Update turn the object about its z axis toward the camera. Update
 * records a start position on the first frame after enable or reset and stretches the tail over
 * the distance covered. Once FadeOut begins it shrinks both quads and raises their alpha depth.
 * FadeOut advances fadeOutTime each frame and sets Destroyed when it reaches fadeOutDuration.
 */
using System.Collections;
using Pellabex.Parzival.Coroutines;
using UnityEngine;

namespace Pellabex.Parzival.Vfx
{
    public class VfxLaserTrail : VfxDestroyable
    {
        /// <summary>
        /// Static per type: only the first Awake of any instance starts and at once stops a fade
        /// routine.
        /// </summary>
        private static bool destroyRoutineInitialised;

        [SerializeField]
        private Material headMaterial;

        [SerializeField]
        private Material tailMaterial;

        [SerializeField]
        private float fadeOutDuration = 0.2f;

        /// <summary>
        /// Taken from Camera.main in Awake only; the game camera is not consulted here.
        /// </summary>
        private Camera mainCamera;

        private Coroutine fadeRoutine;

        private float fadeOutTime;

        private Vector3[] tailVertices;
        private int[] tailTriangles;
        private Vector2[] tailUvs;

        private Vector3[] headVertices;
        private int[] headTriangles;
        private Vector2[] headUvs;

        private Mesh tailMesh;
        private Mesh headMesh;

        private Vector3 startPosition;

        private bool fadeOut;

        private Material headMaterialInstance;
        private Material tailMaterialInstance;

        private bool initialised;

        /// <summary>
        /// Fixed 90° yaw restored before each billboard step; Billboard then changes only the z
        /// angle.
        /// </summary>
        private readonly Quaternion baseLocalRotation = Quaternion.Euler(0, 90, 0);

        private void Awake()
        {
            mainCamera = Camera.main;

            // Private copies, so alpha depth and LUT changes reach this bolt alone.
            headMaterialInstance = new Material(headMaterial);
            tailMaterialInstance = new Material(tailMaterial);

            tailMesh = new Mesh();
            tailVertices = new Vector3[4];
            tailTriangles = new int[6];
            tailUvs = new Vector2[4];

            // Tail spans x −0.5..0.5 and z −4..0, lying in the local xz plane 4 units behind the
            // origin.
            tailVertices[0] = new Vector3(-0.5f, 0f, -4f);
            tailVertices[1] = new Vector3(-0.5f, 0f, 0f);
            tailVertices[2] = new Vector3(0.5f, 0f, 0f);
            tailVertices[3] = new Vector3(0.5f, 0f, -4f);

            // U runs along the tail from its back end (0) to the head end (1); v runs across its
            // width.
            tailUvs[0] = new Vector2(0f, 0f);
            tailUvs[1] = new Vector2(1f, 0f);
            tailUvs[2] = new Vector2(1f, 1f);
            tailUvs[3] = new Vector2(0f, 1f);

            // Two triangles, 0-1-2 and 2-3-0, cover the quad, and their winding decides which side
            // is the front face.
            tailTriangles[0] = 0;
            tailTriangles[1] = 1;
            tailTriangles[2] = 2;
            tailTriangles[3] = 2;
            tailTriangles[4] = 3;
            tailTriangles[5] = 0;

            tailMesh.vertices = tailVertices;
            tailMesh.uv = tailUvs;
            tailMesh.triangles = tailTriangles;

            headMesh = new Mesh();
            headVertices = new Vector3[4];
            headTriangles = new int[6];
            headUvs = new Vector2[4];

            // Head spans z 0..0.5, so it meets the tail at the origin and sticks half a unit
            // forward.
            headVertices[0] = new Vector3(-0.5f, 0f, 0f);
            headVertices[1] = new Vector3(-0.5f, 0f, 0.5f);
            headVertices[2] = new Vector3(0.5f, 0f, 0.5f);
            headVertices[3] = new Vector3(0.5f, 0f, 0f);

            headUvs[0] = new Vector2(0f, 0f);
            headUvs[1] = new Vector2(1f, 0f);
            headUvs[2] = new Vector2(1f, 1f);
            headUvs[3] = new Vector2(0f, 1f);

            headTriangles[0] = 0;
            headTriangles[1] = 1;
            headTriangles[2] = 2;
            headTriangles[3] = 2;
            headTriangles[4] = 3;
            headTriangles[5] = 0;

            headMesh.vertices = headVertices;
            headMesh.uv = headUvs;
            headMesh.triangles = headTriangles;

            if (!destroyRoutineInitialised)
            {
                destroyRoutineInitialised = true;
                CreateFadeRoutine();
                StopFadeRoutine();
            }
        }

        private void OnDestroy()
        {
            StopFadeRoutine();
        }

        private void OnEnable()
        {
            // Only the timer and start position are renewed on enable; the fadeOut flag is cleared
            // solely by InternalReset.
            fadeOutTime = 0f;

            transform.localRotation = baseLocalRotation;

            // Defers capturing the start to the next Update, after any move made before that
            // frame.
            initialised = false;
            Billboard();
        }

        private void Update()
        {
            Billboard();

            if (!initialised)
            {
                startPosition = transform.position;
                initialised = true;
            }

            var distance = Vector3.Distance(transform.position, startPosition);

            // Both quads start 0.8 wide; a z scale of 1 keeps the head 0.5 units long.
            var headScale = new Vector3(0.8f, 1f, 1f);
            var tailScale = new Vector3(0.8f, 1f, 1f);

            if (fadeOut)
            {
                // Duration 0.2 at fadeOutTime 0.1 gives fade 0.5: head scale (0.4, 0.5, 0.5), tail
                // width 0.25, alpha depth 0.65.
                var fade = Mathf.Clamp01(1f - (fadeOutTime / fadeOutDuration));

                headScale *= fade;

                tailScale.x = fade * 0.5f;

                headMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, (1f - fade) * 1.3f);
                tailMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, (1f - fade) * 1.3f);
            }

            // Divides by the tail's 4-unit length, so a distance of 8 gives a z scale of 2 and an
            // 8-unit tail; no distance collapses it.
            tailScale.z = distance / 4f;

            // The matrices use the transform's world position and rotation but their own scale, so
            // the object's scale is ignored.
            var headObjectTransform = Matrix4x4.TRS(transform.position, transform.rotation, headScale);
            var tailObjectTransform = Matrix4x4.TRS(transform.position, transform.rotation, tailScale);

            // DrawMesh submits for the current frame only, so the bolt shows only in frames where
            // Update runs.
            UnityEngine.Graphics.DrawMesh(headMesh, headObjectTransform, headMaterialInstance, 0);
            UnityEngine.Graphics.DrawMesh(tailMesh, tailObjectTransform, tailMaterialInstance, 0);
        }

        private void StopFadeRoutine()
        {
            if (fadeRoutine != null)
            {
                CoroutineManager.Instance?.StopExternalCoroutine(fadeRoutine);
            }

            fadeRoutine = null;
        }

        private IEnumerator FadeOut()
        {
            // Set before the loop, so Update begins shrinking on the next frame even when the
            // timer is already full.
            fadeOut = true;
            while (fadeOutTime < fadeOutDuration)
            {
                fadeOutTime += UnityEngine.Time.deltaTime;
                yield return null;
            }

            Destroyed = true;
        }

        private void Billboard()
        {
            transform.localRotation = baseLocalRotation;

            var pos = mainCamera.transform.position;

            var toCam = pos - transform.position;
            var onPlaneAngle = Mathf.Atan2(toCam.z, toCam.y);
            var direction = Vector3.Dot(transform.forward, mainCamera.transform.right);

            var eulerAngles = transform.eulerAngles;
            eulerAngles.z = direction * onPlaneAngle * Mathf.Rad2Deg;
            transform.eulerAngles = eulerAngles;
        }

        protected override void InternalStop()
        {
            StopFadeRoutine();
            CreateFadeRoutine();
        }

        private void CreateFadeRoutine()
        {
            fadeRoutine = CoroutineManager.Instance.StartExternalCoroutine(FadeOut());
        }

        protected override void InternalReset()
        {
            fadeOut = false;

            // Reset writes −0.5, while a fade begins at (1 − 1)·1.3 = 0.
            headMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.5f);
            tailMaterialInstance.SetFloat(VfxShaderPropertyIds.AlphaDepth, -0.5f);

            fadeOutTime = 0f;

            startPosition = transform.position;

            // Together with the line above, the start is taken again on the next Update.
            initialised = false;

            StopFadeRoutine();
        }

        /// <summary>
        /// The copies only exist after Awake, so this must be called after it.
        /// </summary>
        public void SetLut(Texture lut)
        {
            headMaterialInstance.SetTexture(VfxShaderPropertyIds.AlphaLutTex, lut);
            tailMaterialInstance.SetTexture(VfxShaderPropertyIds.AlphaLutTex, lut);
        }
    }
}
