/*
 * Each frame, shows the force plate block when its usage isn't Disabled. It shows the dynamic
 * platform block only when that usage isn't Disabled and MotionVR is connected. Start hides both
 * until the first Update.
 */
using UnityEngine;

namespace Solvira.Device.External.UI
{
    public class UIDevicePlatforms_SubPanelContent : MonoBehaviour
    {
        public GameObject block_forceplate;
        public GameObject block_dynamicPlatform;

        void Start()
        {
            block_forceplate.SetActive(false);
            block_dynamicPlatform.SetActive(false);
        }

        void Update()
        {
            bool _enabledBlock_forceplate = Platform.Usage.Disabled != Tools.Projects.GetProject().packageData.forceMesurementPlatform_usage;
            bool _enabledBlock_dynamicPlatform = Platform.Usage.Disabled != Tools.Projects.GetProject().packageData.dynamicPlatform_usage && MotionVR.IsConnected();
            block_forceplate.SetActive(_enabledBlock_forceplate);
            block_dynamicPlatform.SetActive(_enabledBlock_dynamicPlatform);
        }
    }
}
