// Stand-in for the licence library that the project's licence wrapper asks. It is not the
// library: it keeps the product it is given and refuses every licence, whatever is stored or
// set. Nothing can make it accept.
namespace QlmLicenseLib
{
    public class QlmLicense
    {
        private int m_ProductID;
        private string m_ProductName;

        public void DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string publicKey, string persistenceKey)
        {
            m_ProductID = productID;
            m_ProductName = productName;
        }

        /// <summary>
        /// Always false: no licence key is valid here.
        /// </summary>
        public bool ValidateLicenseAtStartup(string licenseFile, bool oldLicenseSystem, out string errorMessage)
        {
            errorMessage = $"No valid licence key for {m_ProductName} ({m_ProductID}).";
            return false;
        }
    }
}
