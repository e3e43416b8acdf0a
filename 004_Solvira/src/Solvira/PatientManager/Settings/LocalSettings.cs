using System;

namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Settings of this machine, stored in the local folder. One shared instance is reached
    /// through Singleton.
    /// </summary>
    [Serializable]
    public class LocalSettings
    {
        [NonSerialized] private static LocalSettings _singleton;
        public static LocalSettings Singleton
        {
            get
            {
                LoadFromFile();
                return _singleton;
            }
            set => _singleton = value;
        }

        public Paths paths;

        internal static void LoadFromFile()
        {
            if (_singleton == null)
            {
                FileLoader.ImportLocalSettings(true);
                SolviraPackageDebug.Log("Settings imported !", _singleton.paths.solviraData, "LocalSettings");
            }
        }

        public LocalSettings()
        {
            paths = new Paths();
        }

        [Serializable]
        public class Paths
        {
            /// <summary>
            /// Folder holding the common settings; empty for the default folder.
            /// </summary>
            public string solviraData = "";
        }
    }
}
