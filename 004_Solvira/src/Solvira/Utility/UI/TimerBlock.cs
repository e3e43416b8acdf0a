/*
 * Shows a session timer: a translated heading and a value with one-second resolution. The value
 * counts down when the parameter under timerKey is positive and counts up from ExerciseState
 * otherwise. GetComponents takes the first and second child Text components as heading and value.
 * SetStaticLabelsAndValues sets the heading, and Update rewrites the value every frame. The public
 * getters give other code the same limited, elapsed and remaining figures.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;

namespace Solvira.Utility.UI
{
    [ExecuteInEditMode]
    public class TimerBlock : InterfaceBlock
    {
        public string timerKey = "SESSION_DURATION";
        public string countdownLabel = "remaining_time";
        public string durationLabel = "elapsed_time";

        private Text _label;
        private Text _labelValue;

        private float ElapsedDuration => ExerciseState.ElapsedDuration;

        #region public methods

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
            if (_labelValue)
            {
                _labelValue.text = GetValueLabel();
            }
        }

        protected override void GetComponents(bool force = false)
        {
            base.GetComponents(force);

            if (!_label || force)
            {
                // Child order matters: the first Text found becomes the heading and the second the
                // value; with only one Text the value stays unset and Update shows nothing.
                var texts = GetComponentsInChildren<Text>();
                if (texts.Length > 0)
                {
                    _label = texts[0];
                }
            }

            if (!_labelValue || force)
            {
                var texts = GetComponentsInChildren<Text>();
                if (texts.Length > 1)
                {
                    _labelValue = texts[1];
                }
            }

        }

        protected override void SetStaticLabelsAndValues()
        {
            base.SetStaticLabelsAndValues();

            if (_label)
            {
                _label.text = GetLabel();
            }

        }

        private string GetLabel()
        {

            // A missing or non-positive parameter falls back to -1, which selects the elapsed-time
            // label.
            var labelTerm = GPv3.TryGetParameter<int>(timerKey, -1) > 0 ?
                countdownLabel : durationLabel;
            var label = GPv3.GetTranslation(labelTerm);
            if (string.IsNullOrEmpty(label))
            {
                return "<empty text>";
            }

            return label;
        }

        private string GetValueLabel()
        {

            string ValueText(int value) => $"{value}";
            // Units are wrapped in rich-text size tags so they render smaller than the numbers.
            string UnitText(string unit) => $"<size=16>{unit}</size>";

            var explicitExerciseDuration = GPv3.TryGetParameter<int>(timerKey, -1);
            // The countdown rounds up, so a 0.3 s remainder still shows 1s, and it stops at zero
            // once elapsed time passes the limit; the count-up rounds down, so 59.9 s shows 59s.
            var duration =
                explicitExerciseDuration > 0 ?
                Mathf.CeilToInt(Mathf.Max(explicitExerciseDuration - ElapsedDuration, 0f)) :
                Mathf.FloorToInt(ElapsedDuration);

            // From here minutes holds whole minutes and duration the leftover seconds; 3725 gives
            // hr=1, minutes=2, duration=5, shown as "1h 2min 5s".
            var minutes = Mathf.FloorToInt(duration / 60f);
            duration %= 60;
            var hr = Mathf.FloorToInt(minutes / 60f);
            minutes %= 60;

            if (hr > 0)
            {
                return ValueText(hr) + UnitText("h") + " " +
                    ValueText(minutes) + UnitText("min") + " " +
                    ValueText(duration) + UnitText("s");
            }

            if (minutes > 0)
            {
                return ValueText(minutes) + UnitText("min") + " " +
                    ValueText(duration) + UnitText("s");
            }

            return ValueText(duration) + UnitText("s");
        }

        public bool IsLimitedDuration()
        {
            return GPv3.TryGetParameter<int>(timerKey, -1) > 0;
        }

        public float GetElapsedDuration()
        {
            return ElapsedDuration;
        }

        public float GetRemainingDuration()
        {
            var explicitExerciseDuration = GPv3.TryGetParameter<int>(timerKey, -1);
            if (explicitExerciseDuration <= 0)
            {
                // -1 stands for an unlimited session, since a real remaining time from the line
                // below is never negative.
                return -1f;
            }

            return Mathf.Max(explicitExerciseDuration - ElapsedDuration, 0f);
        }
        #endregion

    }
}
