using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
	/// <summary>
	/// Comportement pour le bloc comprennant un slider avec deux valeurs, minimum et maximum, et deux étiquettes pour chacune d'entre elles
	/// </summary>
	[ExecuteInEditMode]
	public class MinMaxSliderBlock : InterfaceLabeledBlock
	{
		public string min_parameterKey;
		public string max_parameterKey;
		/// <summary>
		/// Distance minimale entre les deux valeurs
		/// </summary>
		public float minimalDistance;
		private Slider _sliderMin;
		private Slider _sliderMax;
		private Text _labelValueMin;
		private Text _labelValueMax;

		public UnityEngine.Events.UnityEvent<float> OnMinValueChanged = new UnityEngine.Events.UnityEvent<float>();
		public UnityEngine.Events.UnityEvent<float> OnMaxValueChanged = new UnityEngine.Events.UnityEvent<float>();

		/// <summary>
		/// Refreshes the sliders and labels from the parameter store every frame, so changes made
		/// elsewhere show up here. Assigning a different Slider.value also fires its onValueChanged
		/// listener.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			// Both sliders work in scaled units (value × coeff), so everything read from the store
			// is multiplied before it is assigned.
			var coeff = GetCoefficient();
			if (_sliderMin)
			{
				_sliderMin.value = GetMin() * coeff;
				_sliderMin.interactable = this.interactable;
			}
			// The label precision follows the step, e.g. step 0.25 gives "F2".
			string format = "F" + GetStepDecimals().ToString();
			if (_labelValueMin)
			{
				var parameterMin = GPv3.GetParameterConstraint(min_parameterKey);
				// The unit is appended in a smaller rich-text size. A missing or empty unit adds
				// nothing.
				string unitMin = (!string.IsNullOrEmpty(parameterMin?.unit) ? " <size=16>" + parameterMin.unit + "</size>" : "");
				_labelValueMin.text = GetMin().ToString(format) + unitMin;
			}
			if (_sliderMax)
			{
				_sliderMax.value = GetMax() * coeff;
				_sliderMax.interactable = this.interactable;
				_sliderMax.fillRect.GetComponent<Image>().color = this.interactable ? this.labelColor.fillColor : this.labelColor.disabledColor;
			}
			if (_labelValueMax)
			{
				var parameterMax = GPv3.GetParameterConstraint(max_parameterKey);
				string unitMax = (!string.IsNullOrEmpty(parameterMax?.unit) ? " <size=16>" + parameterMax.unit + "</size>" : "");
				_labelValueMax.text = GetMax().ToString(format) + unitMax;
			}

			// Must run after both slider values are set, because label positions are read from
			// normalizedValue.
			PlaceLabels();
		}

		protected override void GetComponents(bool force = false)
		{
			base.GetComponents(force);
			// Children are matched by a case-insensitive name substring, so slider names must
			// contain "min" or "max" and value labels "labelmin" or "labelmax".
			if (!_sliderMin || force)
				_sliderMin = this.GetComponentsInChildren<Slider>().ToList().Find(x => x.name.ToLower().Contains("min"));
			if (!_sliderMax || force)
				_sliderMax = this.GetComponentsInChildren<Slider>().ToList().Find(x => x.name.ToLower().Contains("max"));
			if (!_labelValueMin || force)
				_labelValueMin = this.GetComponentsInChildren<Text>().ToList().Find(x => x.name.ToLower().Contains("labelmin"));
			if (!_labelValueMax || force)
				_labelValueMax = this.GetComponentsInChildren<Text>().ToList().Find(x => x.name.ToLower().Contains("labelmax"));
		}

		private float GetMax()
		{
			var parameter = GPv3.GetParameterConstraint(max_parameterKey);
			if (parameter == null)
				return 0.0f;
			float value = 0.0f;
			if (parameter.GetType() == typeof(float))
				value = GPv3.TryGetParameter<float>(max_parameterKey);
			if (parameter.GetType() == typeof(int))
				value = GPv3.TryGetParameter<int>(max_parameterKey);
			// The stored value is clamped into its constraint range. A missing constraint yields
			// 0.
			return Mathf.Clamp(value, parameter.min, parameter.max);
		}

		private float GetMin()
		{
			var parameter = GPv3.GetParameterConstraint(min_parameterKey);
			if (parameter == null)
				return 0.0f;
			float value = 0.0f;
			if (parameter.GetType() == typeof(float))
				value = GPv3.TryGetParameter<float>(min_parameterKey);
			if (parameter.GetType() == typeof(int))
				value = GPv3.TryGetParameter<int>(min_parameterKey);
			return Mathf.Clamp(value, parameter.min, parameter.max);
		}

		protected override void SetStaticLabelsAndValues()
		{
			base.SetStaticLabelsAndValues();
			if (_sliderMin != null && _sliderMax != null)
			{
				_sliderMin.wholeNumbers = _sliderMax.wholeNumbers = IsStepped();
				var coeff = GetCoefficient();
				// Both sliders share one range so their positions can be compared. The bounds are
				// scaled the same way as the values.
				_sliderMin.minValue = _sliderMax.minValue = GetMinValue() * coeff;
				_sliderMin.maxValue = _sliderMax.maxValue = GetMaxValue() * coeff;

				// Events and initial values
				_sliderMin.onValueChanged.RemoveAllListeners();
				_sliderMax.onValueChanged.RemoveAllListeners();

				_sliderMin.value = GetMin() * coeff;
				_sliderMax.value = GetMax() * coeff;

				_sliderMin.onValueChanged.AddListener((float value) =>
				{
					var parameter = GPv3.GetParameterConstraint(min_parameterKey);
					if (parameter != null)
					{
						float coeff = GetCoefficient();
						// The min value is capped at the top of the range less minimalDistance, so
						// there is always room left for the max value, and at its own maximum.
						var newValue = Mathf.Clamp(value / coeff, GetMinValue(), Mathf.Min(GetMaxValue() - this.minimalDistance, parameter.max));
						// Ensure that minimalDistance distance can be travelled between both values
						if (_sliderMax.value / coeff - _sliderMin.value / coeff < this.minimalDistance)
							_sliderMax.value = _sliderMin.value + this.minimalDistance * coeff;

						// Set the value to the parameter
						if (parameter.GetType() == typeof(float))
							GPv3.TrySetParameter<float>(min_parameterKey, newValue);
						if (parameter.GetType() == typeof(int))
							GPv3.TrySetParameter<int>(min_parameterKey, Mathf.RoundToInt(newValue));

						if (OnMinValueChanged != null)
							OnMinValueChanged.Invoke(newValue);
					}
				});

				_sliderMax.onValueChanged.AddListener((float value) =>
				{
					var parameter = GPv3.GetParameterConstraint(max_parameterKey);
					if (parameter != null)
					{
						float coeff = GetCoefficient();
						// The max value is floored at the bottom of the range plus
						// minimalDistance, mirroring the min slider, and capped at its own maximum.
						var newValue = Mathf.Clamp(value / coeff, GetMinValue() + this.minimalDistance, Mathf.Min(GetMaxValue(), parameter.max));
						// Ensure that minimalDistance distance can be travelled between both values
						if (_sliderMax.value / coeff - _sliderMin.value / coeff < this.minimalDistance)
							_sliderMin.value = _sliderMax.value - this.minimalDistance * coeff;

						// Set the value to the parameter
						if (parameter.GetType() == typeof(float))
							GPv3.TrySetParameter<float>(max_parameterKey, newValue);
						if (parameter.GetType() == typeof(int))
							GPv3.TrySetParameter<int>(max_parameterKey, Mathf.RoundToInt(newValue));

						if (OnMaxValueChanged != null)
							OnMaxValueChanged.Invoke(newValue);
					}
				});
			}
		}

		private void PlaceLabels()
		{
			var rectMin = _labelValueMin.GetComponent<RectTransform>();
			var rectMax = _labelValueMax.GetComponent<RectTransform>();

			// First, position each label below each slider
			float width = 256.0f;
			float minWidth = rectMin?.sizeDelta.x ?? 0.0f;
			float maxWidth = rectMax?.sizeDelta.x ?? 0.0f;
			float xpos_min = (_sliderMin?.normalizedValue ?? 0.0f) * width;
			float xpos_max = (_sliderMax?.normalizedValue ?? 0.0f) * width;

			// Then prevent "off screen" positions
			float xpos_min_a = Mathf.Max(xpos_min, 0.0f + minWidth);
			float xpos_max_a = Mathf.Min(xpos_max, width - maxWidth);

			// And then ensure that both labels are not on top of each other
			float supposedDistPadding = 12.0f;
			// A positive diff means the labels are closer than the 12-unit padding. For example,
			// min at 130 and max at 135 give diff 130 - 123 = 7.
			float diff = xpos_min_a - (xpos_max_a - supposedDistPadding);
			if (diff > 0.0f)
			{
				// Compute usable spaces
				float remainingSpaceLeft = xpos_min_a - (0.0f + minWidth);
				float remainingSpaceRight = width - maxWidth - xpos_max_a;
				// With enough room on both sides, each label moves diff/2 apart. In the example,
				// min goes to 126.5 and max to 138.5, leaving a 12-unit gap.
				if (remainingSpaceLeft >= diff / 2.0f && remainingSpaceRight >= diff / 2.0f)
				{
					// Both spaces are sufficients
					xpos_min_a -= diff / 2.0f;
					xpos_max_a += diff / 2.0f;
				}
				else if (remainingSpaceLeft < diff / 2.0f)
				{
					// Place min at 0
					xpos_min_a = 0.0f + minWidth;
					xpos_max_a += diff - remainingSpaceLeft;
				}
				else
				{
					// Place max at width
					xpos_max_a = width - maxWidth;
					xpos_min_a -= (diff - remainingSpaceRight);
				}
			}

			rectMin.anchoredPosition = new Vector2(xpos_min_a, 0.0f);
			rectMax.anchoredPosition = new Vector2(xpos_max_a, 0.0f);
		}

		private bool IsStepped()
		{
			var parameterMin = GPv3.GetParameterConstraint(min_parameterKey);
			var parameterMax = GPv3.GetParameterConstraint(max_parameterKey);
			if (parameterMin == null && parameterMax == null)
				return false;
			// Stepped if either parameter has a positive step. A missing side counts as -1,
			// meaning unstepped, as does a step of 0.
			return Mathf.Max(parameterMin?.step ?? -1.0f, parameterMax?.step ?? -1.0f) > 0.0f;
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

			var parameterMin = GPv3.GetParameterConstraint(min_parameterKey);
			var parameterMax = GPv3.GetParameterConstraint(max_parameterKey);
			if (parameterMin == null && parameterMax == null)
				return 1;
			float step = Mathf.Max(parameterMin?.step ?? -1.0f, parameterMax?.step ?? -1.0f);
			if (step > 0)
				return DecimalCount(step);
			else
				return Mathf.Max(
					DecimalCount(parameterMin?.min ?? 0),
					DecimalCount(parameterMin?.max ?? 1),
					DecimalCount(parameterMax?.min ?? 0),
					DecimalCount(parameterMax?.max ?? 1),
					0);
		}

		private float GetMinValue()
		{
			var parameterMin = GPv3.GetParameterConstraint(min_parameterKey);
			var parameterMax = GPv3.GetParameterConstraint(max_parameterKey);
			if (parameterMin == null && parameterMax == null)
				return 0.0f;
			// The lower bound is the smaller of the two minima, and a missing side counts as 0.
			return Mathf.Min(parameterMin?.min ?? 0.0f, parameterMax?.min ?? 0.0f);
		}

		private float GetMaxValue()
		{
			var parameterMin = GPv3.GetParameterConstraint(min_parameterKey);
			var parameterMax = GPv3.GetParameterConstraint(max_parameterKey);
			float min = Mathf.Min(parameterMin?.min ?? 0.0f, parameterMax?.min ?? 0.0f);
			// The upper bound is the larger of the two maxima, and a missing side counts as 0.
			float max = Mathf.Max(parameterMin?.max ?? 0.0f, parameterMax?.max ?? 0.0f);
			// An empty range (min == max) falls back to 1 so the slider still spans something.
			if ((parameterMin == null && parameterMax == null) || min == max)
				return 1.0f;
			return max;
		}

		private float GetCoefficient()
		{
			// Coefficient used to describe floating point value as int values for the sliders
			var parameterMin = GPv3.GetParameterConstraint(min_parameterKey);
			var parameterMax = GPv3.GetParameterConstraint(max_parameterKey);
			// The first positive step wins, e.g. step 0.5 gives coeff 2. Without a step, the
			// coefficient is 10^decimals, e.g. a max of 2.5 gives 10.
			if (parameterMin != null && parameterMin.step > 0.0f)
				return 1.0f / parameterMin.step;
			else if (parameterMax != null && parameterMax.step > 0.0f)
				return 1.0f / parameterMax.step;
			else
				return Mathf.Pow(10.0f, GetStepDecimals());
		}
	}
}
