// Stand-in for UnityEngine.Canvas, CanvasGroup, CanvasRenderer and UnityEngine.UI.CanvasScaler/GraphicRaycaster (Unity UI, not rebuilt): canvas state and screen geometry, and a raycast of the UI rectangles under a screen point; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    // A root canvas in a screen-space mode drives its own RectTransform as Unity does: sized to the screen (over the scale
    // factor) and placed over it (overlay: world units are pixels; camera: facing the camera at planeDistance, filling its view).
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode mode = RenderMode.ScreenSpaceOverlay;
        private Camera camera;
        private float scale = 1f;

        public RenderMode renderMode
        {
            get => mode;
            set
            {
                mode = value;
                ApplyScreenGeometry();
            }
        }

        public Camera worldCamera
        {
            get => camera;
            set
            {
                camera = value;
                ApplyScreenGeometry();
            }
        }

        public float scaleFactor
        {
            get => scale;
            set
            {
                scale = value > 0f ? value : 1f;
                ApplyScreenGeometry();
            }
        }

        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }

        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform != null ? transform.parent : null; t != null; t = t.parent)
                {
                    foreach (Canvas c in t.GetComponents<Canvas>())
                    {
                        if (c.enabled)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        internal void ApplyScreenGeometry()
        {
            if (gameObject == null || !(transform is RectTransform rt) || mode == RenderMode.WorldSpace || !isRootCanvas)
            {
                return;
            }
            float width = Screen.width, height = Screen.height;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width / scale, height / scale);
            if (mode == RenderMode.ScreenSpaceCamera && camera != null)
            {
                float viewHeight = camera.orthographic
                    ? camera.orthographicSize * 2f
                    : 2f * planeDistance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float unit = viewHeight / Mathf.Max(1f, height);
                rt.rotation = camera.transform.rotation;
                rt.position = camera.transform.position + camera.transform.forward * planeDistance;
                rt.localScale = new Vector3(unit * scale, unit * scale, unit * scale);
                return;
            }
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(width * 0.5f, height * 0.5f, 0f);
            rt.localScale = new Vector3(scale, scale, scale);
        }

        // Layout is not computed here: there is nothing pending to bring up to date.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Unity: groups up the hierarchy combine until one ignores its parents.
        internal static bool Allows(Transform start, bool forRaycast)
        {
            for (Transform t = start; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (forRaycast ? !group.blocksRaycasts : !group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }
    }

    // The per-graphic render state that CrossFadeAlpha acts on (multiplied with Graphic.color when drawn).
    public sealed class CanvasRenderer : Component
    {
        /// <summary>
        /// Only a setter is kept here; Unity's CanvasRenderer also reads the alpha back through
        /// GetAlpha, which this stub lacks.
        /// </summary>
        private float alpha = 1f;

        public void SetAlpha(float value) => alpha = value;
    }
}

namespace UnityEngine.UI
{
    // Sets the canvas's scale factor from the screen each frame, as Unity's CanvasScaler does (width/height match in log space).
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        private void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas)
            {
                return;
            }
            float factor = scaleFactor;
            // Only the match-width-or-height rule is applied here; Unity's scaler also has Expand
            // and Shrink match modes and a ConstantPhysicalSize scale mode.
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0f && referenceResolution.y > 0f)
            {
                float logWidth = Mathf.Log(Screen.width / referenceResolution.x, 2f);
                float logHeight = Mathf.Log(Screen.height / referenceResolution.y, 2f);
                factor = Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
            }
            if (!Mathf.Approximately(canvas.scaleFactor, factor) || NeedsGeometry(canvas))
            {
                canvas.scaleFactor = factor;
            }
        }

        private static bool NeedsGeometry(Canvas canvas)
        {
            return canvas.transform is RectTransform rt && canvas.renderMode != RenderMode.WorldSpace
                && (!Mathf.Approximately(rt.sizeDelta.x * canvas.scaleFactor, Screen.width) || !Mathf.Approximately(rt.sizeDelta.y * canvas.scaleFactor, Screen.height));
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.ApplyScreenGeometry();
            }
        }

        // Hits every raycast-target graphic of this canvas whose rectangle holds the pointer position,
        // in draw order (depth), as Unity's GraphicRaycaster does; a nested canvas needs its own raycaster.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
            {
                return;
            }
            canvas.ApplyScreenGeometry();
            Camera eventCamera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            int depth = 0;
            Visit(canvas.transform, canvas, eventCamera, eventData.position, resultAppendList, ref depth);
        }

        private void Visit(Transform node, Canvas canvas, Camera eventCamera, Vector2 point, List<RaycastResult> results, ref int depth)
        {
            if (!node.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Graphic graphic in node.GetComponents<Graphic>())
            {
                // No ICanvasRaycastFilter, mask or Image alpha-threshold test is made here, unlike
                // Unity's graphic raycast, so any graphic whose rectangle holds the point counts
                // as hit.
                if (graphic.raycastTarget && graphic.IsActive() && graphic.canvas == canvas
                    && CanvasGroup.Allows(graphic.transform, true)
                    && Contains(graphic.rectTransform, point, eventCamera))
                {
                    // Distance is 0 in every mode here; Unity's raycaster gives a hit on a camera
                    // or world-space canvas its distance along the camera ray.
                    results.Add(new RaycastResult
                    {
                        gameObject = graphic.gameObject,
                        module = this,
                        distance = 0f,
                        depth = depth,
                        sortingOrder = canvas.sortingOrder,
                        screenPosition = point
                    });
                }
            }
            depth++;
            for (int i = 0; i < node.childCount; i++)
            {
                Visit(node.GetChild(i), canvas, eventCamera, point, results, ref depth);
            }
        }

        private static bool Contains(RectTransform rectTransform, Vector2 point, Camera eventCamera)
        {
            if (rectTransform == null)
            {
                return false;
            }
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            var screen = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 c = eventCamera != null ? eventCamera.WorldToScreenPoint(corners[i]) : corners[i];
                screen[i] = new Vector2(c.x, c.y);
            }
            // inside the convex quad when on the same side of all four edges
            bool? side = null;
            for (int i = 0; i < 4; i++)
            {
                Vector2 a = screen[i], b = screen[(i + 1) % 4];
                float cross = (b.x - a.x) * (point.y - a.y) - (b.y - a.y) * (point.x - a.x);
                if (Mathf.Approximately(cross, 0f))
                {
                    continue;
                }
                bool positive = cross > 0f;
                if (side.HasValue && side.Value != positive)
                {
                    return false;
                }
                side = positive;
            }
            return side.HasValue;
        }
    }
}
