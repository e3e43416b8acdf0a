/*
 * Animates a toggle's switch knob. Each frame it recolors the checkmark image by interactable and
 * on/off state, and slides the checkmark's horizontal anchors toward the left or right half. Start
 * sets the position straight from the toggle, so the knob appears already in place without
 * animating. GetComponents finds the checkmark by a fixed child path when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class SwitchBlock : ToggleBlock
    {
        public Color activeColor = Color.white;
        public Color inactiveColor = Color.grey;
        public Color disabledColor = Color.grey;
        public Image _checkmark;

        #region private properties

        private float _targetAnchorMinPosition;
        private float _currentAnchorMinPosition;

        #endregion

        #region public methods

        protected override void Start()
        {
            base.Start();

            // The knob spans half the width, so anchorMin 0 places it in the left half (off) and
            // 0.5 in the right half (on).
            _targetAnchorMinPosition = interfaceElement.isOn ? 0.5f : 0f;
            _currentAnchorMinPosition = _targetAnchorMinPosition;
        }

        protected override void Update()
        {
            base.Update();

            if (_checkmark)
            {
                _checkmark.color = interactable ?
                    (interfaceElement.isOn ? activeColor : inactiveColor) : disabledColor;
                _targetAnchorMinPosition = interfaceElement.isOn ? 0.5f : 0f;

                const float switchSpeed = 10.0f;

                if (_currentAnchorMinPosition < _targetAnchorMinPosition)
                {
                    // At switchSpeed 10 the 0.5 travel takes about 0.05 s; Min and Max clamp the
                    // step so the value lands exactly on the target instead of overshooting and
                    // oscillating between frames.
                    _currentAnchorMinPosition = Mathf.Min(_currentAnchorMinPosition + Time.deltaTime * switchSpeed, _targetAnchorMinPosition);
                }
                if (_currentAnchorMinPosition > _targetAnchorMinPosition)
                {
                    _currentAnchorMinPosition = Mathf.Max(_currentAnchorMinPosition - Time.deltaTime * switchSpeed, _targetAnchorMinPosition);
                }

                var anchorMin = _currentAnchorMinPosition;
                var anchorMax = _currentAnchorMinPosition + 0.5f;

                // Move the switch
                RectTransform checkmarkRect = _checkmark.GetComponent<RectTransform>();
                checkmarkRect.anchorMin = new Vector2(anchorMin, 0);
                checkmarkRect.anchorMax = new Vector2(anchorMax, 1);
            }
        }

        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);

            if (!_checkmark)
            {
                var checkmarkPath = "Toggle/SwitchCase/Image/Checkmark";
                // A failed path lookup yields null through the ?. operator, the error below
                // reports it, and Update then skips all checkmark work.
                _checkmark = transform.Find(checkmarkPath)?.GetComponent<Image>();
                if (!_checkmark)
                {
                    Debug.LogError($"Can't find SwitchBlock checkmark at {checkmarkPath}", this);
                }
            }
        }

        #endregion
    }
}
