// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite (Unity engine, not rebuilt): sizes, rects and Texture2D pixel buffers; nothing is drawn.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // A blank placeholder for a texture that is art (the size of Unity's built-in white texture).
        public Texture2D() : this(4, 4)
        {
        }

        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // The pixel buffer, row by row from the bottom; blank (transparent black) until set.

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != width * height)
            {
                Debug.LogError("Texture2D.SetPixels32: array size does not match the texture (" + width + "x" + height + ")");
                return;
            }
            pixels = (Color32[])colors.Clone();
        }

        // Uploads to the GPU in Unity; here the buffer is already the texture.
        public void Apply()
        {
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        ARGBFloat = 11
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            autoGenerateMips = true;
            useMipMap = false;
        }

        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool useMipMap { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(RenderTextureDescriptor desc)
        {
            width = desc.width;
            height = desc.height;
            antiAliasing = Mathf.Max(1, desc.msaaSamples);
        }

        public int antiAliasing { get; set; }

        // No GPU memory exists here: releasing has nothing to free.
        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        // A blank placeholder sprite (art does not exist) covering a blank texture.
        public Sprite() : this(new Texture2D(), new Rect(0f, 0f, 4f, 4f), new Vector2(2f, 2f))
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = pivot;
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        public Rect textureRect => rect;

        // Unity's pivot argument is normalised; the property is in pixels.
        public Vector2 pivot { get; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height)) { name = texture != null ? texture.name : "" };
        }
    }
}
