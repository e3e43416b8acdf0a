// Stand-in for the Unity engine: UI layout settings (RectOffset, TextAnchor, the layout groups,
// ContentSizeFitter, AspectRatioFitter). They are kept as state: no layout pass moves children here.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Insets of a rectangle (padding).</summary>
    [System.Serializable]
    public partial class RectOffset
    {
    }

    /// <summary>Where content sits in its area.</summary>
    public enum TextAnchor
    {
        UpperLeft = 0
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of the components that lay out their children.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public TextAnchor childAlignment
        {
            get => m_ChildAlignment;
            set => m_ChildAlignment = value;
        }
    }

    /// <summary>Lays out the children in a row or a column.</summary>
    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public float spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        public bool childForceExpandWidth
        {
            get => m_ChildForceExpandWidth;
            set => m_ChildForceExpandWidth = value;
        }

        public bool childForceExpandHeight
        {
            get => m_ChildForceExpandHeight;
            set => m_ChildForceExpandHeight = value;
        }

        public bool childControlWidth
        {
            get => m_ChildControlWidth;
            set => m_ChildControlWidth = value;
        }

        public bool childControlHeight
        {
            get => m_ChildControlHeight;
            set => m_ChildControlHeight = value;
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays out the children in a grid of cells.</summary>
    public partial class GridLayoutGroup : LayoutGroup
    {
        /// <summary>Corner of the first cell.</summary>
        public enum Corner
        {
            UpperLeft = 0
        }

        /// <summary>Axis filled first.</summary>
        public enum Axis
        {
            Horizontal = 0
        }

        /// <summary>Limit on the number of cells along the first axis.</summary>
        public enum Constraint
        {
            Flexible = 0
        }

        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing = Vector2.zero;
        [SerializeField] private Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] private Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] private Constraint m_Constraint = Constraint.Flexible;

        public Vector2 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        public Vector2 spacing
        {
            get => m_Spacing;
            set => m_Spacing = value;
        }

        public Corner startCorner
        {
            get => m_StartCorner;
            set => m_StartCorner = value;
        }

        public Axis startAxis
        {
            get => m_StartAxis;
            set => m_StartAxis = value;
        }

        public Constraint constraint
        {
            get => m_Constraint;
            set => m_Constraint = value;
        }
    }

    /// <summary>Sizes its RectTransform to the content, per axis.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class ContentSizeFitter : UIBehaviour
    {
        /// <summary>How an axis is sized.</summary>
        public enum FitMode
        {
            Unconstrained = 0,
            PreferredSize = 2
        }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get => m_HorizontalFit;
            set => m_HorizontalFit = value;
        }

        public FitMode verticalFit
        {
            get => m_VerticalFit;
            set => m_VerticalFit = value;
        }
    }

    /// <summary>Keeps its RectTransform at a width/height ratio.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class AspectRatioFitter : UIBehaviour
    {
        [SerializeField] private float m_AspectRatio = 1f;

        /// <summary>Width divided by height.</summary>
        public float aspectRatio
        {
            get => m_AspectRatio;
            set => m_AspectRatio = value;
        }
    }
}
