using System.Collections.Generic;
using UnityEngine;

namespace Solvira.Tools.LicenseManager.QLM
{
    /// <summary>
    /// Checks the project's licence keys when the program starts: the Solvira key when the project
    /// uses it, and the project's other key. With no valid key, it says so and quits.
    /// </summary>
    public class LicenseManager : MonoBehaviour
    {
        void Start()
        {
            var licenseData = Projects.GetProject().licenseData;
            var keys = new List<LicenseData.LicenseKeyData>();
            if (licenseData.useSolviraLicenseKey) keys.Add(LicenseData.LicenseKeyData.SolviraLicenseKey);
            if (licenseData.otherLicenseKey != null && licenseData.otherLicenseKey.ID >= 0) keys.Add(licenseData.otherLicenseKey);

            foreach (var key in keys)
            {
                if (QLMLicenseChecker.Check(key.ToQLMFormat(), out var message))
                {
                    SolviraPackageDebug.Log("Licence valid", key.productName, "LicenseManager");
                    return;
                }
                SolviraPackageDebug.LogWarning("Licence refused", message, "LicenseManager");
            }

            SolviraPackageDebug.LogError("No valid licence", "The application quits.", "LicenseManager");
            Application.Quit();
        }
    }
}
