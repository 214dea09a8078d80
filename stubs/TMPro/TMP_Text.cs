// Stand-in for TMPro.TMP_Text, TextMeshProUGUI, TMP_ColorGradient and TextAlignmentOptions (TextMesh Pro, not rebuilt): text and styling state, readable back; no glyphs are laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028
    }

    public class TMP_ColorGradient : ScriptableObject
    {
        public Color topLeft = Color.white;
        public Color topRight = Color.white;
        public Color bottomLeft = Color.white;
        public Color bottomRight = Color.white;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private Material sharedFontMaterial;

        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public bool enableVertexGradient { get; set; }
        public TMP_ColorGradient colorGradientPreset { get; set; }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        // The font atlas material is art: a blank one stands for it.
        public Material fontSharedMaterial
        {
            get => sharedFontMaterial ?? (sharedFontMaterial = new Material { name = "Font Material" });
            set => sharedFontMaterial = value;
        }

        // As TMP: the first read copies the shared font material into one this text owns.
        public Material fontMaterial
        {
            get => sharedFontMaterial = AssetInstances.OwnCopy(fontSharedMaterial, this);
            set
            {
                sharedFontMaterial = value;
                AssetInstances.Own(value, this);
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
