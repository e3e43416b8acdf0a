/*
 * Shows a frames-per-second readout in a UI Text during play and toggles its parent object with a
 * key taken from the project's PackageData. In play mode, each Update appends the frame's unscaled
 * time to a sliding window that is trimmed to at most one second. When the label is active and
 * more than half a second has passed since the last refresh, it writes the rounded inverse of the
 * window's mean frame time and colors it. Outside play mode, because of ExecuteAlways, it only
 * shows or hides the parent according to hideInEditor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Tools
{
    [ExecuteAlways]
    public class FPSCounterPanel : MonoBehaviour
    {
        private List<float> _unscaledDeltaTimes = new List<float>();
        private float _timeSinceLastRefresh = 1f;

        public bool hideInEditor = true;

        public Text Label;
        KeyCode TriggerKey => Projects.GetProject().PackageData.FPSPanel_KeyCode;

        void Start() => Label.transform.parent.gameObject.SetActive(false);

        void Update()
        {
            if (!Application.isPlaying)
            {
                Label.transform.parent.gameObject.SetActive(!hideInEditor);
                return;
            }
            if (Input.GetKeyDown(TriggerKey))
            {
                Debug.Log(TriggerKey.ToString());
                Label.transform.parent.gameObject.SetActive(!Label.transform.parent.gameObject.activeSelf);
            }
            _unscaledDeltaTimes.Add(Time.unscaledDeltaTime);
            while (RecordedDuration() > 1f) _unscaledDeltaTimes.RemoveAt(0);
            if (CanBeRefreshed())
            {
                // The mean frame time is inverted, so a mean of 0.0125 s gives 80, which is yellow
                // because green needs strictly more than 80.
                int fps = Mathf.RoundToInt(1f / RecordedAverage());
                Label.text = "FPS: " + fps.ToString();
                Label.color = (fps > 80) ? Color.green : ((fps > 60) ? Color.yellow : Color.red);
            }

        }

        private float RecordedDuration()
        {
            float output = 0;
            for (int i = 0; i < _unscaledDeltaTimes.Count; i++)
                output += _unscaledDeltaTimes[i];
            return output;
        }
        private float RecordedAverage()
        {
            float output = 0;
            for (int i = 0; i < _unscaledDeltaTimes.Count; i++)
                output += _unscaledDeltaTimes[i];
            return output / _unscaledDeltaTimes.Count;
        }

        private bool CanBeRefreshed()
        {
            // Refresh timing applies only while the label itself is active; an inactive label
            // resets the timer to 1, so the first active frame refreshes at once because 1 plus
            // delta exceeds 0.5. A refresh then sets the timer to zero.
            _timeSinceLastRefresh = Label.gameObject.activeSelf ? _timeSinceLastRefresh + Time.unscaledDeltaTime : 1f;
            bool output = Label.gameObject.activeSelf && _timeSinceLastRefresh > 0.5f;
            _timeSinceLastRefresh *= output ? 0f : 1f;
            return output;
        }
    }
}
