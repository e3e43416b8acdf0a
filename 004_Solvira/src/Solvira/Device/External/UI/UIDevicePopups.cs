/*
 * Shows at most one device-issue popup per frame, chosen by priority, and sets the emergency popup
 * on its own. It activates the blocker whenever any child popup is open. While the tare-issue
 * popup is open, a stopwatch refreshes its weight text about every 500 ms. CloseApplication
 * releases the emergency stop before quitting.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Solvira.Utility.UI;

namespace Solvira.Device.External.UI
{
    public class UIDevicePopups : MonoBehaviour
    {
        public GameObject blocker;

        public GameObject popup_forceplate_issue;
        public GameObject popup_dynamicPlatform_issue;
        public GameObject popup_surgePlatform_issue;
        public GameObject popup_surgePlatform_initialization;
        public GameObject popup_tare_issue;
        public Text popup_tare_issue_weight;
        public GameObject popup_connection;
        public GameObject popup_emergency;

        Stopwatch _stopwatch = new Stopwatch();
        List<GameObject> _popupList = new List<GameObject>();

        void Start()
        {
            // Collects every direct child except the blocker, so the blocker check also covers
            // popups not held in fields.
            _popupList = new List<GameObject>();
            foreach (Transform child in transform)
                if (child.gameObject != blocker)
                    _popupList.Add(child.gameObject);
        }

        void Update()
        {
            // Starts the cycle when the popup is active and the stopwatch is idle. The stopwatch
            // stops after 500 ms, and the next frame restarts it with a fresh refresh.
            if (popup_tare_issue.activeSelf && !_stopwatch.IsRunning)
            {
                _stopwatch = Stopwatch.StartNew();
                RefreshWeight();
            }
            if (_stopwatch.IsRunning && _stopwatch.ElapsedMilliseconds > 500)
            {
                _stopwatch.Stop();
            }

            // -1 means no issue popup. The else-if order sets the priority, connection first and
            // weight last; surge not started (5) is checked before inconsistent weight (4). For
            // example, a required force plate and a required dynamic platform both disconnected
            // show only popup 1.
            int index = -1;
            // Casts the three usages to int so Mathf.Max can compare them. The connection popup
            // needs that maximum to equal Required.
            if (!ExternalDeviceCommunication._communicationEtablished && Mathf.Max((int)ExternalDeviceManager.StaticVR, (int)ExternalDeviceManager.MotionVR, (int)ExternalDeviceManager.MotionVRPlus) == (int)Platform.Usage.Required)
                index = 0;
            else if (ExternalDeviceManager.StaticVR == Platform.Usage.Required && !StaticVR.IsConnected())
                index = 1;
            else if (ExternalDeviceManager.MotionVR == Platform.Usage.Required && !MotionVR.IsConnected())
                index = 2;
            else if (ExternalDeviceManager.MotionVRPlus == Platform.Usage.Required && !MotionVRPlus.IsConnected())
                index = 3;
            else if (ExternalDeviceManager.MotionVRPlus == Platform.Usage.Required && !MotionVRPlus.GetData().started)
                index = 5;
            else if (StaticVR.IsStarted() && !StaticVR.HasConsistentWeight())
                index = 4;

            popup_connection.SetActive(index == 0);
            popup_forceplate_issue.SetActive(index == 1);
            popup_dynamicPlatform_issue.SetActive(index == 2);
            popup_surgePlatform_issue.SetActive(index == 3);
            popup_tare_issue.SetActive(index == 4);
            popup_surgePlatform_initialization.SetActive(index == 5);
            // Independent of index, so it can show alongside one issue popup.
            popup_emergency.SetActive(MotionVR.IsEmergencyStopEnabled());

            // Includes the emergency popup, since it is a child too.
            blocker.SetActive(_popupList.Any(g => g.activeSelf));
        }

        public void Tare()
        {
            StaticVR.Tare();
        }
        public void RefreshWeight()
        {
            float weight = StaticVR.GetWeight();
            // Any unit system other than "metric" shows pounds.
            string unit = PatientManager.Settings.CommonSettings.Singleton.localization.unitSystem == "metric" ? "kg" : "lbs";
            // Converts at 2.20462 lbs per kg, e.g. 70 kg shows as "154.32" with two decimals.
            float displayedWeight = PatientManager.Settings.CommonSettings.Singleton.localization.unitSystem == "metric" ? weight : weight * 2.20462f;

            string text = displayedWeight.ToString("F2");
            popup_tare_issue_weight.text = Localization.GetTranslation("device_forceplate_weight", new Dictionary<string, object>
                {
                    {"poids", text },
                    {"unit", unit }
                });
        }

        public void CloseApplication()
        {
            MotionVR.ReleaseEmergencyStop();
            Application.Quit();
        }
    }
}
