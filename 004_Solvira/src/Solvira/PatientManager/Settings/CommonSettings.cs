using System;
using Solvira.Utility;
using UnityEngine;

namespace Solvira.PatientManager.Settings
{
    /// <summary>
    /// Settings shared by every module of the platform (language, units, date format), stored in
    /// the SolviraData folder. One shared instance is reached through Singleton.
    /// </summary>
    [Serializable]
    public class CommonSettings
    {
        [NonSerialized] private static CommonSettings _singleton;
        public static CommonSettings Singleton
        {
            get
            {
                LoadFromFile();
                return _singleton;
            }
            set => _singleton = value;
        }

        public Localization localization;

        internal static void LoadFromFile()
        {
            if (_singleton == null)
            {
                // ImportCommonSettings(true) saves and keeps defaults when nothing can be read.
                FileLoader.ImportCommonSettings(true);
                SolviraPackageDebug.Log("Settings imported !", _singleton.localization.language, "CommonSettings");
            }
        }

        public CommonSettings()
        {
            localization = new Localization();
        }

        public static Language GetLanguage()
        {
            return EnumParser.Parse(Singleton?.localization?.language, Language.EN);
        }

        public static DateFormat GetDateFormat()
        {
            return EnumParser.Parse(Singleton?.localization?.dateFormat, DateFormat.DMY);
        }

        [Serializable]
        public class Localization
        {
            /// <summary>
            /// Code of the translation file, "fr" or "en".
            /// </summary>
            public string language = "en";
            /// <summary>
            /// "metric" or "imperial".
            /// </summary>
            public string unitSystem = "metric";
            public string dateFormat = "DMY";
        }
    }

    public enum Language
    {
        EN, FR
    }

    public enum DateFormat
    {
        DMY, MDY, YMD
    }
}
