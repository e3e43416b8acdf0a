/*
 * Generic base that binds one Selectable of type U to the parameter named by parameterKey, which
 * holds a value of type T. Each Update pushes the stored value into the element through the
 * subclass's SetValue and refreshes a value text, so the stored parameter wins over anything
 * shown. SetStaticLabelsAndValues rewires the element's own onValueChanged event, reached by name
 * at run time, to write user changes back to the parameter and raise OnValueChanged. The label
 * comes from overrideLabelTerm or, when that is empty, from parameterKey.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Block presenting a parameter that can have its value registered 
    /// </summary>
    /// <typeparam name="T">parameter type</typeparam>
    /// <typeparam name="U">interface element type</typeparam>
    [ExecuteInEditMode]
    public abstract class InterfaceParameterBlock<T, U> : InterfaceLabeledBlock where U : Selectable
    {
        public string parameterKey;
        public UnityEvent<T> OnValueChanged = new UnityEvent<T>();

        /// <summary>
        /// Update appropriate values
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (interfaceElement)
                SetValue(interfaceElement, GetValue());
            if (_labelValue)
                _labelValue.text = GetValueLabel();
        }

        protected U interfaceElement;
        private Text _labelValue;

        /// <summary>
        /// Subclasses copy the value into the element; this is called every frame from Update.
        /// </summary>
        protected abstract void SetValue(U interfaceElement, T value);

        /// <summary>
        /// Update applied interactability style
        /// </summary>
        protected override void ApplyInteractableStyle()
        {
            if (interfaceElement)
                interfaceElement.interactable = this.interactable;
            if (_labelValue)
                _labelValue.color = this.interactable ? labelColor.normalColor : labelColor.disabledColor;
        }

        /// <summary>
        /// Display the parameter value
        /// </summary>
        /// <returns>the value to display</returns>
        protected virtual string GetValueLabel()
        {
            Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
            // Without a constraint the value text shows three dashes.
            if (parameter == null)
                return "---";
            float value = parameter.min;
            if (parameter.GetType() == typeof(float))
            {
                value = GPv3.TryGetParameter<float>(parameterKey);
            }
            if (parameter.GetType() == typeof(int))
            {
                value = GPv3.TryGetParameter<int>(parameterKey);
            }
            if (String.IsNullOrEmpty(parameter.unit))
                return ValueToString(value);
            // The unit is appended with no separator, so a value of 5 with unit "ms" reads "5ms".
            return ValueToString(value) + parameter.unit;
        }

        /// <summary>
        /// Receives the value boxed so subclasses can override the formatting.
        /// </summary>
        protected virtual string ValueToString(object value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Set components references
        /// </summary>
        /// <param name="force">even if already defined</param>
        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);
            if (!interfaceElement || force)
                interfaceElement = GetComponentInChildren<U>();
            if (!_labelValue || force)
            {
                Text[] texts = GetComponentsInChildren<Text>();
                // The second Text found is the value text, the first being the label taken by
                // InterfaceLabeledBlock; with fewer than two, no value text is updated.
                if (texts.Length > 1)
                    _labelValue = texts[1];
            }
        }

        /// <summary>
        /// Set OnValueChanged events
        /// </summary>
        protected virtual void SetOnValueChangedEvent(U interfaceElement)
        {
            UnityEvent<T> onValueChanged = GetOnValueChangedEvent(interfaceElement);
            if (onValueChanged != null)
            {
                onValueChanged.RemoveAllListeners();
                onValueChanged.AddListener((value) =>
                {
                    // The constraint is checked when the change happens, not when the listener is
                    // added.
                    if (GPv3.GetParameterConstraint(parameterKey) != null)
                    {
                        GPv3.TrySetParameter<T>(parameterKey, value);
                        if (OnValueChanged != null)
                            OnValueChanged.Invoke(value);
                    }
                });

            }
        }

        /// <summary>
        /// Set labels and events
        /// </summary>
        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();
            // interfaceElement comes from GetComponents, which Start runs first; if it is missing,
            // GetOnValueChangedEvent returns null and no listener is added.
            SetOnValueChangedEvent(interfaceElement);
        }

        /// <summary>
        /// Set label term
        /// </summary>
        /// <returns>parameter label</returns>
        protected override string GetLabel()
        {
            string labelWrite = GPv3.GetTranslation(!string.IsNullOrEmpty(overrideLabelTerm) ? overrideLabelTerm : parameterKey);
            if (string.IsNullOrEmpty(labelWrite))
                return "<empty text>";
            return labelWrite;
        }

        /// <summary>
        /// Get a displayable parameter value
        /// </summary> 
        /// <returns>parameter value</returns>
        protected virtual T GetValue()
        {
            // default(T) is returned when the parameter has no constraint.
            if (GPv3.GetParameterConstraint(parameterKey) == null) return default;
            return GPv3.TryGetParameter<T>(parameterKey, default);
        }
        protected virtual UnityEvent<T> GetOnValueChangedEvent(U interfaceElement)
        {
            if (interfaceElement == null)
                return null;
            try
            {
                // dynamic resolves onValueChanged at run time; an element without that member, or
                // whose event is not a UnityEvent<T>, throws a binder or cast error that is caught
                // and turned into null.
                return ((dynamic)interfaceElement).onValueChanged;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
