/*
 * Edits the dynamic platform's six per-direction amplitude factors with sliders. It also draws the
 * front, rear, left and right limits as a closed outline, with a cursor at the current roll and
 * pitch. Each frame, Update reads the factors, pushes them into the sliders with _preventEvent
 * raised, writes percentage labels and redraws. Each slider handler reads all factors, replaces
 * its one field and writes the set back. Sliders and handlers are disabled while the platform
 * isn't started or while UIDeviceFactor's smoothing ramp holds the shared _pendingAction flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Solvira.Device.External.DataStructures;
using Solvira.Utility.UI;

namespace Solvira.Device.External.UI
{
    public class UIDeviceFactors : MonoBehaviour
    {
        public Slider slider_front;
        public Slider slider_rear;
        public Slider slider_left;
        public Slider slider_right;
        public Slider slider_top;
        public Slider slider_bottom;

        public Text label_front;
        public Text label_rear;
        public Text label_left;
        public Text label_right;
        public Text label_top;
        public Text label_bottom;
        public UILineRenderer bounds;
        public RectTransform cursor;

        /// <summary>
        /// True only while Update writes the sliders; a handler reached through those writes then
        /// skips the write-back.
        /// </summary>
        bool _preventEvent = false;

        /// <summary>
        /// Shares the ramp's lock with UIDeviceFactor, so per-direction edits can't fight a running
        /// ramp.
        /// </summary>
        bool Interactable => MotionVR.IsStarted() && !UIDeviceFactor._pendingAction;

        void Update()
        {
            slider_front.interactable = Interactable;
            slider_rear.interactable = Interactable;
            slider_left.interactable = Interactable;
            slider_right.interactable = Interactable;
            slider_top.interactable = Interactable;
            slider_bottom.interactable = Interactable;

            var factors = MotionVR.GetFactors();

            // Setting normalizedValue can raise the slider's change event; the flag keeps that
            // path from writing the same value back to the platform.
            _preventEvent = true;
            slider_front.normalizedValue = factors.front;
            slider_rear.normalizedValue = factors.rear;
            slider_left.normalizedValue = factors.left;
            slider_right.normalizedValue = factors.right;
            slider_top.normalizedValue = factors.top;
            slider_bottom.normalizedValue = factors.bottom;
            _preventEvent = false;

            // Shows each factor as a whole percentage, e.g. 0.754 becomes "75".
            label_front.text = Localization.GetTranslation("device_factor_front", new Dictionary<string, object>{
                {"factor", (factors.front * 100).ToString("F0") },
            });

            label_rear.text = Localization.GetTranslation("device_factor_rear", new Dictionary<string, object>{
                {"factor", (factors.rear * 100).ToString("F0") },
            });

            label_left.text = Localization.GetTranslation("device_factor_left", new Dictionary<string, object>{
                {"factor", (factors.left * 100).ToString("F0") },
            });

            label_right.text = Localization.GetTranslation("device_factor_right", new Dictionary<string, object>{
                {"factor", (factors.right * 100).ToString("F0") },
            });

            label_top.text = Localization.GetTranslation("device_factor_top", new Dictionary<string, object>{
                {"factor", (factors.top * 100).ToString("F0") },
            });

            label_bottom.text = Localization.GetTranslation("device_factor_bottom", new Dictionary<string, object>{
                {"factor", (factors.bottom * 100).ToString("F0") },
            });

            // 36 segments give one outline point every 10 degrees.
            DrawBounds(36);
            cursor.anchorMin = cursor.anchorMax = GetCursorPosition();
        }

        /// <summary>
        /// Gives the outline point for one angle, with 0 degrees pointing right and 90 degrees
        /// pointing to front. X uses the left factor when the cosine is negative and the right
        /// factor otherwise. Y uses rear when the sine is negative and front otherwise. For
        /// example, 180 degrees gives (-left, about 0). The outline is four quarter-ellipses joined
        /// at the axes.
        /// </summary>
        Vector2 GetBound(float angle, MotionVRExtendedData.AmplitudeFactors amplitudeFactors)
        {
            float x_ratio = Mathf.Cos(angle * Mathf.Deg2Rad);
            float x = x_ratio * (x_ratio < 0 ? amplitudeFactors.left : amplitudeFactors.right);
            float y_ratio = Mathf.Sin(angle * Mathf.Deg2Rad);
            float y = y_ratio * (y_ratio < 0 ? amplitudeFactors.rear : amplitudeFactors.front);

            return new Vector2(x, y);
        }

        void DrawBounds(int pointsCount = 36)
        {
            var factors = MotionVR.GetFactors();

            // One extra point repeats 0 degrees at 360, so the last point meets the first and the
            // outline closes.
            var points = new Vector2[pointsCount + 1];
            for (int i = 0; i < pointsCount + 1; i++)
            {
                float angle = 360f * i / pointsCount;

                // Shrinks the -1..1 bound by half and shifts it to the centre, e.g. front 0.8 at
                // 90 degrees gives (0.5, 0.9).
                points[i] = Vector2.one * 0.5f + GetBound(angle, factors) * 0.5f;
            }

            bounds.Points = points;
        }

        Vector2 GetCursorPosition()
        {
            // Roll goes on x and pitch on y, with the same half-and-shift mapping as the outline.
            // Values outside -1..1 are not clamped, so they place the cursor past the edge.
            Vector2 cursorPos = new Vector2(MotionVR.Roll, MotionVR.Pitch);
            return Vector2.one * 0.5f + cursorPos * 0.5f;
        }

        /// <summary>
        /// Reads the current factors so the other five values are written back unchanged along with
        /// the new one.
        /// </summary>
        public void OnSliderChanged_Front()
        {
            if (Interactable && !_preventEvent)
            {
                MotionVRExtendedData.AmplitudeFactors factors = MotionVR.GetFactors();
                factors.front = Mathf.Clamp01(slider_front.normalizedValue);
                MotionVR.SetFactors(factors);
            }
        }
        /// <summary>
        /// Same read-modify-write as the front handler, for rear.
        /// </summary>
        public void OnSliderChanged_Rear()
        {
            if (Interactable && !_preventEvent)
            {
                MotionVRExtendedData.AmplitudeFactors factors = MotionVR.GetFactors();
                factors.rear = Mathf.Clamp01(slider_rear.normalizedValue);
                MotionVR.SetFactors(factors);
            }
        }
        /// <summary>
        /// Same read-modify-write, for left.
        /// </summary>
        public void OnSliderChanged_Left()
        {
            if (Interactable && !_preventEvent)
            {
                MotionVRExtendedData.AmplitudeFactors factors = MotionVR.GetFactors();
                factors.left = Mathf.Clamp01(slider_left.normalizedValue);
                MotionVR.SetFactors(factors);
            }
        }
        /// <summary>
        /// Same read-modify-write, for right.
        /// </summary>
        public void OnSliderChanged_Right()
        {
            if (Interactable && !_preventEvent)
            {
                MotionVRExtendedData.AmplitudeFactors factors = MotionVR.GetFactors();
                factors.right = Mathf.Clamp01(slider_right.normalizedValue);
                MotionVR.SetFactors(factors);
            }
        }
        /// <summary>
        /// Same read-modify-write, for top.
        /// </summary>
        public void OnSliderChanged_Top()
        {
            if (Interactable && !_preventEvent)
            {
                MotionVRExtendedData.AmplitudeFactors factors = MotionVR.GetFactors();
                factors.top = Mathf.Clamp01(slider_top.normalizedValue);
                MotionVR.SetFactors(factors);
            }
        }
        /// <summary>
        /// Same read-modify-write, for bottom.
        /// </summary>
        public void OnSliderChanged_Bottom()
        {
            if (Interactable && !_preventEvent)
            {
                MotionVRExtendedData.AmplitudeFactors factors = MotionVR.GetFactors();
                factors.bottom = Mathf.Clamp01(slider_bottom.normalizedValue);
                MotionVR.SetFactors(factors);
            }
        }
    }
}
