/*
 * Shows one computed result as a translated title and a value text. The title is set once through
 * SetStaticLabelsAndValues, while Update rewrites the value every frame, in the editor too, from
 * GPv3.GetResultConstraints(resultKey). Both texts are found by their position among the child
 * Text components. The decimals used for float results come from the parameter constraint stored
 * under the same resultKey.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Block contenant un simple bloc représentant un résultat avec une étiquette et une valeur
    /// </summary>
    [ExecuteInEditMode]
    public class ResultBlock : InterfaceBlock
    {
        /// <summary>
        /// Clé correspondante au résultat à afficher
        /// </summary>
        public string resultKey;
        /// <summary>
        /// Titre à cherche dans les fichiers de traductions
        /// </summary>
        public string overrideLabelTerm;
        private Text _label;
        private Text _labelValue;

        protected override void Update()
        {
            base.Update();
            if (_labelValue)
                _labelValue.text = GetValueLabel();
        }

        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);
            // The first child Text is taken as the title and the second as the value, so hierarchy
            // order decides which is which; with fewer texts the missing field stays unset and its
            // update is skipped.
            if (!_label || force)
            {
                var texts = this.GetComponentsInChildren<Text>();
                if(texts.Length > 0)
                    _label = texts[0];
            }
            if (!_labelValue || force)
            {
                var texts = this.GetComponentsInChildren<Text>();
                if (texts.Length > 1)
                    _labelValue = texts[1];
            }
        }

        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();
            if (_label)
                _label.text = GetLabel();
        }
        private string GetLabel()
        {
            // An empty overrideLabelTerm falls back to resultKey as the translation term, and an
            // empty translation shows a visible placeholder instead of a blank title.
            string result = GPv3.GetTranslation(!string.IsNullOrEmpty(overrideLabelTerm) ? overrideLabelTerm : resultKey);
            if (string.IsNullOrEmpty(result))
                return "<empty text>";
            return result;
        }

        private string GetValueLabel()
        {
            Result result = GPv3.GetResultConstraints(resultKey);
            if (result == null)
                return "---";
            else
            {
                string value = result.value.ToString();

                if ( result.GetType() == typeof(float)) {
                    var floatVal = System.Convert.ToSingle(result.value);
                    value = floatVal.ToString("F" + GetStepDecimals().ToString());
                }

                // Suffixe d'unité
                if (string.IsNullOrEmpty(result.unit))
                    return value;
                else
                    return value + " <size=16>" + result.unit + "</size>";
            }
        }

        private int GetStepDecimals()
        {
            int DecimalCount(float value)
            {
                // Whole numbers have no decimals; otherwise the digits after the separator are
                // counted, with a comma turned into a dot for cultures that print one, so 0.25
                // gives 2.
                if (Mathf.Floor(value) == value)
                    return 0;
                else
                    return value.ToString().Replace(",", ".").Split('.')[1].Length;
            }

            Parameter resultParameter = GPv3.GetParameterConstraint(resultKey);
            if (resultParameter == null)
                return 1;
            // A step of 0 or more sets the decimals (step 0.1 gives F1, step 0 gives F0); a
            // negative step falls back to the longer of min and max.
            if (resultParameter.step >= 0)
                return DecimalCount(resultParameter.step);
            else
                return Mathf.Max(
                    DecimalCount(resultParameter.min),
                    DecimalCount(resultParameter.max),
                    0);
        }
    }
}
