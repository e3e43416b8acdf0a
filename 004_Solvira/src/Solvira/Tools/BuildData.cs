/*
 * Holds a project's build and license settings for serialization, plus a helper that picks a
 * project from the command line. BuildData keeps per-machine folders and per-version changelogs in
 * list-backed dictionaries whose indexers add a missing key when it is read, and it exports the
 * changelogs as JSON text. LicenseData keeps the feature switches of its license key, realigns
 * them with the default list when their count differs, and turns the active ones and the key
 * records into the QLM types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solvira.Tools
{
    public static class BuildSelector
    {
        /// <summary>
        /// Reads the project index from the argument two places after -executeMethod; the argument
        /// in between is the method name. With "-executeMethod
        /// Solvira.Tools.BuildSelector.SelectProject 2", project 2 is selected. Without enough
        /// arguments nothing happens, and an index out of range is only logged.
        /// </summary>
        public static void SelectProject()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            int index = args.ToList().IndexOf("-executeMethod");
            // index > 0 skips args[0], the executable's name, and also rules out -1 for a missing
            // flag; index + 2 < args.Length makes sure the index argument exists.
            if (index > 0 && index + 2 < args.Length)
            {
                try
                {
                    // int.Parse throws on text that is not an integer; the catch below logs the
                    // message instead of letting the exception propagate.
                    int targetIndex = int.Parse(args[index + 2]);
                    if (targetIndex >= 0 && targetIndex < Projects.Instance.projects.Count)
                    {
                        Projects.SelectProject(targetIndex);
                        Debug.Log(string.Format("Project selected ({0})", targetIndex));
                    }
                    else Debug.Log(string.Format("Can't select project ({0}) out of range !", targetIndex));
                }
                catch (Exception error)
                {
                    Debug.Log("Error: " + error.Message);
                }
            }
        }
    }
    [Serializable]
    public class BuildData
    {
        public string solviraDataPath = "SolviraData";
        /// <summary>
        /// Resolves to an SolviraData folder beside Assets, regardless of solviraDataPath.
        /// </summary>
        public string AbsoluteSolviraDataPath => new System.IO.DirectoryInfo(Application.dataPath + "/../SolviraData").FullName;
        public StringDictionary buildFolders = new StringDictionary();
        /// <summary>
        /// Per-machine value keyed by SystemInfo.deviceName. A null or empty entry is replaced by
        /// the Build folder beside Assets and stored, so the first read on a new machine records
        /// the default.
        /// </summary>
        public string BuildFolder
        {
            get{
                if (string.IsNullOrEmpty(buildFolders[SystemInfo.deviceName])) buildFolders[SystemInfo.deviceName] = new System.IO.DirectoryInfo(Application.dataPath + "/../Build").FullName;
                return buildFolders[SystemInfo.deviceName];
            }
            set => buildFolders[SystemInfo.deviceName] = value;
        }
        public string applicationName;
        public Vector3Int version;
        /// <summary>
        /// Joins the three parts with dots, e.g. (1, 4, 0) gives "1.4.0".
        /// </summary>
        public string Version => version.x + "." + version.y + "." + version.z;
        public Sprite icon;
        public string UDI;
        public string moduleID;
        public Vector3Int compatibility;
        public string Compatibility => compatibility.x + "." + compatibility.y + "." + compatibility.z;
        public bool generateAnInstaller = true;
        public StringDictionary setupFolders = new StringDictionary();
        /// <summary>
        /// Same per-machine scheme as BuildFolder, with the desktop folder as the default.
        /// </summary>
        public string SetupFolder
        {
            get {
                if (string.IsNullOrEmpty(setupFolders[SystemInfo.deviceName])) setupFolders[SystemInfo.deviceName] = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                return setupFolders[SystemInfo.deviceName];
            }
            set => setupFolders[SystemInfo.deviceName] = value;
        }
        public string appID;
        public ChangeLogDictionary changelogs = new ChangeLogDictionary();
        /// <summary>
        /// Both indexers create what is missing. Reading an unknown version or language adds
        /// entries and returns null for the language. SetChangelogs on an unknown version starts
        /// from a changelog holding empty fr and en texts.
        /// </summary>
        public string GetChangelogs(string version, string language) => changelogs[version].changes.translations[language];
        public void SetChangelogs(string version, string language, string value) => changelogs[version].changes.translations[language] = value;

        [Serializable]
        public class StringDictionary
        {
            /// <summary>
            /// Linear search on the key; the first matching element wins.
            /// </summary>
            public string this[string key]
            {
                // Reading a missing key adds an element with a null value, so even a read changes
                // elements; in a changelog, that entry makes Valid false.
                get
                {
                    Element element = elements.Find(x => x.key == key);
                    if (element == null)
                    {
                        element = new Element() { key = key, value = null };
                        elements.Add(element);
                    }
                    return element.value;
                }
                // Adds the key when it is missing, else overwrites the first match, so keys stay
                // unique through this indexer.
                set
                {
                    Element element = elements.Find(x => x.key == key);
                    if (element == null)
                    {
                        element = new Element() { key = key, value = value };
                        elements.Add(element);
                    }
                    element.value = value;
                }
            }
            public List<Element> elements = new List<Element>();
            [Serializable]
            public class Element
            {
                public string key;
                public string value;
            }
            /// <summary>
            /// Keeps the order of elements, which the changelog JSON follows.
            /// </summary>
            internal List<KeyValuePair<string, string>> ToList()
            {
                return elements.Select(x => new KeyValuePair<string, string>(x.key, x.value)).ToList();
            }
        }

        [Serializable]
        public class ChangeLogDictionary
        {
            /// <summary>
            /// Works like StringDictionary's indexer, keyed by version: reading a missing version
            /// adds a new ChangeLog with empty fr and en texts.
            /// </summary>
            public ChangeLog this[string key]
            {
                get
                {
                    Element element = elements.Find(x => x.version == key);
                    if(element == null)
                    {
                        element = new Element() { version = key, changelog = new ChangeLog() };
                        elements.Add(element);
                    }
                    return element.changelog;
                }
                set
                {
                    Element element = elements.Find(x => x.version == key);
                    if(element == null)
                    {
                        element = new Element() { version = key, changelog = value };
                        elements.Add(element);
                    }
                    element.changelog = value;
                }
            }

            /// <summary>
            /// Exports every version as "version":{"ID":version,"changes":{"translations":{...}}}
            /// inside one object, each changelog first passed through ConvertToGPv3 with its
            /// version as ID.
            /// </summary>
            public string ConvertToJSON()
            {
                Dictionary<string, ChangeLog> gpv3Changelogs = new Dictionary<string, ChangeLog>();
                foreach(Element element in elements){
                    // Dictionary.Add throws ArgumentException if two elements share a version; the
                    // indexer never creates such a pair, but a direct edit of elements can.
                    gpv3Changelogs.Add(element.version, element.changelog.ConvertToGPv3(element.version));
                }
                // Pairs are joined with a comma and a line break, between braces; no elements give
                // "{" and "}" with two line breaks between them.
                return "{\n" + string.Join(",\n", gpv3Changelogs.ToList().Select(pair => "\"" + pair.Key + "\":" + pair.Value.ConvertToJSON()).ToList()) + "\n}";
            }
            public List<Element> elements = new List<Element>();

            [Serializable]
            public class Element
            {
                public string version;
                public ChangeLog changelog;
            }
        }

        [Serializable]
        public class ChangeLog
        {
            public string ID = "";
            public Changes changes = new Changes();

            public ChangeLog()
            {
                changes = new Changes();
            }

            [Serializable]
            public class Changes
            {
                public StringDictionary translations = new StringDictionary();
                /// <summary>
                /// Seeds fr and en with empty texts, so a new changelog is not Valid until both are
                /// written.
                /// </summary>
                public Changes()
                {
                    translations = new StringDictionary();
                    translations["fr"] = "";
                    translations["en"] = "";
                }

                /// <summary>
                /// Languages follow the order of elements, so fr and en come first for a changelog
                /// built by the constructor.
                /// </summary>
                internal string ConvertToJSON()
                {
                    // The values are written as escaped JSON strings.
                    return "{\"translations\":{" + string.Join(",", translations.ToList().Select(x => "\"" + x.Key + "\":" + Newtonsoft.Json.JsonConvert.ToString(x.Value)).ToList())+"}}";
                }
            }

            /// <summary>
            /// True only when every translation is non-empty; a changelog with no translations at
            /// all counts as valid.
            /// </summary>
            public bool Valid
            {
                get
                {
                    foreach(StringDictionary.Element element in changes.translations.elements)
                    {
                        if (string.IsNullOrEmpty(element.value)) return false;
                    }
                    return true;
                }
            }

            internal ChangeLog ConvertToGPv3(string ID)
            {
                // Copies of the elements, so the stored texts are left as they are.
                ChangeLog output = new ChangeLog() { changes = new ChangeLog.Changes() { translations = new StringDictionary() { elements = this.changes.translations.elements.Select(x => new StringDictionary.Element() { key = x.key, value = x.value }).ToList() } }, ID = ID };
                foreach(BuildData.StringDictionary.Element element in output.changes.translations.elements)
                {
                    // Collapses double newlines first, then doubles every newline, so "a\n\nb" and
                    // "a\nb" both become "a\n\nb". A text never set (null) is exported empty.
                    element.value = (element.value ?? "").Replace("\n\n", "\n").Replace("\n", "\n\n");
                }
                return output;
            }

            internal string ConvertToJSON()
            {
                return "{\"ID\":\"" + this.ID + "\",\"changes\":" + changes.ConvertToJSON() + "}";
            }
        }
    }
    [Serializable]
    public class LicenseData
    {
        public bool useSolviraLicenseKey = true;
        public List<SolviraLicenseKeyFeature> solviraLicenseKeyFeatures = new List<SolviraLicenseKeyFeature>();

        /// <summary>
        /// Starts from a fresh default list, so every feature is inactive.
        /// </summary>
        public LicenseData()
        {
            solviraLicenseKeyFeatures = Default_SolviraLicenseKeyFeatures;
        }

        /// <summary>
        /// When the stored list's count differs from the default one, the list is rebuilt from the
        /// defaults. Each feature keeps the active flag of the first stored entry with the same
        /// major and minor, or false if there is none. A list of equal count is returned as stored,
        /// whatever its entries.
        /// </summary>
        public List<SolviraLicenseKeyFeature> SolviraLicenseKeyFeatures
        {
            get
            {

                // Example: 10 stored entries with [US] Physio (2, 2) active, against 16 defaults,
                // give 16 entries with only (2, 2) active.
                if (solviraLicenseKeyFeatures.Count != Default_SolviraLicenseKeyFeatures.Count)
                {
                    List<SolviraLicenseKeyFeature> l = Default_SolviraLicenseKeyFeatures;
                    foreach (SolviraLicenseKeyFeature feature in l)
                    {
                        feature.active = solviraLicenseKeyFeatures.Find(x => x.major == feature.major && x.minor == feature.minor)?.active ?? false;
                    }
                    solviraLicenseKeyFeatures = l;
                }
                return solviraLicenseKeyFeatures;
            }
            set
            {
                solviraLicenseKeyFeatures = value;
            }
        }

        public LicenseKeyData otherLicenseKey;
        
        /// <summary>
        /// Built anew on each read, so changing the returned entries does not affect later reads.
        /// Major is the product number noted beside each group, and minor a power of two within it.
        /// </summary>
        public List<SolviraLicenseKeyFeature> Default_SolviraLicenseKeyFeatures
        {
            get
            {
                List<SolviraLicenseKeyFeature> output = new List<SolviraLicenseKeyFeature>();
                output.Add(new SolviraLicenseKeyFeature("[FR] Starter", 0, 1)); // product 0
                output.Add(new SolviraLicenseKeyFeature("[FR] Advanced", 0, 2));
                output.Add(new SolviraLicenseKeyFeature("[FR] Elite", 0, 4));

                output.Add(new SolviraLicenseKeyFeature("[World] Balance", 1, 1)); // product 1
                output.Add(new SolviraLicenseKeyFeature("[World] Physio", 1, 2));

                output.Add(new SolviraLicenseKeyFeature("[US] Balance", 2, 1)); // product 2
                output.Add(new SolviraLicenseKeyFeature("[US] Physio", 2, 2));
                output.Add(new SolviraLicenseKeyFeature("[US] Fyzical", 2, 4));

                // product 3
                output.Add(new SolviraLicenseKeyFeature("[Pack] PsychoVR", 3, 1 << 0));
                output.Add(new SolviraLicenseKeyFeature("[Pack] StaticVR", 3, 1 << 1));
                output.Add(new SolviraLicenseKeyFeature("[Pack] MotionVR", 3, 1 << 2));
                output.Add(new SolviraLicenseKeyFeature("[Pack] MotionVR+", 3, 1 << 6));
                output.Add(new SolviraLicenseKeyFeature("[Pack] CinetoVR", 3, 1 << 3));
                output.Add(new SolviraLicenseKeyFeature("[Pack] AVD", 3, 1 << 4));
                output.Add(new SolviraLicenseKeyFeature("[Pack] VOR", 3, 1 << 5));
                output.Add(new SolviraLicenseKeyFeature("[Pack] Eye tracking", 3, 1 << 6));
                return output;
            }
        }

        public List<LicenseKeyData> subLicenseKeys = new List<LicenseKeyData>();

        /// <summary>
        /// Goes through the SolviraLicenseKeyFeatures property, so the list is realigned with the
        /// defaults before the active features are copied; inactive ones are left out.
        /// </summary>
        public List<Solvira.Tools.LicenseManager.QLM.QLMFeatures.QLMFeature> GetQLMFeatures()
        {
            List< Solvira.Tools.LicenseManager.QLM.QLMFeatures.QLMFeature> output = new List< Solvira.Tools.LicenseManager.QLM.QLMFeatures.QLMFeature>();
            foreach(SolviraLicenseKeyFeature feature in SolviraLicenseKeyFeatures)
            {
                if(feature.active) output.Add(new Solvira.Tools.LicenseManager.QLM.QLMFeatures.QLMFeature(feature.major, feature.minor, feature.name));
            }
            return output;
        }
        [Serializable]
        public class LicenseKeyData
        {
            public int ID;
            public string productName;
            public int majorVersion = 1;
            public int minorVersion;
            public string persistantKey;
            public string publicKey;
            public bool OldQLMSystem;
            public string xmlFile;

            /// <summary>
            /// This and RVRLicenseKey return a new record on each read, so changing its fields does
            /// not change what the next read gives.
            /// </summary>
            public static LicenseKeyData SolviraLicenseKey
            {
                get
                {
                    return new LicenseKeyData()
                    {
                        ID = 42,
                        productName = "SolviraLicenseKey",
                        majorVersion = 1,
                        minorVersion = 0,
                        persistantKey = "{00000000-0000-0000-0000-000000000001}",
                        publicKey = "<QLM_PUBLIC_KEY_1>",
                        OldQLMSystem = false,
                        xmlFile = "SolviraLicenseKey 1.0.lw.xml",
                    };
                }
            }
            public static LicenseKeyData RVRLicenseKey
            {
                get
                {
                    return new LicenseKeyData()
                    {
                        ID = 1,
                        productName = "RVR",
                        majorVersion = 1,
                        minorVersion = 0,
                        publicKey = "<QLM_PUBLIC_KEY_2>",
                        persistantKey = "{00000000-0000-0000-0000-000000000002}",
                        OldQLMSystem = true,
                        xmlFile = "RVR 1.0.lw.xml",
                    };
                }
            }
            /// <summary>
            /// Copies the fields one to one into the checker's LicenseInformations.
            /// </summary>
            public Solvira.Tools.LicenseManager.QLM.QLMLicenseChecker.LicenseInformations ToQLMFormat()
            {
                return new Solvira.Tools.LicenseManager.QLM.QLMLicenseChecker.LicenseInformations
                {
                    productID = ID,
                    productName = productName,
                    productMajorVersion = majorVersion,
                    productMinorVersion = minorVersion,
                    persistanceKey = persistantKey,
                    publicKey = publicKey,
                    useOldLicenseSystem = OldQLMSystem,
                    xmlFilePath = xmlFile,
                };
            }
        }
    
        [Serializable]
        public class SolviraLicenseKeyFeature
        {
            public string name;
            public bool active;
            public int major;
            public int minor;
            /// <summary>
            /// active defaults to false, which is how the default list leaves every feature.
            /// </summary>
            public SolviraLicenseKeyFeature(string name, int major, int minor, bool active = false)
            {
                this.name = name;
                this.active = active;
                this.major = major;
                this.minor = minor;
            }
        }
    }
}
