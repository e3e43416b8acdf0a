// Stand-in for Unity UI Extensions: UnityEngine.UI.Extensions.UILineRenderer, a UI graphic drawing a
// polyline through Points (here the points are kept, nothing is drawn). Inheritable.
namespace UnityEngine.UI.Extensions
{
    /// <summary>A line through points given in the rect's space.</summary>
    public partial class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get => m_points;
            set => m_points = value;
        }
    }
}
