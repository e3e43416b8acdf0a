// Stand-in for the licence library that the project's licence wrapper asks. It is not the
// library: it keeps the product it is given and refuses every licence, whatever is stored or
// set. Nothing can make it accept.
namespace QlmLicenseLib
{
    public class QlmLicense
    {
        public int ProductID { get; private set; }
        public string ProductName { get; private set; }

        public void DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string publicKey, string persistenceKey)
        {
            ProductID = productID;
            ProductName = productName;
        }

        /// <summary>
        /// Always false: no licence key is valid here.
        /// </summary>
        public bool ValidateLicenseAtStartup(string licenseFile, bool oldLicenseSystem, out string errorMessage)
        {
            errorMessage = $"No valid licence key for {ProductName} ({ProductID}).";
            return false;
        }
    }
}
