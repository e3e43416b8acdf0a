/*
 * Resolves a named color on SolviraColor by reflection and paints it onto the text and image
 * components found under this object. Awake caches the components and applies the color. Update
 * reapplies the color only while the flag is false, and ApplyColorization always sets it, so the
 * color is applied once per Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Applies the public static Color property of SolviraColor named by colorName to the first
    /// text and image components in this object or its children.
    /// </summary>
    [ExecuteAlways]
    public class UISolviraColor : MonoBehaviour
    {
        public string colorName;

        /// <summary>
        /// Magenta marks an unresolved colorName; it is stored here only and never written to the
        /// components, which keep their previous color.
        /// </summary>
        private Color _color = Color.magenta;
        private Image _image;
        private Text _legacy_text;
        private TextMesh _legacy_textMesh;
        private TMPro.TextMeshProUGUI _tmp_text_pro_ui;
        private TMPro.TextMeshPro _tmp_text_pro;
        private TMPro.TMP_Text _tmp_text;

        /// <summary>
        /// Set by the first ApplyColorization call, whether or not the lookup succeeded.
        /// </summary>
        private bool _intialized;


        #region public methods

        private void Awake()
        {
            GetComponents();
            ApplyColorization();
        }

        private void Update()
        {
            if (!_intialized)
            {
                ApplyColorization();
            }
        }

        private void GetComponents()
        {
            _tmp_text_pro_ui = GetComponentInChildren<TMPro.TextMeshProUGUI>();
            _tmp_text_pro = GetComponentInChildren<TMPro.TextMeshPro>();
            // TMP_Text is the base class of both TextMeshPro types, so this can pick up the same
            // component as one of the two lines above and color it twice.
            _tmp_text = GetComponentInChildren<TMPro.TMP_Text>();
            _legacy_text = GetComponentInChildren<Text>();
            _legacy_textMesh = GetComponentInChildren<TextMesh>();
            _image = GetComponentInChildren<Image>();
        }

        private void ApplyColorization()
        {
            var color = GetColor(colorName);
            if (color != null)
            {
                _color = (Color)color;
                if (_tmp_text_pro_ui)
                {
                    _tmp_text_pro_ui.color = (Color)color;
                }
                if (_tmp_text_pro)
                {
                    _tmp_text_pro.color = (Color)color;
                }
                if (_tmp_text)
                {
                    _tmp_text.color = (Color)color;
                }
                if (_legacy_text)
                {
                    _legacy_text.color = (Color)color;
                }

                if (_legacy_textMesh)
                {
                    _legacy_textMesh.color = (Color)color;
                }

                if (_image)
                {
                    _image.color = (Color)color;
                }
            }
            else
            {
                _color = Color.magenta;
            }

            // Set even when the lookup fails, so changing colorName afterwards has no effect until
            // the next Awake.
            _intialized = true;
        }

        private Color? GetColor(string colorName)
        {
            var type = typeof(SolviraColor);
            // Only public static properties of type Color match; any other name or type returns
            // null, and ApplyColorization then leaves the components untouched.
            var prop = type.GetProperty(colorName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            //check if property exist
            if (prop != null && prop.PropertyType == typeof(Color))
            {
                return (Color)prop.GetValue(null, null);
            }
            else
            {
                return null;
            }

        }
        #endregion
    }
}
