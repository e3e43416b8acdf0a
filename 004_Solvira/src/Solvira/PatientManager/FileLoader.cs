/*
 * Loads and saves the program's settings, translation tokens and data dictionaries. Each of the
 * three settings kinds is taken first from a JSON command-line argument, then from an encrypted
 * file, then optionally from a new default, and is stored in that settings type's Singleton. Files
 * are written through ExportSerializable's .tmp/.old rotation and read back by ImportSerializable,
 * which falls back to those same backups. A strict parse that fails on a serialization error drops
 * to a partial load reported as INCOMPLETE, and the caller then rewrites the file. Translation,
 * parameter and result loads each cache one result keyed by file path and last write time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Solvira.PatientManager.Settings;
using Solvira.Tools;

namespace Solvira.PatientManager
{
    public class FileLoader
    {
        /// <summary>
        /// Each read builds the path and creates the directory when missing, so callers can write
        /// into it directly.
        /// </summary>
        public static string SolviraLocalFolder { get => CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Solvira/SolviraGPv3"); }
        /// <summary>
        /// Low is appended with no separator, so it names a sibling of the local application data
        /// folder: a path ending in Local becomes one ending in LocalLow.
        /// </summary>
        private static string DefaultSolviraDataFolder { get => CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low/Solvira/SolviraData"); }
        /// <summary>
        /// A non-empty solviraData path in the local settings overrides the default, so local
        /// settings must be imported before this folder is used.
        /// </summary>
        public static string SolviraDataFolder { get => CreateDirectory((!string.IsNullOrEmpty(LocalSettings.Singleton?.paths?.solviraData)) ? LocalSettings.Singleton?.paths?.solviraData : DefaultSolviraDataFolder); }
        /// <summary>
        /// True when a gp.lock file sits in the parent folder of Unity's data path; the check runs
        /// on every read.
        /// </summary>
        public static bool IsStartedFromGPv2 { get => File.Exists(UnityEngine.Application.dataPath + "/../gp.lock"); }


        /// <summary>
        /// Makes deserialization strict: every object type without its own item-required setting
        /// gets Required.Always, so a JSON input that omits any member, or gives it null, throws
        /// JsonSerializationException. ImportFromFile catches exactly that exception to attempt a
        /// partial load.
        /// </summary>
        private class RequireObjectPropertiesContractResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);

                // Only the Default value is replaced, so an item-required setting declared on the
                // type itself is kept.
                if (contract.ItemRequired == Required.Default)
                {
                    contract.ItemRequired = Required.Always;
                }

                return contract;
            }
        }

        /// <summary>
        /// SUCESS is a strict parse, INCOMPLETE is a partial parse through Unity's JsonUtility
        /// after the strict one failed, and ERROR means no object was produced.
        /// </summary>
        public enum ImportationResult
        {
            SUCESS, ERROR, INCOMPLETE
        }

        /// <summary>
        /// Tries the --localSettings argument, then local.settings in SolviraLocalFolder with its
        /// .tmp and .old backups, then, when createDefault is set, a new default that is also
        /// written to disk. Settings taken from the argument are not written back. Returns false
        /// only when every source fails and createDefault is false, and in that case the Singleton
        /// is left unchanged.
        /// </summary>
        public static bool ImportLocalSettings(bool createDefault = false)
        {
            /// Check --localSettings arg
            var args = Environment.GetCommandLineArgs().ToList();
            // IndexOf gives -1 when the flag is absent, so the index becomes 0 and the argument
            // branch is skipped. Example: for the arguments app, --localSettings, {...} the flag
            // is at 1 and the JSON is read from 2. If the flag is the last argument, args[index]
            // throws and the catch swallows the exception.
            int localSettingsArgIndex = args.IndexOf("--localSettings") + 1;
            if (localSettingsArgIndex > 0)
            {
                try
                {
                    var argumentJson = args[localSettingsArgIndex];
                    // The __TYPE__ tags written on export are stripped here because
                    // MissingMemberHandling.Error would reject them as unknown members.
                    // JObject.Parse also throws here for input that is not a JSON object.
                    argumentJson = IgnoreJSONProperties(argumentJson, new[] { "__TYPE__" });
                    var settings = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        ContractResolver = new RequireObjectPropertiesContractResolver()
                    };
                    var localargSetting = JsonConvert.DeserializeObject<LocalSettings>(argumentJson, settings);
                    // A JSON null literal deserializes to null, so loading falls through to the
                    // file.
                    if (localargSetting != null)
                    {
                        LocalSettings.Singleton = localargSetting;
                        return true;
                    }
                }
                catch (Exception) { }
            }
            // This line is also reached when no flag was given, in which case the logged index is
            // 0.
            SolviraPackageDebug.LogWarning("Can't parse received argument", "--localSettings " + localSettingsArgIndex);
            /// If not : check local file
            var localSettings = FileLoader.ImportSerializable<LocalSettings>(SolviraLocalFolder + "/local.settings", out var result);
            if (localSettings != null)
            {
                LocalSettings.Singleton = localSettings;
                // INCOMPLETE means the object came from the partial loader, so it is written back
                // at once in its current shape and later strict loads can succeed.
                if (result == ImportationResult.INCOMPLETE)
                {
                    FileLoader.ExportSerializable(LocalSettings.Singleton, SolviraLocalFolder + "/local.settings");
                }
                return true;
            }
            if (createDefault)
            {
                LocalSettings.Singleton = new LocalSettings();
                FileLoader.ExportSerializable(LocalSettings.Singleton, SolviraLocalFolder + "/local.settings");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same sequence as ImportLocalSettings, driven by --deviceSettings and devices.settings in
        /// SolviraLocalFolder.
        /// </summary>
        public static bool ImportDeviceSettings(bool createDefault = false)
        {
            /// Check --deviceSettings arg
            var args = Environment.GetCommandLineArgs().ToList();
            int deviceSettingsArgIndex = args.IndexOf("--deviceSettings") + 1;
            if (deviceSettingsArgIndex > 0)
            {
                try
                {
                    var argumentJson = args[deviceSettingsArgIndex];
                    argumentJson = IgnoreJSONProperties(argumentJson, new[] { "__TYPE__" });
                    var settings = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        ContractResolver = new RequireObjectPropertiesContractResolver()
                    };
                    var deviceArgSetting = JsonConvert.DeserializeObject<DeviceSettings>(argumentJson, settings);
                    if (deviceArgSetting != null)
                    {
                        DeviceSettings.Singleton = deviceArgSetting;
                        return true;
                    }
                }
                catch (Exception) { }
            }
            SolviraPackageDebug.LogWarning("Can't parse received argument", "--deviceSettings " + deviceSettingsArgIndex);
            /// If not : check local file
            var deviceSettings = FileLoader.ImportSerializable<DeviceSettings>(SolviraLocalFolder + "/devices.settings", out var result);
            if (deviceSettings != null)
            {
                DeviceSettings.Singleton = deviceSettings;
                if (result == ImportationResult.INCOMPLETE)
                {
                    FileLoader.ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
                }
                return true;
            }
            if (createDefault)
            {
                DeviceSettings.Singleton = new DeviceSettings();
                FileLoader.ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
                return true;
            }
            return false;
        }
        /// <summary>
        /// Writes the current device settings through the .tmp/.old rotation, and does nothing when
        /// none have been loaded or created.
        /// </summary>
        public static void SaveDeviceSettings()
        {
            if (DeviceSettings.Singleton != null)
            {
                FileLoader.ExportSerializable(DeviceSettings.Singleton, SolviraLocalFolder + "/devices.settings");
            }
        }

        /// <summary>
        /// Same order of sources, using --commonSettings. The file, its write-back and the default
        /// are in SolviraDataFolder.
        /// </summary>
        public static bool ImportCommonSettings(bool createDefault = false)
        {
            /// Check --commonSettings arg
            var args = Environment.GetCommandLineArgs().ToList();
            int commonSettingsArgIndex = args.IndexOf("--commonSettings") + 1;
            if (commonSettingsArgIndex > 0)
            {
                try
                {
                    var argumentJson = args[commonSettingsArgIndex];
                    argumentJson = IgnoreJSONProperties(argumentJson, new[] { "__TYPE__" });
                    var settings = new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Error,
                        ContractResolver = new RequireObjectPropertiesContractResolver()
                    };
                    var commonArgSetting = JsonConvert.DeserializeObject<CommonSettings>(argumentJson, settings);
                    if (commonArgSetting != null)
                    {
                        CommonSettings.Singleton = commonArgSetting;
                        return true;
                    }
                }
                catch (Exception) { }
            }
            SolviraPackageDebug.LogWarning("Can't parse received argument", "--commonSettings " + commonSettingsArgIndex);
            /// If not : check local file
            var commonSettings = FileLoader.ImportSerializable<CommonSettings>(SolviraDataFolder + "/common.settings", out var result);
            if (commonSettings != null)
            {
                CommonSettings.Singleton = commonSettings;
                if (result == ImportationResult.INCOMPLETE)
                {
                    FileLoader.ExportSerializable(CommonSettings.Singleton, SolviraDataFolder + "/common.settings");
                }
                return true;
            }
            if (createDefault)
            {
                CommonSettings.Singleton = new CommonSettings();
                FileLoader.ExportSerializable(CommonSettings.Singleton, SolviraDataFolder + "/common.settings");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Caches one translation file: the key is the file path plus its last write time, and the
        /// value is its token dictionary. Only the most recent language is held, so alternating
        /// between languages reparses each time.
        /// </summary>
        static (string, object) _translationFileData = (null, null);
        public static Dictionary<string, string> ImportTranslationFile(string languageKey, bool encryption = true)
        {
            string translationPath = Solvira.Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath + "/translations/";
            string filepath = translationPath + languageKey + ".js";

            FileInfo f = new FileInfo(filepath);
            // A new last write time changes the key and forces a reparse. A missing file still
            // gives a key, because FileInfo does not require the file to exist.
            string fileKey = filepath + "_" + f?.LastWriteTime.ToString();
            // A cache hit returns the same dictionary instance to every caller.
            if (_translationFileData.Item1 == fileKey)
                return _translationFileData.Item2 as Dictionary<string, string>;

            //Automatically remove all comments inside json
            if (!ImportTranslationTokens(filepath, out Dictionary<string, string> result, encryption))
            {
                UnityEngine.Debug.LogError("Unable to load translation file : " + filepath);
                // Falls back to en.js; if that also fails, result stays null.
                if (!ImportTranslationTokens(translationPath + "en.js", out result, encryption))
                {
                    UnityEngine.Debug.LogError("Unable to load default translation file : " + translationPath + "en.js");
                }
            }

            // The requested file's key is stored even when en.js supplied the tokens or both loads
            // failed, so that fallback or null keeps being returned for this language until its
            // file changes.
            _translationFileData = (fileKey, result);
            return result;
        }
        /// <summary>
        /// Line comments are removed before block comments. A "//" or "/*" inside a quoted value,
        /// such as in a URL, is no comment and is kept.
        /// </summary>
        internal static string removeComments(string message)
        {
            string result;
            // Line comments are removed together with their ending newline; for example, a//x\nb
            // becomes ab.
            result = removeMatches(message, "//", "\n");
            result = removeMatches(result, "/*", "*/");
            return result;
        }

        /// <summary>
        /// Repeatedly removes the first unquoted span that starts with from and runs through the
        /// next to, inclusive, until no unquoted from remains.
        /// </summary>
        internal static string removeMatches(string message, string from, string to)
        {
            string result = message;
            while (true)
            {
                int index = result.IndexOf(from);
                // An odd number of quotes before the match puts it inside a quoted value.
                while (index != -1 && result.Substring(0, index).Count(c => c == '"') % 2 == 1)
                    index = result.IndexOf(from, index + 1);
                if (index == -1)
                    return result;
                // indexend is the span length including to. When to is missing, IndexOf gives -1;
                // for a one-character to such as a newline, that makes indexend 0, so an
                // unterminated line comment is left in place and the method returns.
                int indexend = result.Substring(index).IndexOf(to) + to.Length;
                if (indexend < 1)
                    return result;
                result = result.Remove(index, indexend);
            }
        }
        /// <summary>
        /// Parses a translation file by hand rather than as JSON, so comments are tolerated. Each
        /// entry is a key up to the next colon and a value between the next two double quotes, so a
        /// key cannot contain a colon and a value cannot contain a double quote. Returns false with
        /// a null result for a missing file, a parse exception or too many iterations.
        /// </summary>
        static bool ImportTranslationTokens(string path, out Dictionary<string, string> result, bool encryption = true)
        {
            if (!File.Exists(path))
            {
                result = null;
                return false;
            }
            // Counts parsed entries; past 10000 the parse is abandoned, so a file with more
            // entries than that also fails.
            int i = 0;
            try
            {
                result = new Dictionary<string, string>();
                string translationFile = File.ReadAllText(path);
                translationFile = encryption ? Encryption.Decrypt(translationFile) : translationFile;

                var startTokenIndex = translationFile.IndexOf('{');
                var ednTokenIndex = translationFile.LastIndexOf('}');
                // Only the text between the first { and the last } is kept, so anything around the
                // object in the file is ignored.
                var temp = translationFile.Substring(startTokenIndex + 1, ednTokenIndex - startTokenIndex - 1);
                temp = removeComments(temp);
                // Line breaks are removed only after comment removal, because line comments are
                // found by searching up to their newline.
                temp = temp.Replace("\t", "");
                temp = temp.Replace("\n", "");
                temp = temp.Replace("\r", "");
                while (temp.Length > 0)
                {
                    i++;
                    if (i > 10000)
                    {
                        UnityEngine.Debug.Log("Can't parse translation file ! Infinte loop ! \n" + temp);
                        return false;
                    }
                    var titleEnd = temp.IndexOf(":");
                    if (titleEnd == -1) break;
                    var title = temp.Substring(0, titleEnd);
                    temp = temp.Substring(titleEnd + 1);
                    var dataStart = temp.IndexOf("\"");
                    // dataEnd is the index of the value's last character, one before the closing
                    // quote. Example: for temp = space, quote, h, i, quote, comma, dataStart is 1,
                    // the next quote is 2 characters after position 2, so dataEnd is 3 and the
                    // value is hi. A missing quote makes dataEnd fall below dataStart and ends the
                    // loop, while an empty value gives dataEnd equal to dataStart and an empty
                    // string.
                    var dataEnd = dataStart + temp.Substring(dataStart + 1).IndexOf("\"");
                    if (dataEnd == -1 || dataEnd - dataStart < 0) break;
                    var data = temp.Substring(dataStart + 1, dataEnd - dataStart);
                    // Keys lose surrounding spaces and quotes; values lose only surrounding
                    // spaces, since their quotes were never included.
                    while (title.StartsWith(" ") || title.StartsWith("\""))
                    {
                        title = title.Substring(1);
                    }
                    while (title.EndsWith(" ") || title.EndsWith("\""))
                    {
                        title = title.Substring(0, title.Length - 1);
                    }
                    while (data.StartsWith(" "))
                    {
                        data = data.Substring(1);
                    }
                    while (data.EndsWith(" "))
                    {
                        data = data.Substring(0, data.Length - 1);
                    }
                    // A repeated key keeps its last value.
                    if (result.ContainsKey(title))
                    {
                        result[title] = data;
                    }
                    else
                        result.Add(title, data);


                    // Skips past the comma after the closing quote. Example: with dataEnd 3 from
                    // the trace above, the comma is found at 5 and parsing resumes at 6. With no
                    // comma, as after the last entry, parsing resumes at the closing quote and the
                    // loop ends once no colon is left.
                    var commaPos = temp.Substring(dataEnd + 1).IndexOf(",") + dataEnd + 1;
                    if (commaPos == -1) break;
                    temp = temp.Substring(commaPos + 1);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Can't parse file " + path + ": " + e.Message);
                UnityEngine.Debug.LogException(e);
                result = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same caching scheme as translations; the field starts null, hence the
        /// null-conditional check.
        /// </summary>
        static Tuple<string, object> _parametersFileData = null;
        public static Dictionary<string, Parameter> ImportParametersFile()
        {
            string filepath = Solvira.Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath + "/params.json";

            FileInfo f = new FileInfo(filepath);
            string fileKey = filepath + "_" + f?.LastWriteTime.ToString();
            if (_parametersFileData?.Item1 == fileKey)
                return _parametersFileData.Item2 as Dictionary<string, Parameter>;

            // ImportDictionnary uses Json.NET's default settings rather than the strict ones and
            // catches nothing. A missing file gives null, which is then cached until the file's
            // write time changes.
            var ptDict = FileLoader.ImportDictionnary<string, Parameter>(filepath);
            _parametersFileData = new Tuple<string, object>(fileKey, ptDict);
            return ptDict;
        }

        static Tuple<string, object> _resultsFileData = null;
        public static Dictionary<string, Result> ImportResultsFile()
        {
            string filepath = Solvira.Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath + "/results.json";

            FileInfo f = new FileInfo(filepath);
            string fileKey = filepath + "_" + f?.LastWriteTime.ToString();
            if (_resultsFileData?.Item1 == fileKey)
                return _resultsFileData.Item2 as Dictionary<string, Result>;

            var ptDict = FileLoader.ImportDictionnary<string, Result>(filepath);

            _resultsFileData = new Tuple<string, object>(fileKey, ptDict);
            return ptDict;
        }

        /// <summary>
        /// Tries path, then path.tmp, then path.old, and returns the first that does not report
        /// ERROR together with its code. This order mirrors ExportSerializable, where .tmp holds
        /// the newest complete write and .old the previous file. A backup that loads is moved into
        /// place at path. Any unexpected exception yields ERROR and default(T).
        /// </summary>
        private static T ImportSerializable<T>(string path, out ImportationResult resultCode, bool encryption = true)
        {
            // Plain-text files are still read after this error is logged.
            if (!encryption)
            {
                UnityEngine.Debug.LogError("Encryption must be set to true before release !");
            }
            try
            {
                var importResult = FileLoader.ImportFromFile<T>(path, out var result, encryption);
                resultCode = importResult;
                if (importResult != FileLoader.ImportationResult.ERROR)
                {
                    return result;
                }
                resultCode = importResult = FileLoader.ImportFromFile<T>(path + ".tmp", out result, encryption);
                if (importResult != FileLoader.ImportationResult.ERROR)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        // A failed move is ignored: the loaded object is still returned and the
                        // backup stays under its own name.
                        File.Move(path + ".tmp", path);
                    }
                    catch (Exception) { }
                    UnityEngine.Debug.LogWarning("[FileLoader] File " + path + " imported from tmp file");
                    return result;
                }
                resultCode = importResult = FileLoader.ImportFromFile<T>(path + ".old", out result, encryption);
                if (importResult != FileLoader.ImportationResult.ERROR)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        File.Move(path + ".old", path);
                    }
                    catch (Exception) { }
                    UnityEngine.Debug.LogWarning("[FileLoader] File " + path + " imported from old file");
                    return result;
                }
            }
            catch (Exception) { }
            UnityEngine.Debug.LogWarning("Unabled to import file form " + path);
            resultCode = FileLoader.ImportationResult.ERROR;
            return default(T);
        }
        /// <summary>
        /// Reads the file, decrypts it, strips __TYPE__ tags and deserializes strictly. A missing
        /// file or any exception other than a serialization error gives ERROR. A
        /// JsonSerializationException, such as one for a missing or unknown member, triggers a
        /// second, lenient parse with Unity's JsonUtility that yields INCOMPLETE.
        /// </summary>
        private static FileLoader.ImportationResult ImportFromFile<T>(string path, out T result, bool encryption = true)
        {
            if (!encryption)
            {
                UnityEngine.Debug.LogError("Encryption must be set to true before release !");
            }
            // text is declared outside the try so the fallback can parse the already decrypted and
            // stripped JSON.
            string text = "";
            result = default(T);
            if (!File.Exists(path))
            {
                return ImportationResult.ERROR;
            }
            try
            {
                string fileContent = File.ReadAllText(path);
                text = IgnoreJSONProperties(encryption ? Encryption.Decrypt(fileContent) : fileContent, new[] { "__TYPE__" });
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Error,
                    ContractResolver = new RequireObjectPropertiesContractResolver()
                };
                result = JsonConvert.DeserializeObject<T>(text, settings);
                return FileLoader.ImportationResult.SUCESS;
            }
            catch (JsonSerializationException ex)
            {
                UnityEngine.Debug.LogError("Malformed JSON found : " + ex.Message);
                try
                {
                    // JsonUtility fills the members it can match and does not enforce the
                    // required-member or unknown-member rules of the strict parse.
                    result = UnityEngine.JsonUtility.FromJson<T>(text);
                    return FileLoader.ImportationResult.INCOMPLETE;
                }
                catch (Exception)
                {
                    UnityEngine.Debug.LogError("Unable to load a partial JSON file.");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            result = default(T);
            return FileLoader.ImportationResult.ERROR;
        }

        /// <summary>
        /// Used only for writing: it converts the root value to a JSON tree and tags every nested
        /// object with a __TYPE__ property holding a type name. CanConvert accepts every type.
        /// </summary>
        public class CustomGPv3Converter_ExportOnly : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                JsonSerializer serializer)
            {
                // Reading is unsupported; imports remove __TYPE__ with IgnoreJSONProperties
                // instead.
                throw new NotImplementedException();
            }


            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                JToken t = JToken.FromObject(value);

                // Only objects get tags; arrays and primitive values are written as they are.
                if (t.Type == JTokenType.Object)
                {
                    JObject o = (JObject)t;
                    o = AddTypeRecursively(o, value.GetType());
                    o.WriteTo(writer);
                }
                else
                {
                    t.WriteTo(writer);
                }
            }

            /// <summary>
            /// Tags children before their parent. Each property whose value is an object must be
            /// named after a public field of type, because that field's declared type supplies the
            /// child's tag. Objects inside arrays are not tagged.
            /// </summary>
            private JObject AddTypeRecursively(JObject jObject, Type type)
            {
                foreach (KeyValuePair<string, JToken> item in jObject)
                {
                    string key = item.Key;
                    JObject jt = item.Value as JObject;
                    if (jt != null)
                    {
                        jt = AddTypeRecursively(jt, type.GetField(key).FieldType);
                    }
                }

                // The tag is the short Type.Name without namespace and is placed first. It is
                // added after the loop, so the loop sees only the original properties. Nested tags
                // come from the declared field type, not from the runtime type of the value.
                jObject.AddFirst(new JProperty("__TYPE__", type.Name));
                return jObject;
            }
        }

        /// <summary>
        /// Writes JSON with __TYPE__ tags, encrypted by default, through a rotation that keeps a
        /// complete copy on disk while it runs. Stale .old and .tmp files are removed, the new text
        /// goes to .tmp, the current file becomes .old, .tmp becomes the file, and .old is deleted.
        /// ImportSerializable reads those names in the matching order. Failures are only logged,
        /// never thrown.
        /// </summary>
        static void ExportSerializable(object serializable, string path, bool encryption = true)
        {
            if (!encryption)
            {
                UnityEngine.Debug.LogError("Encryption must be set to true before release !");
            }

            if (serializable == null)
            {
                UnityEngine.Debug.LogError("Can't export null as " + path);
                return;
            }

            try
            {
                // Leftovers from an interrupted export are cleared first, since File.Move fails
                // when the destination already exists.
                if (File.Exists(path + ".old"))
                    File.Delete(path + ".old");
                if (File.Exists(path + ".tmp"))
                    File.Delete(path + ".tmp");

                string text = JsonConvert.SerializeObject(serializable, Formatting.Indented, new CustomGPv3Converter_ExportOnly());
                File.WriteAllText(path + ".tmp", encryption ? Encryption.Encrypt(text) : text);

                // Until this move the previous file is untouched, so a failed write leaves it
                // readable.
                if (File.Exists(path))
                    File.Move(path, path + ".old");
                if (File.Exists(path + ".tmp"))
                    File.Move(path + ".tmp", path);
                if (File.Exists(path + ".old"))
                    File.Delete(path + ".old");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Can't export file as " + path + " : " + e.Message);
            }
        }

        /// <summary>
        /// Returns the path so property getters can create the directory and return it in one
        /// expression.
        /// </summary>
        static string CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// For a missing file, logs an error and returns null. Read, decryption and parse
        /// exceptions are not caught here and reach the caller.
        /// </summary>
        static Dictionary<TKey, TValue> ImportDictionnary<TKey, TValue>(string path, bool encryption = true)
        {
            if (!encryption)
            {
                UnityEngine.Debug.LogError("Encryption must be set to true before release !");
            }

            if (!File.Exists(path))
            {
                UnityEngine.Debug.LogError("Unable to load JSON file : " + path);
                return null;
            }

            string text = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(encryption ? Encryption.Decrypt(text) : text);
        }

        /// <summary>
        /// Parses json as an object, removes the named properties at every depth reachable through
        /// object values, and reserializes the result indented. Input that is not a JSON object
        /// makes JObject.Parse throw; both callers here run inside a try.
        /// </summary>
        static string IgnoreJSONProperties(string json, string[] ignoredNames)
        {
            JObject jObject = JObject.Parse(json);
            jObject = IgnoreJObjectProperties(jObject, ignoredNames);
            return jObject?.ToString() ?? "";
        }

        /// <summary>
        /// Removes the names at this level, then recurses only into properties whose value is
        /// itself an object, so objects inside arrays keep the named properties. Removing an absent
        /// name does nothing.
        /// </summary>
        static JObject IgnoreJObjectProperties(JObject jObject, string[] ignoredNames)
        {
            foreach (string name in ignoredNames)
            {
                jObject.Remove(name);
            }

            foreach (KeyValuePair<string, JToken> item in jObject)
            {
                JObject jt = item.Value as JObject;
                if (jt != null)
                {
                    jt = IgnoreJObjectProperties(jt, ignoredNames);
                }
            }
            return jObject;
        }
    }
}
