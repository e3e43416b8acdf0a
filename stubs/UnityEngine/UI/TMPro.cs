// Stand-in for TextMesh Pro (TMPro): the text and dropdown components the program uses, as state
// with their events (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Base of the TextMesh Pro texts.</summary>
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }
    }

    /// <summary>TextMesh Pro text on a canvas.</summary>
    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>TextMesh Pro text in the 3D scene.</summary>
    public partial class TextMeshPro : TMP_Text
    {
    }

    /// <summary>A choice among options, in TextMesh Pro.</summary>
    public partial class TMP_Dropdown : DropdownBase
    {
    }
}
