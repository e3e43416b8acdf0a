// Stand-in for the Unity engine: UnityEngine.Canvas, UnityEngine.TextMesh (legacy 3D text) and the UI
// graphics of UnityEngine.UI (Graphic, MaskableGraphic, Image, Text). Nothing is drawn: a graphic is
// the state the program sets and reads.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Root of a UI tree. Rects are computed when read, so there is nothing pending to update.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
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

        /// <summary>Brings every canvas's layout up to date: rects here are always current.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>Where a canvas is drawn.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    /// <summary>Legacy text shown in the 3D scene.</summary>
    public partial class TextMesh : Component
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Color m_Color = Color.white;

        public string text
        {
            get => m_Text;
            set => m_Text = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of the UI elements that are drawn: a colour on a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        /// <summary>Tint of the element.</summary>
        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>A graphic that a mask can clip.</summary>
    public abstract partial class MaskableGraphic : Graphic
    {
    }

    /// <summary>Shows a sprite.</summary>
    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }
    }

    /// <summary>Legacy UI text.</summary>
    public partial class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";

        /// <summary>The shown string; null reads back as empty.</summary>
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
