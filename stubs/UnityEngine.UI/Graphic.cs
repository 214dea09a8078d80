// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image and RawImage (Unity UI, not rebuilt): colour, sprite, texture, fill and material state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private Material assignedMaterial;

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // Unity: the closest enabled canvas up the hierarchy.
        public Canvas canvas
        {
            get
            {
                foreach (Canvas c in GetComponentsInParent<Canvas>())
                {
                    if (c.isActiveAndEnabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Each graphic gets a blank material of its own until one is assigned (the art's material does not exist).
        public virtual Material material
        {
            get => assignedMaterial ?? (assignedMaterial = new Material { name = "Default UI Material" });
            set => assignedMaterial = value;
        }

        public virtual Material materialForRendering => material;

        // A cross-fade acts on the canvas renderer, not on color; the end value is applied at once.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        private Sprite assignedSprite;
        private bool spriteAssigned;

        // On a placeholder the image shows a blank sprite, as the prefab's image would have shown one.
        public Sprite sprite
        {
            get
            {
                if (assignedSprite == null && !spriteAssigned && PrefabParts.OnPlaceholder(this))
                {
                    assignedSprite = new Sprite { name = name };
                }
                return assignedSprite;
            }
            set
            {
                assignedSprite = value;
                spriteAssigned = true;
            }
        }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }

        // Unity: the rect takes the sprite's pixel size (at 100 pixels per unit on a 100 reference canvas).
        public override void SetNativeSize()
        {
            if (sprite == null || rectTransform == null)
            {
                return;
            }
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
