/*
 * Narrows a slider block to a sub-range set by min and max inside the parameter's constraint.
 * GetComponents finds child sliders named Min and Max under the interface element. Each Update
 * runs the base update and then places those sliders as bound markers. GetNormalizedValue clamps
 * the parameter into the sub-range before mapping it onto the full constraint, so the main slider
 * stays inside the marked band.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class SliderBlock_Advanced : SliderBlock
    {
        /// <summary>
        /// The infinite defaults leave the constraint's own bounds in force, since
        /// GetNormalizedValue takes the tighter of each pair.
        /// </summary>
        [SerializeField] public float min = float.NegativeInfinity;
        [SerializeField] public float max = float.PositiveInfinity;
        private Slider Slider_min;
        private Slider Slider_max;

        protected override void Update()
        {
            base.Update();
            SetNormalizedValueOf(Slider_min,min);
            // The Max marker is inverted, so its normalized value measures the distance from the
            // bound to the top of the range.
            SetNormalizedValueOf(Slider_max,max,true);
        }
        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);

            //Find interface elements
            if (interfaceElement)
            {
                Slider_max = interfaceElement.transform.Find("Max")?.GetComponent<Slider>();
                Slider_min = interfaceElement.transform.Find("Min")?.GetComponent<Slider>();
            }
        }

        void SetNormalizedValueOf(Slider slider,float value, bool inverted = false)
        {
            if (slider == null)
            {
                return;
            }

            var constraint = GPv3.GetParameterConstraint(parameterKey);
            if (constraint == null)
            {
                slider.gameObject.SetActive(false);
                return;
            }

            // A zero-width constraint has no position to show, so the marker is hidden.
            if (constraint.min == constraint.max)
            {
                slider.gameObject.SetActive(false);
                return;
            }

            var normalizedBound = Mathf.InverseLerp(constraint.min,constraint.max,value);
            
            if(!inverted)
            {
                // A marker on the constraint's own end adds nothing and is hidden. With constraint
                // 0 to 10, min 2 gives 0.2 and shows, while max 10 gives 1 and hides the inverted
                // marker.
                slider.gameObject.SetActive(normalizedBound>0f);
            }
            else
            {
                slider.gameObject.SetActive(normalizedBound<1f);
            }
            
            if (inverted)
            {
                slider.normalizedValue = 1.0f-Mathf.Clamp01(normalizedBound);
            }
            else
            {
                slider.normalizedValue = Mathf.Clamp01(normalizedBound);
            }
        }

        protected override float GetNormalizedValue()
        {
            var constraint = GPv3.GetParameterConstraint(parameterKey);
            if (constraint == null)
            {
                return 0f;
            }

            float parameter_value = 0f;

            if (constraint.GetType() == typeof(float))
            {
                parameter_value = GPv3.TryGetParameter<float>(parameterKey,0f);
            }

            if (constraint.GetType() == typeof(int))
            {
                parameter_value = GPv3.TryGetParameter<int>(parameterKey,0);
            }

            var block_min = Mathf.Max(constraint.min,min);
            var block_max = Mathf.Min(constraint.max,max);

            // An empty or single-point sub-range pins the result to block_min. With constraint 0
            // to 10, min 6 and max 4, it returns 0.6.
            if (block_min >= block_max)
            {
                return Mathf.Clamp01(Mathf.InverseLerp(constraint.min,constraint.max,block_min));
            }

            // With constraint 0 to 10, min 2, max 8 and a value of 9, the value clamps to 8 and
            // yields 0.8.
            return Mathf.Clamp01(Mathf.InverseLerp(constraint.min,constraint.max,Mathf.Clamp(parameter_value,block_min,block_max)));
        }

    }
}
