// Stand-in for the Unity engine: the interactive elements of UnityEngine.UI (Selectable, ColorBlock,
// Button, Toggle, Slider, Dropdown, InputField, ScrollRect). Each is its state and its events; a
// Button or Toggle is clicked by a pointer click event sent with ExecuteEvents (see EventSystems.cs),
// when it is active and interactable.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Colours of a selectable for each of its states.</summary>
    [Serializable]
    public partial struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;
    }

    /// <summary>Base of the elements the user interacts with.</summary>
    public partial class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        /// <summary>The graphic tinted by the state colours.</summary>
        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
        }

        protected override void Awake()
        {
            base.Awake();
            // Without an assigned target, the graphic on the same object is tinted.
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }
    }

    /// <summary>Invokes onClick when clicked.</summary>
    public partial class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public partial class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        /// <summary>A left click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !interactable)
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    /// <summary>An on/off switch; a click flips isOn.</summary>
    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public partial class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private Graphic m_Graphic;
        [SerializeField] private bool m_IsOn;

        /// <summary>Invoked with the new value when isOn changes.</summary>
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>The graphic shown when on (the checkmark).</summary>
        public Graphic graphic
        {
            get => m_Graphic;
            set => m_Graphic = value;
        }

        /// <summary>Setting a different value invokes onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>A left click on an active, interactable toggle flips isOn.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !interactable)
            {
                return;
            }
            isOn = !isOn;
        }
    }

    /// <summary>A value between minValue and maxValue; the fill rect spans the normalized value.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class Slider : Selectable
    {
        [Serializable]
        public partial class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>The fill: its anchors go from 0 to the normalized value horizontally.</summary>
        public RectTransform fillRect
        {
            get => m_FillRect;
            set
            {
                m_FillRect = value;
                UpdateVisuals();
            }
        }

        /// <summary>Lowest value; the value is clamped again (and onValueChanged invoked if it moves).</summary>
        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        /// <summary>When true, the value is rounded to whole numbers.</summary>
        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
                UpdateVisuals();
            }
        }

        /// <summary>Setting a different value (after clamping and rounding) invokes onValueChanged.</summary>
        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        /// <summary>The value mapped to 0..1 between minValue and maxValue (0 when they are equal).</summary>
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }

        private void UpdateVisuals()
        {
            if (m_FillRect != null)
            {
                m_FillRect.anchorMin = Vector2.zero;
                m_FillRect.anchorMax = new Vector2(normalizedValue, 1f);
            }
        }
    }

    /// <summary>A choice among options; value is the chosen index. Base of Dropdown and TMP_Dropdown.</summary>
    public abstract partial class DropdownBase : Selectable
    {
        /// <summary>One option.</summary>
        [Serializable]
        public partial class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
            }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set => m_Options = value;
        }

        /// <summary>Index of the chosen option, clamped to the options; a change invokes onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public DropdownEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Sets the value without invoking onValueChanged.</summary>
        public void SetValueWithoutNotify(int input) => Set(input, false);

        /// <summary>Appends one option per string.</summary>
        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
        }

        /// <summary>Removes every option; the value goes back to 0.</summary>
        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            int newValue = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (newValue == m_Value)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }

    /// <summary>A choice among options.</summary>
    public partial class Dropdown : DropdownBase
    {
    }

    /// <summary>An editable text field.</summary>
    public partial class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";

        /// <summary>The content (null reads back as empty).</summary>
        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    /// <summary>A view that scrolls its content rect inside its own rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        /// <summary>
        /// Vertical scroll position: 0 when the content's bottom is at the view's bottom, 1 when its
        /// top is at the view's top. Setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        private RectTransform ViewRect => transform as RectTransform;

        /// <summary>The view rect and the content's bounds, both in the view's local space.</summary>
        private void GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize)
        {
            RectTransform view = ViewRect;
            Rect viewRect = view.rect;
            viewMin = new Vector2(viewRect.x, viewRect.y);
            viewSize = new Vector2(viewRect.width, viewRect.height);
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 corner in corners)
            {
                Vector3 local = view.InverseTransformPoint(corner);
                min = new Vector2(Mathf.Min(min.x, local.x), Mathf.Min(min.y, local.y));
                max = new Vector2(Mathf.Max(max.x, local.x), Mathf.Max(max.y, local.y));
            }
            contentMin = min;
            contentSize = max - min;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (m_Content == null)
            {
                return 0f;
            }
            GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize);
            float hidden = contentSize[axis] - viewSize[axis];
            if (hidden <= 0f || Mathf.Approximately(hidden, 0f))
            {
                // Nothing to scroll: 1 if the content's start is below the view's, else 0.
                return viewMin[axis] > contentMin[axis] ? 1f : 0f;
            }
            return (viewMin[axis] - contentMin[axis]) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize);
            float hidden = contentSize[axis] - viewSize[axis];
            float shift = viewMin[axis] - value * hidden - contentMin[axis];
            // The shift is along the view's axis; it is carried into the content's parent space.
            Vector3 step = Vector3.zero;
            step[axis] = shift;
            RectTransform view = ViewRect;
            Vector3 from = view.TransformPoint(Vector3.zero);
            Vector3 to = view.TransformPoint(step);
            Transform parent = m_Content.parent;
            Vector3 delta = parent == null ? to - from : parent.InverseTransformPoint(to) - parent.InverseTransformPoint(from);
            m_Content.localPosition += delta;
        }
    }
}
