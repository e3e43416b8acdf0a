using QlmLicenseLib;

namespace Solvira.Tools.LicenseManager.QLM
{
    /// <summary>
    /// Asks the licence library whether a product's key, stored in its license file, is valid.
    /// </summary>
    public static class QLMLicenseChecker
    {
        public class LicenseInformations
        {
            public int productID;
            public string productName;
            public int productMajorVersion;
            public int productMinorVersion;
            public string persistanceKey;
            public string publicKey;
            public bool useOldLicenseSystem;
            public string xmlFilePath;
        }

        public static bool Check(LicenseInformations informations, out string message)
        {
            var license = new QlmLicense();
            license.DefineProduct(informations.productID, informations.productName, informations.productMajorVersion,
                informations.productMinorVersion, informations.publicKey, informations.persistanceKey);
            return license.ValidateLicenseAtStartup(informations.xmlFilePath, informations.useOldLicenseSystem, out message);
        }
    }
}
