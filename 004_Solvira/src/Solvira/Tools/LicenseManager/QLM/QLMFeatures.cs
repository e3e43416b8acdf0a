namespace Solvira.Tools.LicenseManager.QLM
{
    public static class QLMFeatures
    {
        /// <summary>
        /// A feature of a licence key: a bit flag (minor) within a feature set (major).
        /// </summary>
        public class QLMFeature
        {
            public int major;
            public int minor;
            public string name;

            public QLMFeature(int major, int minor, string name)
            {
                this.major = major;
                this.minor = minor;
                this.name = name;
            }
        }
    }
}
