/*
 * Shows the force plate weight in a label, refreshed about every 500 ms by a stopwatch. A hide
 * toggle replaces the value with a hidden text, and a tare button is available. Refresh shows a
 * not-started text when the plate isn't started. While the label is hidden the stopwatch is
 * stopped. Once the label is shown again, the next Update refreshes it at once instead of waiting.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Solvira.Utility.UI;

namespace Solvira.Device.External.UI
{
    public class UIDeviceWeight : MonoBehaviour
    {
        public bool canBeHidden = true;
        public string term = "device_forceplate_weight";
        public string term_hidden = "device_forceplate_weight_hidden";
        public string term_notStarted = "device_forceplate_weight_notStarted";
        /// <summary>
        /// Has effect only when canBeHidden is set; ToggleHidden flips it either way.
        /// </summary>
        bool _isHidden;

        public Text label;
        public Image eyeIcon;
        public Sprite hiddenSprite;
        public Sprite visibleSprite;
        public Button tareButton;
        public Button hideButton;

        Stopwatch _stopwatch;
        void Start()
        {
            _stopwatch = Stopwatch.StartNew();
            Refresh();
        }

        void Update()
        {
            // Taring is only offered while the plate is started.
            tareButton.interactable = StaticVR.IsStarted();
            hideButton.gameObject.SetActive(canBeHidden && StaticVR.IsStarted());

            // While hidden, the text is set every frame and the stopwatch stopped, so unhiding
            // falls into the next branch.
            if (canBeHidden && _isHidden)
            {
                label.text = Localization.GetTranslation(term_hidden, null);
                _stopwatch.Stop();
            }
            else if (!_stopwatch.IsRunning)
            {
                // Restarts the timer and refreshes at once when the stopwatch was stopped.
                _stopwatch.Restart();
                Refresh();
            }
            else if (_stopwatch.Elapsed.TotalMilliseconds > 500)
            {
                // Refreshes, then restarts, so the interval is measured from this update.
                Refresh();
                _stopwatch.Restart();
            }

            eyeIcon.sprite = canBeHidden && _isHidden ? hiddenSprite : visibleSprite;
        }

        void Refresh()
        {
            if (!StaticVR.IsStarted())
            {
                label.text = Localization.GetTranslation(term_notStarted, null);
                return;
            }

            float weight = StaticVR.GetWeight();
            string unit = PatientManager.Settings.CommonSettings.Singleton.localization.unitSystem == "metric" ? "kg" : "lbs";
            // Converts at 2.20462 lbs per kg; with one decimal, 70 kg shows "154.3".
            float displayedWeight = PatientManager.Settings.CommonSettings.Singleton.localization.unitSystem == "metric" ? weight : weight * 2.20462f;

            string poids = displayedWeight.ToString("F1");
            // The hidden check is repeated here because Start also calls Refresh.
            label.text = canBeHidden && _isHidden ? Localization.GetTranslation(term_hidden, null) : Localization.GetTranslation(term, new Dictionary<string, object>
            {
                {"poids", poids },
                {"unit", unit }
            });
        }

        public void ToggleHidden()
        {
            _isHidden = !_isHidden;
        }

        public void Tare()
        {
            StaticVR.Tare();
        }
    }
}
