// Stand-in for Unity's UnityEngine.RectTransform (engine not available here): anchors, pivot, anchored
// position, size and offsets. One with no RectTransform parent acts as a screen canvas: its rect is the
// screen size, and its anchored position is its local position.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        RectTransform ParentRect => m_Parent as RectTransform;
        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set
            {
                m_AnchoredPosition = value;
                if (ParentRect == null) m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
            }
        }

        Vector2 Size
        {
            get
            {
                // Without a RectTransform parent the size is the screen here; in Unity only a
                // screen-space Canvas gets that, others use sizeDelta.
                if (ParentRect == null) return new Vector2(Screen.width, Screen.height);
                Vector2 ps = ParentRect.Size;
                return new Vector2(ps.x * (anchorMax.x - anchorMin.x) + m_SizeDelta.x, ps.y * (anchorMax.y - anchorMin.y) + m_SizeDelta.y);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference()
        {
            if (ParentRect == null) return Vector2.zero;
            Rect pr = ParentRect.rect;
            return new Vector2(pr.x + pr.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), pr.y + pr.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReference() + m_AnchoredPosition;
            return new Vector3(p.x, p.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_LocalPosition = value;
            m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference();
        }

        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Mul(m_SizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                anchoredPosition += Mul(d, new Vector2(1f - pivot.x, 1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Mul(m_SizeDelta, new Vector2(1f - pivot.x, 1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                anchoredPosition += Mul(d, pivot);
            }
        }

        internal override void CopyLocalFrom(Transform src)
        {
            base.CopyLocalFrom(src);
            m_AnchoredPosition = new Vector2(src.m_LocalPosition.x, src.m_LocalPosition.y);
            if (!(src is RectTransform r)) return;
            anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot;
            m_AnchoredPosition = r.m_AnchoredPosition; m_SizeDelta = r.m_SizeDelta;
        }
    }
}
