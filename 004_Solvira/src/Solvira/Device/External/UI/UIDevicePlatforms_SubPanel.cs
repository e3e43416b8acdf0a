/*
 * Shows the sub panel only when the package allows it and the force plate or dynamic platform
 * usage isn't Disabled. Surge usage is not considered, unlike the main panel. Start hides it until
 * the first Update.
 */
using UnityEngine;
using Solvira.Tools;

namespace Solvira.Device.External.UI
{
    public class UIDevicePlatforms_SubPanel : MonoBehaviour
    {
        public GameObject subPanel;

        void Start()
        {
            subPanel.SetActive(false);
        }

        void Update()
        {
            bool enabled_force = Platform.Usage.Disabled != Projects.GetProject().packageData.forceMesurementPlatform_usage;
            bool enabled_dynam = Platform.Usage.Disabled != Projects.GetProject().packageData.dynamicPlatform_usage;
            bool enabled = (Projects.GetProject().packageData.platforms_AllowSubPanel) && (enabled_force || enabled_dynam);
            subPanel.SetActive(enabled);
        }
    }
}
