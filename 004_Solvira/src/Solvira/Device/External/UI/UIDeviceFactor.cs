using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Solvira.Utility.UI;

namespace Solvira.Device.External.UI
{

    /// <summary>
    /// Global amplitude slider, plus buttons that ramp all seven factors to a single value.
    /// </summary>
    public class UIDeviceFactor : MonoBehaviour
    {
        public string term = "device_factor_global";
        public Text Label;
        public Slider Slider;
        private float value = -1;
        /// <summary>
        /// Target of the ramp this component runs and holds the lock for, NaN when none.
        /// </summary>
        private float rampTarget = float.NaN;
        public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        /// <summary>
        /// Static and read by UIDeviceFactors too, so every amplitude control locks while a ramp
        /// runs.
        /// </summary>
        internal static bool _pendingAction = false;

        bool Interactable => MotionVR.IsStarted() && !_pendingAction;

        public Button[] buttons;

        void OnEnable()
        {
            // A ramp stopped with its object goes on from the current factors.
            if (!float.IsNaN(rampTarget))
                StartCoroutine(_SetFactorSmooth(rampTarget));
        }

        // Also stopped when only this component is disabled, so OnEnable never runs it twice.
        void OnDisable() => StopAllCoroutines();

        void OnDestroy()
        {
            // The ramp dies with its object, so its lock is released here.
            if (!float.IsNaN(rampTarget))
                _pendingAction = false;
        }

        void Update()
        {
            Slider.interactable = Interactable;
            foreach (var btn in buttons) btn.interactable = Interactable;

            // The slider is only rewritten when the device factor moves, which keeps the cached
            // value in step with the device.
            if (value != Mathf.Clamp01(MotionVR.GetFactor()))
            {
                value = Mathf.Clamp01(MotionVR.GetFactor());
                Slider.normalizedValue = value;
            }

            Label.text = Localization.GetTranslation(term, new Dictionary<string, object>{
                {"factor", (value * 100).ToString("F0") },
            });
        }

        public void OnSliderChanged()
        {
            value = Mathf.Clamp01(Slider.normalizedValue);
            // Sends only when the slider differs from the device, so a slider written from Update
            // does not push the same value back.
            if (value != Mathf.Clamp01(MotionVR.GetFactor()))
                MotionVR.SetFactor(value);
        }

        public void SetFactorSmooth(float val)
        {
            // Repeat requests are dropped until the running ramp clears the flag at its end, or at
            // its object's destroy.
            if (_pendingAction)
                return;
            _pendingAction = true;
            rampTarget = val;
            StartCoroutine(_SetFactorSmooth(val));
        }

        /// <summary>
        /// The result has the length of the shorter array.
        /// </summary>
        float[] ArrayLerp(float[] arr1, float[] arr2, float t)
        {
            int minLen = Mathf.Min(arr1.Length, arr2.Length);
            float[] ret = new float[minLen];
            for (int i = 0; i < minLen; i++)
            {
                ret[i] = Mathf.Lerp(arr1[i], arr2[i], t);
            }
            return ret;
        }

        IEnumerator _SetFactorSmooth(float val)
        {
            var start_fs = MotionVR.GetFactors();

            // This order becomes the order of the array passed to SetFactors.
            var start_vals = new List<float>() { start_fs.global, start_fs.front, start_fs.rear, start_fs.left, start_fs.right, start_fs.top, start_fs.bottom };
            var diffs = start_vals.Select(x => Mathf.Abs(x - val)).ToArray();
            var dist = Mathf.Max(diffs);

            float time = 0;
            // Ten seconds per full unit of the largest gap, e.g. factors at 0.2 ramped to 0.8 take
            // 6 s. A gap of 0 skips the loop.
            float duration = 10 * Mathf.Clamp01(dist);

            var originFactors = start_vals.ToArray();
            var targetFactors = start_vals.Select(x => val).ToArray();

            while (time < duration)
            {
                time += Time.deltaTime;
                float ratio = time / duration;
                SetFactors(ArrayLerp(originFactors, targetFactors, animationCurve.Evaluate(ratio)));
                yield return new WaitForEndOfFrame();
            }
            // The final write lands exactly on the target whatever ratio the last frame reached.
            SetFactors(targetFactors);

            rampTarget = float.NaN;
            _pendingAction = false;
        }

        public void SetFactors(float[] vals)
        {
            MotionVR.SetFactors(vals);
        }
    }
}
