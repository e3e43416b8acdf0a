using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    /// <summary>
    ///  Block that has a label
    /// </summary>
    [ExecuteInEditMode]
    public abstract class InterfaceLabeledBlock : InteractableBlock
    {
        public string overrideLabelTerm;
        public SimpleColorBlock labelColor = new SimpleColorBlock();

        /// <summary>
        /// Update applied interactability style
        /// </summary>
        protected override void ApplyInteractableStyle()
        {
            base.ApplyInteractableStyle();
            // Overwrites the Text colour every frame, so label colours must be set through
            // labelColor.
            if (_label)
                _label.color = this.interactable ? labelColor.normalColor : labelColor.disabledColor;
        }

        private Text _label;
        /// <summary>
        /// Set components references
        /// </summary>
        /// <param name="force">even if already defined</param>
        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);
            if (!_label || force)
            {
                // The label is the first Text found; parameter blocks take the second as their
                // value label, so child order matters.
                Text[] texts = GetComponentsInChildren<Text>();
                if (texts.Length > 0)
                    _label = texts[0];
            }
        }

        /// <summary>
        /// Set labels and events
        /// </summary>
        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();
            if (_label)
                _label.text = GetLabel();
        }

        /// <summary>
        /// Set label term
        /// </summary>
        /// <returns>label to display</returns>
        protected virtual string GetLabel()
        {
            string labelWrite = GPv3.GetTranslation(overrideLabelTerm);
            // An empty or missing translation shows a placeholder.
            if (string.IsNullOrEmpty(labelWrite))
                return "<empty text>";
            return labelWrite;
        }
    }
}
