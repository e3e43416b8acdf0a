// Stand-in for the Unity engine: UnityEngine.RectTransform (the rectangle of a UI element, laid out
// against its parent's rectangle) and RectTransformUtility (screen points to rect space).
//
// Stored values (serialized, as a prefab's RectTransform entry sets them): m_AnchorMin, m_AnchorMax,
// m_AnchoredPosition, m_SizeDelta, m_Pivot. Everything else is derived from them and from the parent
// RectTransform's rect, at each read:
//   size            = sizeDelta + parentSize * (anchorMax - anchorMin)
//   rect            = (-pivot * size, size), in local space around the pivot
//   anchorReference = parentRect.min + parentRect.size * lerp(anchorMin, anchorMax, pivot)
//   localPosition   = anchorReference + anchoredPosition (z kept as set)
// So a change of a parent's size moves and resizes the children as the engine does. Without a
// parent RectTransform, the parent rect is empty at the origin (anchoredPosition = localPosition).
namespace UnityEngine
{
    /// <summary>Position, size, anchors and pivot of a rectangle, relative to the parent's rectangle.</summary>
    public partial class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchoredPosition = Vector2.zero;
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        protected internal RectTransform()
        {
        }

        /// <summary>Normalized position in the parent rect of the lower left anchor.</summary>
        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set
            {
                m_AnchorMin = value;
                Moved();
            }
        }

        /// <summary>Normalized position in the parent rect of the upper right anchor.</summary>
        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set
            {
                m_AnchorMax = value;
                Moved();
            }
        }

        /// <summary>Position of the pivot relative to the anchor reference point.</summary>
        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set
            {
                m_AnchoredPosition = value;
                Moved();
            }
        }

        /// <summary>Size of the rect minus the size spanned by the anchors.</summary>
        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set
            {
                m_SizeDelta = value;
                Moved();
            }
        }

        /// <summary>Normalized position in this rect that it rotates and scales around.</summary>
        public Vector2 pivot
        {
            get => m_Pivot;
            set
            {
                m_Pivot = value;
                Moved();
            }
        }

        /// <summary>Lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                // Moves the lower left corner only: the size absorbs the change, and the pivot
                // follows by its share of it.
                Vector2 change = value - offsetMin;
                m_SizeDelta -= change;
                m_AnchoredPosition += Vector2.Scale(change, Vector2.one - m_Pivot);
                Moved();
            }
        }

        /// <summary>Upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 change = value - offsetMax;
                m_SizeDelta += change;
                m_AnchoredPosition += Vector2.Scale(change, m_Pivot);
                Moved();
            }
        }

        /// <summary>The rectangle in local space (origin at the pivot).</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = GetSize();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot's place in the parent: the anchor reference point plus anchoredPosition.</summary>
        public override Vector3 localPosition
        {
            get
            {
                Vector2 reference = GetAnchorReference();
                m_LocalPosition = new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalPosition.z);
                return m_LocalPosition;
            }
            set
            {
                Vector2 reference = GetAnchorReference();
                m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
                m_LocalPosition = value;
            }
        }

        /// <summary>Corners in local space: lower left, upper left, upper right, lower right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        /// <summary>Corners in world space, in the order of GetLocalCorners.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        private Vector2 GetParentSize()
        {
            RectTransform p = m_Parent as RectTransform;
            return p is null ? Vector2.zero : p.GetSize();
        }

        private Vector2 GetSize() => m_SizeDelta + Vector2.Scale(GetParentSize(), m_AnchorMax - m_AnchorMin);

        private Vector2 GetAnchorReference()
        {
            RectTransform p = m_Parent as RectTransform;
            if (p is null)
            {
                return Vector2.zero;
            }
            Rect parentRect = p.rect;
            Vector2 anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
            return new Vector2(parentRect.x + parentRect.width * anchor.x, parentRect.y + parentRect.height * anchor.y);
        }

        private void Moved()
        {
            // Refreshes the stored local position; the children follow by themselves since theirs
            // are read from this rect.
            _ = localPosition;
        }
    }

    /// <summary>Conversions between screen points and RectTransform space.</summary>
    public static partial class RectTransformUtility
    {
        /// <summary>
        /// Screen point to a point in the rect's local space (the plane of the rect). Only a screen
        /// space overlay canvas is handled (null camera): there a screen point is the world point
        /// (x, y), seen along +z.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (cam is not null)
            {
                throw new System.NotSupportedException("RectTransformUtility stand-in: only a screen space overlay canvas (null camera) is handled.");
            }
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
            Vector3 direction = Vector3.forward;
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (distance < 0f)
            {
                return false;
            }
            Vector3 world = origin + direction * distance;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
