/*
 * Updates the three device state cards and their blocks every frame. Each card shows whether its
 * device is used, plus its connection and start state. GetStateOf reads the static _enabledBlock_*
 * flags, but these are computed only at the end of Refresh. As a result, a card's state is based
 * on the block flags of the previous call. The emergency-stop block follows the two moving
 * platforms.
 */
using UnityEngine;

namespace Solvira.Device.External.UI
{
    public class UIDevicePlatforms_MainPanelContent : MonoBehaviour
    {
        public UIDeviceState state_forceplate;
        public UIDeviceState state_dynamicPlatform;
        public UIDeviceState state_surgePlatform;

        /// <summary>
        /// Static, so all instances share them, and internal, so other classes in the assembly can
        /// read them. They start true, so the first Refresh reports real states instead of None.
        /// </summary>
        internal static bool _enabledBlock_forceplate = true;
        internal static bool _enabledBlock_dynamicPlatform = true;
        internal static bool _enabledBlock_surgePlatform = true;

        public GameObject block_forceplate;
        public GameObject block_dynamicPlatform;
        public GameObject block_surgePlatform;
        public GameObject block_emergencyStop;

        void Start()
        {
            // Start runs Refresh, so cards and blocks get values before the first Update.
            Refresh();
        }

        void Update()
        {
            Refresh();
        }

        public void Refresh()
        {
            // Returns None when the block is off. Otherwise being started wins over connection:
            // enabled and started gives Started even if not connected, and enabled and stopped
            // gives Connected or Disconnected.
            UIDeviceState.StateIndex GetStateOf(bool enbaled, bool isConnected, bool isStarted)
            {
                if (enbaled)
                {
                    if (!isStarted)
                    {
                        if (!isConnected)
                            return UIDeviceState.StateIndex.Disconnected;
                        else
                            return UIDeviceState.StateIndex.Connected;
                    }
                    else
                        return UIDeviceState.StateIndex.Started;
                }
                else
                    return UIDeviceState.StateIndex.None;
            }

            // The card is visible for any usage except Disabled.
            state_forceplate.gameObject.SetActive(ExternalDeviceManager.StaticVR != Platform.Usage.Disabled);
            // get force plate state
            UIDeviceState.StateIndex stateForceplate = GetStateOf(_enabledBlock_forceplate, StaticVR.IsConnected(), StaticVR.IsStarted());
            // SetState ignores a repeat of the current index, so calling it every frame only
            // changes visuals on a new state.
            state_forceplate.SetState(stateForceplate);
            state_forceplate.SetUsageLabel(ExternalDeviceManager.StaticVR);

            state_dynamicPlatform.gameObject.SetActive(ExternalDeviceManager.MotionVR != Platform.Usage.Disabled);
            // get dynamic platform
            UIDeviceState.StateIndex stateDynamicPlatform = GetStateOf(_enabledBlock_dynamicPlatform, MotionVR.IsConnected(), MotionVR.IsStarted());
            state_dynamicPlatform.SetState(stateDynamicPlatform);
            state_dynamicPlatform.SetUsageLabel(ExternalDeviceManager.MotionVR);

            state_surgePlatform.gameObject.SetActive(ExternalDeviceManager.MotionVRPlus != Platform.Usage.Disabled);
            // get surge platform
            UIDeviceState.StateIndex stateSurgePlatform = GetStateOf(_enabledBlock_surgePlatform, MotionVRPlus.IsConnected(), MotionVRPlus.IsStarted());
            state_surgePlatform.SetState(stateSurgePlatform);
            state_surgePlatform.SetUsageLabel(ExternalDeviceManager.MotionVRPlus);

            // activate/deactivate blocks
            _enabledBlock_forceplate = ExternalDeviceManager.StaticVR == Platform.Usage.Required || ExternalDeviceManager.StaticVR == Platform.Usage.Optionnal && StaticVR.IsConnected();
            _enabledBlock_dynamicPlatform = ExternalDeviceManager.MotionVR == Platform.Usage.Required || ExternalDeviceManager.MotionVR == Platform.Usage.Optionnal && MotionVR.IsConnected();
            _enabledBlock_surgePlatform = ExternalDeviceManager.MotionVRPlus == Platform.Usage.Required || ExternalDeviceManager.MotionVRPlus == Platform.Usage.Optionnal && MotionVRPlus.IsConnected();

            block_forceplate.SetActive(_enabledBlock_forceplate);
            block_dynamicPlatform.SetActive(_enabledBlock_dynamicPlatform);
            block_surgePlatform.SetActive(_enabledBlock_surgePlatform);
            // The emergency stop applies to the two moving platforms, not to the force plate.
            block_emergencyStop.SetActive(_enabledBlock_dynamicPlatform || _enabledBlock_surgePlatform);
        }
    }
}
