/*
 * Drives a clickable block: each frame it dims the first child Text to a quarter alpha when the
 * block is not interactable and mirrors that flag onto the child Button. At start, and every frame
 * in the editor through the base Update, it translates labelTerm into the label and routes the
 * Button's click to the block's own OnClick event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class ButtonBlock : InteractableBlock
    {
        public string labelTerm;
        public UnityEvent OnClick = new UnityEvent();

        private Text _label;
        private Image _image;
        private Button _button;

        /// <summary>
        /// Update interactability
        /// </summary>
        protected override void Update()
        {
            base.Update();
            // Only alpha changes and the label's RGB is kept, so the alpha is 1.0 when
            // interactable and 0.25 otherwise.
            if (_label)
                _label.color = new Color(
                    _label.color.r,
                    _label.color.g,
                    _label.color.b,
                    this.interactable ? 1.0f : 0.25f);
            if (_button)
                _button.interactable = this.interactable;
        }

        /// <summary>
        /// Set components references
        /// </summary>
        /// <param name="force">even if already defined</param>
        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);
            if (!_label || force)
            {
                Text[] texts = GetComponentsInChildren<Text>();
                if (texts.Length > 0)
                    _label = texts[0];
            }
            if (!_image || force)
                _image = GetComponentInChildren<Image>();
            if (!_button || force)
                _button = GetComponentInChildren<Button>();
        }

        /// <summary>
        /// Set labels and events
        /// </summary>
        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();
            if (_label)
            {
                _label.text = GPv3.GetTranslation(labelTerm);
                if (string.IsNullOrEmpty(_label.text))
                    _label.text = "<empty text>";
            }
            if (_button)
            {
                // Script-added listeners are cleared first because this method reruns every editor
                // frame and again once communication is up; each call would otherwise stack one
                // more forwarding listener.
                _button.onClick.RemoveAllListeners();
                _button.onClick.AddListener(() =>
                {
                    OnClick.Invoke();
                });
            }
        }
    }
}
