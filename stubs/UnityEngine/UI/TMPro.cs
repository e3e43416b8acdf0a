// Stand-in for TextMesh Pro (TMPro): the text, dropdown and input field components the program
// uses, as state with their events (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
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

    /// <summary>A choice among options; value is the chosen index.</summary>
    public partial class TMP_Dropdown : Selectable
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
                set => m_Text = value;
            }
        }

        [Serializable]
        public partial class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        /// <summary>The text that shows the chosen option.</summary>
        public TMP_Text captionText
        {
            get => m_CaptionText;
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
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
            RefreshShownValue();
        }

        /// <summary>Removes every option; the value goes back to 0.</summary>
        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Writes the chosen option's text into the caption.</summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
            }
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
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }

    /// <summary>An editable text field.</summary>
    public partial class TMP_InputField : Selectable
    {
        [Serializable]
        public partial class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public partial class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>The content (null reads back as empty); a change invokes onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        /// <summary>Invoked with the text when editing ends (sent by the host or a test here).</summary>
        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        public OnChangeEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Sets the text without invoking onValueChanged.</summary>
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}
