/*
 * Links two option toggles to the dynamic platform's manual-control and flexible-mode switches.
 * Start attaches one listener per toggle that forwards user changes to ExternalDeviceManager or
 * MotionVR. Each frame, Update does three things: it shows each toggle only if the project package
 * allows that option, it collapses the panel height when neither toggle is shown, and it sets the
 * toggles from the platform's current state. The _prevent flag is raised while these writes
 * happen, so the listeners ignore every change the code makes itself and act only on clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Device.External.UI
{
    [ExecuteAlways]
    public class UIDeviceAdvancedControl : MonoBehaviour
    {
        public Toggle control_manual;
        public Toggle control_flexible;

        RectTransform _rectTransform;
        /// <summary>
        /// Starts true so a change raised before Start has finished wiring is ignored; Start lowers
        /// it as its last step.
        /// </summary>
        bool _prevent = true;
        void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            // Clears runtime listeners first, so only one listener of this kind stays attached.
            control_manual?.onValueChanged.RemoveAllListeners();
            control_manual?.onValueChanged.AddListener(value =>
            {
                if (_prevent)
                    return;
                if (value)
                    ExternalDeviceManager.EnableManualControl();
                else
                    ExternalDeviceManager.DisableManualControl();
            });

            control_flexible?.onValueChanged.RemoveAllListeners();
            control_flexible?.onValueChanged.AddListener(value =>
            {
                if (_prevent)
                    return;
                if (value)
                    MotionVR.EnableFlexibleMode(true);
                else
                    MotionVR.DisableFlexibleMode();
            });
            _prevent = false;
        }

        void Update()
        {
            // Setting isOn below raises onValueChanged; with the flag up the listeners return
            // without calling the platform.
            _prevent = true;
            control_manual?.gameObject.SetActive(Tools.Projects.GetProject().packageData.dynamicPlatform_allowManualControlOption);
            control_flexible?.gameObject.SetActive(Tools.Projects.GetProject().packageData.dynamicPlatform_allowFlexibleModeOption);

            if (_rectTransform != null)
            {
                // Counts visible toggles, e.g. one allowed and one not gives 1.
                int actives = (control_manual?.gameObject.activeSelf == true ? 1 : 0) + (control_flexible?.gameObject.activeSelf == true ? 1 : 0);
                // Keeps the width and sets the height to 32 when at least one toggle shows, or 0
                // to collapse the panel.
                _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, actives > 0 ? 32 : 0);
            }

            // Shows manual control as on only while the platform is started and manual control is
            // enabled.
            control_manual.isOn = MotionVR.IsStarted() && ExternalDeviceManager.IsManualControlEnabled();
            control_flexible.isOn = MotionVR.IsFlexibleModeEnabled();

            _prevent = false;
        }
    }
}
