// Stand-in for UnityEngine.RectTransform (Unity engine, not rebuilt): anchors, pivot, size and the rect computed from the parent's rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 anchoredPos = Vector2.zero;
        private Vector2 size = new Vector2(100f, 100f);
        private Vector2 min = new Vector2(0.5f, 0.5f);
        private Vector2 max = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => anchoredPos; set => anchoredPos = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPos.x, anchoredPos.y, localPos.z); set { anchoredPos = new Vector2(value.x, value.y); localPos.z = value.z; } }
        public Vector2 sizeDelta { get => size; set => size = value; }
        public Vector2 anchorMin { get => min; set => min = value; }
        public Vector2 anchorMax { get => max; set => max = value; }
        public Vector2 pivot { get => pivotValue; set => pivotValue = value; }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPos.x - size.x * pivotValue.x, anchoredPos.y - size.y * pivotValue.y);
            set
            {
                Vector2 d = value - offsetMin;
                size -= d;
                anchoredPos += new Vector2(d.x * (1f - pivotValue.x), d.y * (1f - pivotValue.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPos.x + size.x * (1f - pivotValue.x), anchoredPos.y + size.y * (1f - pivotValue.y));
            set
            {
                Vector2 d = value - offsetMax;
                size += d;
                anchoredPos += new Vector2(d.x * pivotValue.x, d.y * pivotValue.y);
            }
        }

        private Rect ParentRect => parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = size.x + pr.width * (max.x - min.x), h = size.y + pr.height * (max.y - min.y);
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        // localPosition follows the anchored position: the pivot's place relative to the anchors' reference point in the parent rect.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = min.x + (max.x - min.x) * pivotValue.x, ay = min.y + (max.y - min.y) * pivotValue.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 r = AnchorReference;
            return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, localPos.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 r = AnchorReference;
            anchoredPos = new Vector2(value.x - r.x, value.y - r.y);
            localPos.z = value.z;
        }

        internal override void CopyPose(Transform source)
        {
            base.CopyPose(source);
            if (source is not RectTransform r) { anchoredPos = new Vector2(source.localPos.x, source.localPos.y); return; }
            anchoredPos = r.anchoredPos;
            size = r.size;
            min = r.min;
            max = r.max;
            pivotValue = r.pivotValue;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            Rect pr = ParentRect;
            if (axis == Axis.Horizontal) size = new Vector2(value - pr.width * (max.x - min.x), size.y);
            else size = new Vector2(size.x, value - pr.height * (max.y - min.y));
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            if (corners == null || corners.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            corners[0] = new Vector3(r.x, r.y, 0f);
            corners[1] = new Vector3(r.x, r.y + r.height, 0f);
            corners[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            corners[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            // A null or short array is reported here with the GetLocalCorners message, while Unity
            // names GetWorldCorners in the error it logs.
            GetLocalCorners(corners);
            if (corners == null || corners.Length < 4) return;
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
