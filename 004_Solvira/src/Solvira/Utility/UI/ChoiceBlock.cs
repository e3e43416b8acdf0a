/*
 * Shows one parameter's options as a row of toggles, one per option. GetComponents finds the
 * toggles or rebuilds them from templateToggle, SetStaticLabelsAndValues labels them with the
 * translated option keys and wires them, and each Update turns on whichever toggle matches the
 * stored int value. A toggle's number is its option value parsed as an int, or its position when
 * the value does not parse. Turning a toggle on writes that number to the parameter and raises
 * OnValueChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Block representing one choice only
    /// </summary>
    [ExecuteInEditMode]
    public class ChoiceBlock : InterfaceLabeledBlock
    {
        public string parameterKey;
        public UnityEvent<int> OnValueChanged = new UnityEvent<int>();

        public Toggle templateToggle;
        public Transform choicesContainer;

        /// <summary>
        /// Starts empty so the Length check in GetComponents triggers the first lookup.
        /// </summary>
        protected Toggle[] choiceToggles = new Toggle[0];

        /// <summary>
        /// Set appropriate values
        /// </summary>
        protected override void Update()
        {
            base.Update();
            SetValue(choiceToggles, GetValue());
        }

        /// <summary>
        /// Set components references
        /// </summary>
        /// <param name="force">even if already defined</param>
        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);
            if (choiceToggles.Length == 0 || force)
            {
                Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
                if (parameter == null)
                    return;
                // Searches the whole block, not only choicesContainer; when the count already
                // equals the option count, the found toggles are reused as they are.
                choiceToggles = GetComponentsInChildren<Toggle>();
                // On a count mismatch every child of choicesContainer is removed at once with
                // DestroyImmediate, which also works outside Play mode, and then one
                // templateToggle clone is created per option; texts and listeners are applied
                // later in SetStaticLabelsAndValues.
                if (choiceToggles.Length != parameter.options.Count)
                {
                    // Clean container
                    for (int i = choicesContainer.childCount - 1; i >= 0; i--)
                        DestroyImmediate(choicesContainer.GetChild(i).gameObject);
                    // Create Choices
                    List<Toggle> choiceToggleTemps = new List<Toggle>();
                    foreach (var option in parameter.options)
                    {
                        Toggle choiceToggle = Instantiate(templateToggle, choicesContainer);
                        choiceToggleTemps.Add(choiceToggle);
                    }
                    choiceToggles = choiceToggleTemps.ToArray();
                }
            }
        }

        protected override string GetLabel()
        {
            string labelWrite = GPv3.GetTranslation(!string.IsNullOrEmpty(overrideLabelTerm) ? overrideLabelTerm : parameterKey);
            if (string.IsNullOrEmpty(labelWrite))
                return "<empty text>";
            return labelWrite;
        }

        /// <summary>
        /// Returns 0 when the parameter has no constraint, so Update still has a number to compare
        /// against.
        /// </summary>
        protected virtual int GetValue()
        {
            if (GPv3.GetParameterConstraint(parameterKey) == null) return 0;
            return GPv3.TryGetParameter<int>(parameterKey);
        }

        /// <summary>
        /// Example: with option values "10" and "20" and a stored value of 20, the second toggle
        /// turns on and the first turns off; a value at index 2 that does not parse is compared as
        /// 2. values[i] expects at least as many options as toggles. If two options parse to the
        /// same number, both toggles turn on.
        /// </summary>
        public void SetValue(Toggle[] choices, int value)
        {
            for (int i = 0; i < choices.Length; i++)
            {

                Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
                if (parameter != null)
                {
                    string[] values = parameter.options.Values.ToArray();
                    int optionValue = i;
                    if (int.TryParse(values[i], out int resultValue))
                    {
                        optionValue = resultValue;
                    }
                    choices[i].isOn = (optionValue == value);
                }
                else
                {
                    // Without a constraint every toggle is switched off.
                    choices[i].isOn = false;
                }
            }
        }

        /// <summary>
        /// Set labels and events
        /// </summary>
        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();
            SetOnValueChangedEvent();
            Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
            if (parameter != null)
            {
                // Keys give the translation terms and Values give the numbers, and both are
                // matched to toggles by position.
                string[] options = parameter.options.Keys.ToArray();
                for (int i = 0; i < choiceToggles.Length; i++)
                {
                    Text text = choiceToggles[i].GetComponentInChildren<Text>();
                    // Toggles past the last option keep whatever text they had.
                    if (text != null && options.Length > i)
                        text.text = GPv3.GetTranslation(options[i]);
                }
            }
        }

        /// <summary>
        /// Set OnValueChanged event
        /// </summary>
        protected virtual void SetOnValueChangedEvent()
        {
            Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
            if (parameter == null) return;
            string[] values = parameter.options.Values.ToArray();
            for (int i = 0; i < choiceToggles.Length; i++)
            {
                choiceToggles[i].onValueChanged.RemoveAllListeners();
                // Copied into a per-iteration local so each listener keeps its own number.
                int value = i;
                if (int.TryParse(values[i], out int resultValue))
                {
                    value = resultValue;
                }
                choiceToggles[i].onValueChanged.AddListener((isOn) =>
                {
                    // Only switching a toggle on writes the parameter; switching it off does
                    // nothing.
                    if (isOn)
                    {
                        GPv3.TrySetParameter<int>(parameterKey, value);
                        if (OnValueChanged != null)
                            OnValueChanged.Invoke(value);
                    }
                });
            }
        }
        /// <summary>
        /// itemLabelColor tints each toggle's text, and toggleColor sets its background, check mark
        /// and disabled tint.
        /// </summary>
        public SimpleColorBlock itemLabelColor = new SimpleColorBlock();
        public SimpleColorBlock toggleColor = new SimpleColorBlock();

        /// <summary>
        /// Update applied interactability style
        /// </summary>
        protected override void ApplyInteractableStyle()
        {
            base.ApplyInteractableStyle();
            foreach (var toggle in this.choiceToggles)
            {
                toggle.interactable = this.interactable;
                toggle.targetGraphic.color = toggleColor.normalColor;
                // ColorBlock is a struct returned by value, so the whole block is rebuilt and
                // assigned back, keeping the toggle's own colors except disabledColor.
                toggle.colors = new ColorBlock()
                {
                    normalColor = toggle.colors.normalColor,
                    highlightedColor = toggle.colors.highlightedColor,
                    pressedColor = toggle.colors.pressedColor,
                    selectedColor = toggle.colors.selectedColor,
                    disabledColor = toggleColor.disabledColor,
                    colorMultiplier = toggle.colors.colorMultiplier,
                    fadeDuration = toggle.colors.fadeDuration
                };
                toggle.graphic.color = toggleColor.fillColor;
                Text text = toggle.GetComponentInChildren<Text>();
                if (text != null)
                    text.color = toggle.isOn ? itemLabelColor.fillColor : (interactable ? itemLabelColor.normalColor : itemLabelColor.disabledColor);
            }
        }
    }
}
