/*
 * Binds one Unity Slider to the parameter stored under parameterKey and shows its value with its
 * unit. The slider works in scaled units: its range is the parameter range times a coefficient,
 * which is 1/step, or 10 to the power of the displayed decimals when unstepped. The change
 * listener divides by the same coefficient, clamps the result, writes it back through GPv3 and
 * raises OnValueChanged. In the other direction, SetValue places the slider from the stored value
 * as a 0..1 fraction. A parameter whose min equals max is shown on a 0..1 range.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
	/// <summary>
	/// Comportement pour un bloc comprennant un slider et une valeur
	/// </summary>
	[ExecuteInEditMode]
	public class SliderBlock : InterfaceParameterBlock<float, Slider>
	{
		protected override string GetValueLabel()
		{
			Parameter parameter = GPv3.GetParameterConstraint(parameterKey);
			if (parameter == null)
				return "---";
			// The value starts at the parameter's min and is replaced only when the type check
			// matches float or int.
			float value = parameter.min;
			if (parameter.GetType() == typeof(float))
				value = GPv3.TryGetParameter<float>(parameterKey);
			if (parameter.GetType() == typeof(int))
				value = GPv3.TryGetParameter<int>(parameterKey);

			if (string.IsNullOrEmpty(parameter.unit))
				return ValueToString(value);
			else
				return ValueToString(value) + " <size=16>" + parameter.unit + "</size>";
		}

		protected override void SetValue(Slider interfaceElement, float value)
		{
			// The position comes from the stored parameter through GetNormalizedValue;
			// normalizedValue maps that fraction onto the slider's scaled range.
			if (interfaceElement != null)
				interfaceElement.normalizedValue = GetNormalizedValue();
		}

		protected override void ApplyInteractableStyle()
		{
			base.ApplyInteractableStyle();
			if (this.interfaceElement)
				this.interfaceElement.fillRect.GetComponent<Image>().color = this.interactable ? this.labelColor.fillColor : this.labelColor.disabledColor;
		}

		protected override void SetOnValueChangedEvent(Slider interfaceElement)
		{
			if (interfaceElement != null)
			{
				interfaceElement.wholeNumbers = IsStepped();
				interfaceElement.minValue = GetMinValue();
				interfaceElement.maxValue = GetMaxValue();

				// Listeners are cleared first so that calling this again does not stack a second
				// write-back on the slider.
				interfaceElement.onValueChanged.RemoveAllListeners();
				interfaceElement.onValueChanged.AddListener((float value) =>
				{
					var parameter = GPv3.GetParameterConstraint(parameterKey);
					if (parameter != null)
					{
						float coeff = GetCoefficient();
						// Example: step 0.5 and range 0..10 give coefficient 2 and a whole-number
						// slider from 0 to 20, so position 7 becomes 3.5. When min equals max the
						// upper clamp is 1, matching the 0..1 range from GetMaxValue.
						var newValue = Mathf.Clamp(value / coeff, parameter.min, parameter.min == parameter.max ? 1.0f : parameter.max);

						if (parameter.GetType() == typeof(float))
							GPv3.TrySetParameter<float>(parameterKey, newValue);
						if (parameter.GetType() == typeof(int))
							GPv3.TrySetParameter<int>(parameterKey, Mathf.RoundToInt(newValue));

						if (OnValueChanged != null)
							OnValueChanged.Invoke(newValue);
					}
				});
			}
		}

		/// <summary>
		/// Transformation d'une valeur à afficher en chaîne de caractères
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		protected override string ValueToString(dynamic value)
		{
			return value.ToString("F" + GetStepDecimals().ToString());
		}

		private bool IsStepped()
		{
			var parameter = GPv3.GetParameterConstraint(parameterKey);
			if (parameter == null)
				return false;
			// A positive step turns on wholeNumbers, so the slider moves in scaled whole units; a
			// step of 0 is no step.
			return parameter.step > 0;
		}
		
		private int GetStepDecimals()
		{
			int DecimalCount(float value)
			{
				if (Mathf.Floor(value) == value)
					return 0;
				else
					return value.ToString().Replace(",", ".").Split('.')[1].Length;
			}

			var parameter = GPv3.GetParameterConstraint(parameterKey);
			if (parameter == null)
				return 1;
			if (parameter.step > 0)
				return DecimalCount(parameter.step);
			else
				return Mathf.Max(
					DecimalCount(parameter.min),
					DecimalCount(parameter.max),
					0);
		}

		private float GetMinValue()
		{
			float coeff = GetCoefficient();
			var parameter = GPv3.GetParameterConstraint(parameterKey);
			if (parameter == null)
				return 0.0f;
			return parameter.min * coeff;
		}

		private float GetMaxValue()
		{
			float coeff = GetCoefficient();
			var parameter = GPv3.GetParameterConstraint(parameterKey);
			if (parameter == null || parameter.min == parameter.max)
				return 1.0f * coeff;
			return parameter.max * coeff;
		}

		protected virtual float GetNormalizedValue()
		{
			var parameter = GPv3.GetParameterConstraint(parameterKey);
			if (parameter == null)
				return 0.0f;

			float value = 0.0f;
			if (parameter.GetType() == typeof(float))
				value = GPv3.TryGetParameter<float>(parameterKey);
			if (parameter.GetType() == typeof(int))
				value = GPv3.TryGetParameter<int>(parameterKey);

			// A zero-width range uses the raw value as the fraction, matching the 0..1 fallback
			// range; otherwise range 0..10 and value 3.5 give 0.35.
			if (parameter.min == parameter.max)
				return Mathf.Clamp01(value);
			else
				return Mathf.Clamp01(Mathf.InverseLerp(parameter.min, parameter.max, value));
		}
		
		/// <summary>
		/// Unstepped example: range 0..2.5 has one decimal, so the coefficient is 10 and the slider
		/// runs from 0 to 25 without whole-number snapping.
		/// </summary>
		private float GetCoefficient()
		{
			var parameter = GPv3.GetParameterConstraint(parameterKey);
			// A step of -1 (or 0) means there is no step, so the scale then comes from the
			// displayed decimals.
			if (parameter != null && parameter.step > 0)
				return 1.0f / parameter.step;
			else
				return Mathf.Pow(10.0f, GetStepDecimals());
		}
	}
}
