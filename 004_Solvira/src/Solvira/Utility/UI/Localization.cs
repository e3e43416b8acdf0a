/*
 * Writes the translation of term into every text component found on this object or its children,
 * in the editor as well as in play, and writes it once more after communication is established.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Set the object's text values from translated terms
    /// </summary>
    [ExecuteAlways]
    public class Localization : MonoBehaviour
    {
        public string term;

        private TMPro.TextMeshProUGUI _tmp_text_pro_ui;
        private TMPro.TextMeshPro _tmp_text_pro;
        private TMPro.TMP_Text _tmp_text;
        private Text _legacy_text;
        private TextMesh _legacy_textMesh;

        private void Awake()
        {
            GetComponents();
            ApplyTermTranslation();
            // ApplyTermTranslation has just set the flag, so it is cleared here to let Update
            // translate once more after communication is up.
            _intialized = false;
        }

        private void Update()
        {
            // Keeps running until the first translation after communication is up sets the flag.
            if (!_intialized && Solvira.PatientManager.Communication.CommunicationEtablished)
            {
                ApplyTermTranslation();
            }
        }
        private bool _intialized = false;

        /// <summary>
        /// Find Text components within this element
        /// </summary>
        private void GetComponents()
        {
            _tmp_text_pro_ui = GetComponentInChildren<TMPro.TextMeshProUGUI>();
            _tmp_text_pro = GetComponentInChildren<TMPro.TextMeshPro>();
            // TMP_Text matches either TextMeshPro kind, so a TextMeshPro component may be found
            // twice and written twice.
            _tmp_text = GetComponentInChildren<TMPro.TMP_Text>();
            _legacy_text = GetComponentInChildren<Text>();
            _legacy_textMesh = GetComponentInChildren<TextMesh>();
        }

        /// <summary>
        /// Replace text with the corresponding translation with translated "term"
        /// </summary>
        private void ApplyTermTranslation()
        {
            string translatedText = GetTranslation(term);
            // A missing or empty translation shows a visible placeholder instead of blank text.
            if (string.IsNullOrEmpty(translatedText))
                translatedText = "<empty text>";
            if (_tmp_text_pro)
                _tmp_text_pro.text = translatedText;
            if (_tmp_text)
                _tmp_text.text = translatedText;
            if (_legacy_text)
                _legacy_text.text = translatedText;
            if (_legacy_textMesh)
                _legacy_textMesh.text = translatedText;
            // Stops Update from repeating the translation every frame.
            _intialized = true;
        }

        /// <summary>
        /// Get term translation
        /// </summary>
        /// <param name="term">term key</param>
        /// <param name="variables">variables to replace within the source term</param>
        /// <returns></returns>
        public static string GetTranslation(string term, Dictionary<string, object> variables = null)
        {
            // Without variables, the one-argument GPv3 overload is used.
            if (variables == null)
                return GPv3.GetTranslation(term);
            return GPv3.GetTranslation(term, variables);
        }
    }
}
