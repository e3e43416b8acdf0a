// Stand-in for the Unity engine: members that the ball exercise's scene uses beyond the other
// files: the render mode of a Canvas (a root canvas in screen space overlay covers the screen).
namespace UnityEngine
{
    /// <summary>Where a canvas is drawn.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public partial class Canvas
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;

        /// <summary>
        /// Setting ScreenSpaceOverlay on a root canvas lays its rect over the screen, in pixels from
        /// the bottom left corner, so screen points and the canvas's world points coincide.
        /// </summary>
        public RenderMode renderMode
        {
            get => m_RenderMode;
            set
            {
                m_RenderMode = value;
                if (value == RenderMode.ScreenSpaceOverlay && transform is RectTransform rect && rect.parent == null)
                {
                    rect.sizeDelta = new Vector2(Screen.width, Screen.height);
                    rect.anchoredPosition = rect.sizeDelta / 2f;
                }
            }
        }
    }
}
