/*
 * Shows the main platforms panel only when the project package allows it and at least one device
 * usage isn't Disabled. The three usages checked are force plate, dynamic and surge. Start hides
 * the panel, and each Update decides again.
 */
using UnityEngine;
using Solvira.Tools;

namespace Solvira.Device.External.UI
{
    public class UIDevicePlatforms_MainPanel : MonoBehaviour
    {
        public GameObject mainPanel;

        void Start()
        {
            mainPanel.SetActive(false);
        }

        void Update()
        {
            bool enabled_force = Platform.Usage.Disabled != Projects.GetProject().packageData.forceMesurementPlatform_usage;
            bool enabled_dynam = Platform.Usage.Disabled != Projects.GetProject().packageData.dynamicPlatform_usage;
            bool enabled_surge = Platform.Usage.Disabled != Projects.GetProject().packageData.dynamicPlatform_surgeUsage;
            // Any one non-disabled usage is enough, but the package switch must also be on.
            bool enabled = Projects.GetProject().packageData.platforms_AllowMainPanel && (enabled_force || enabled_dynam || enabled_surge);
            mainPanel.SetActive(enabled);
        }
    }
}
