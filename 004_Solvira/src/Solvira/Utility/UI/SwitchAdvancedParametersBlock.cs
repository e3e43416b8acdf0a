/*
 * Styles and localizes the two labels of a switch that shows or hides advanced settings. Start
 * colors the labels and fills their texts once with warnings enabled. Update recolors them every
 * frame and, only outside play mode, refreshes the texts without warnings so edits show in the
 * editor. Texts come from GPv3 translations, with built-in French or English words when a key is
 * missing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Block contenant un switch un peu plus poussé
    /// </summary>
    [ExecuteInEditMode]
    public class SwitchAdvancedParametersBlock : SwitchBlock
    {
        public Text label_active;
        public Text label_inactive;
        public Color fontColor_active;
        public Color fontColor_inactive;

        protected override void Start()
        {
            base.Start();
            ApplyLabelsStyle();
            ApplyLocalization(true);
        }

        protected override void Update()
        {
            base.Update();
            ApplyLabelsStyle();

            if (!Application.isPlaying)
                ApplyLocalization();
        }

        protected virtual void ApplyLabelsStyle()
        {
            // Exactly one label carries the active color: label_active while the toggle is on,
            // label_inactive while it is off.
            label_active.color = this.interfaceElement.isOn ? fontColor_active : fontColor_inactive;
            label_inactive.color = !this.interfaceElement.isOn ? fontColor_active : fontColor_inactive;
        }

        private void ApplyLocalization(bool verbose = false)
        {
            // Mise à jour des labels du toggle
            string advancedParamText_active = PatientManager.GPv3.GetTranslation("advancedSettings_show");
            // A translation that comes back equal to its own key is treated as missing, and the
            // fallback word follows the current language, French or otherwise English.
            if (advancedParamText_active == "advancedSettings_show")
            {
                if (verbose)
                    Debug.LogWarning("Please add the key advancedSettings_show to the translation list");
                advancedParamText_active = PatientManager.Settings.CommonSettings.GetLanguage() == PatientManager.Settings.Language.FR ? "Voir" : "Show";
            }
            string advancedParamText_inactive = PatientManager.GPv3.GetTranslation("advancedSettings_hide");
            if (advancedParamText_inactive == "advancedSettings_hide")
            {
                if (verbose)
                    Debug.LogWarning("Please add the key advancedSettings_hide to the translation list");
                advancedParamText_inactive = PatientManager.Settings.CommonSettings.GetLanguage() == PatientManager.Settings.Language.FR ? "Non" : "Hide";
            }

            if (label_active)
                label_active.text = advancedParamText_active;
            if (label_inactive)
                label_inactive.text = advancedParamText_inactive;
        }
    }
}
