/*
 * Binds a Unity Dropdown to an integer parameter found by parameterKey through GPv3. The visible
 * options are the translated option keys. The stored int for each option is its value when that
 * parses as an int, otherwise its position in the list. SetValue turns a stored value into a
 * dropdown index, and the change listener turns an index back into a value before writing it. Each
 * Update also drops the event-system selection if it is on this dropdown.
 */
using System;
using System.Linq;
using Solvira.PatientManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class DropdownBlock : InterfaceParameterBlock<int, Dropdown>
    {
        protected override void Update()
        {
            base.Update();
            // Any exception is ignored, for example when no EventSystem is current in edit mode.
            try
            {
                // Deselect the dropdown so that it does not keep keyboard focus
                GameObject go = EventSystem.current.currentSelectedGameObject;
                if (go == interfaceElement.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
            catch (Exception)
            {

            }
        }

        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();
            // The element may be unassigned while running in edit mode, so options are set only
            // when it exists.
            if(interfaceElement)
                interfaceElement.options = GetOptions().Select(x => new Dropdown.OptionData(x)).ToList();
        }

        private string[] GetOptions()
        {
            Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
            if (parameter == null)
            {
                return new string[0];
            }
            else
            {
                // Position i in this list and in GetOptionValues must refer to the same option,
                // because both are read from the same options collection.
                string[] keys = parameter.options.Keys.ToArray();
                for (int i = 0; i < keys.Length; ++i)
                {
                    keys[i] = GPv3.GetTranslation(keys[i]);
                }
                return keys;
            }
        }

        protected override string GetValueLabel()
        {
            Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
            if (parameter == null)
            {
                return "---";
            }
            else
            {
                int value = GetValue();
                // When no option's value string equals the number, Find returns a default pair
                // with a null Key. The ?? then translates an empty key instead.
                string valueKey = parameter.options.ToList().Find(pair => pair.Value == value.ToString()).Key;

                return GPv3.GetTranslation(valueKey ?? "");
            }
        }

        /// <summary>
        /// IndexOf gives the dropdown index of the stored value. With option values [10, 20, 30]
        /// and value 20, the index is 1. A value not in the list gives -1.
        /// </summary>
        protected override void SetValue(Dropdown interfaceElement, int value)
        {
            // The parameter holds the option value, as in GetValueLabel, not the option index.
            interfaceElement.value = Array.IndexOf(GetOptionValues(), value);
        }

        protected override void SetOnValueChangedEvent(Dropdown interfaceElement)
        {
            if (interfaceElement == null)
                return;
            // Clearing listeners first keeps repeated calls from adding duplicate handlers. It
            // also removes any other listener on this event.
            interfaceElement.onValueChanged.RemoveAllListeners();
            interfaceElement.onValueChanged.AddListener((index) =>
            {
                // The chosen index is written as its option value, read back by SetValue.
                if (GPv3.GetParameterConstraint(parameterKey) != null)
                {
                    int value = GetOptionValues()[index];
                    GPv3.TrySetParameter<int>(parameterKey, value);
                    OnValueChanged.Invoke(value);
                }
            });
        }

        /// <summary>
        /// Stored value of each option, as in ChoiceBlock: the option value when it parses as an
        /// int, otherwise its position.
        /// </summary>
        private int[] GetOptionValues()
        {
            Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
            if (parameter == null)
                return new int[0];
            // For option values "4", "x", "7", this yields [4, 1, 7]: "x" does not parse, so its
            // position 1 is used.
            return parameter.options.Values.Select((v, i) => int.TryParse(v, out int value) ? value : i).ToArray();
        }
    }
}
