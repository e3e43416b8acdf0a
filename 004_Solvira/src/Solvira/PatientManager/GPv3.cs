/*
 * Holds a process-wide registry of session parameters, results and translated strings, loaded
 * through FileLoader and looked up by string key. Most public accessors first call Initialize,
 * which loads all three dictionaries on first use and reloads them when forced; outside play mode
 * the translation and key-listing calls force that reload. Typed getters and setters check that
 * the key exists, compare the requested type with the entry's type, reject null for value types,
 * and convert through System.Convert.ChangeType. Setters write into the stored Parameter or Result
 * objects and raise OnParameterValueChanged or OnResultValueChanged when the stored reference
 * changes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Solvira.PatientManager.Settings;

namespace Solvira.PatientManager
{
    public static class GPv3
    {

        /* ============================================================================ */
        /* ==================================  EVENTS  ================================ */
        /* ============================================================================ */

        public static Action<string> OnParameterValueChanged = null;
        /// <summary>
        /// Invoked with the result key after SetResultAsObject stores a different reference;
        /// assigning with = replaces any handler attached earlier, while += adds to it.
        /// </summary>
        public static Action<string> OnResultValueChanged = null;

        /* ============================================================================= */
        /* ==================================  TOOLS  ================================== */
        /* ============================================================================= */

        private static bool s_isInitialized = false;
        /// <summary>
        /// Each successful load assigns a new dictionary to this field, so a reference handed out
        /// by GetParametersConstraints stops reflecting it after a reload.
        /// </summary>
        private static Dictionary<string, Parameter> s_parameters = new Dictionary<string, Parameter>();
        /// <summary>
        /// Assigned a new dictionary on each successful load, the same way as s_parameters.
        /// </summary>
        private static Dictionary<string, Result> s_result = new Dictionary<string, Result>();
        /// <summary>
        /// Maps a term to its text in the language from CommonSettings; entries from the
        /// translation file take precedence over internal terms.
        /// </summary>
        private static Dictionary<string, string> s_translations = new Dictionary<string, string>();

        /* ================================================================================================================== */
        /* ==================================  SESSION PARAMETERS / RESULTS / TRANSLATIONS  ================================= */
        /* ================================================================================================================== */
        private static bool _isPlaying = false;
        /// <summary>
        /// Holds the DateTime.Now.Ticks value of the last load; a forced Initialize within the same
        /// tick does not reload.
        /// </summary>
        public static long lastInitTick = 0;

        /// <summary>
        /// Reads only the parameter dictionary, with the same steps as GetParameter, so a key that
        /// exists only as a result throws InvalidParameterException here.
        /// </summary>
        public static T GetValue<T>(string key)
        {
            Initialize();

            if (!ExistsAsParameter(key))
            {
                throw new InvalidParameterException("The key " + key + " doesn't exist.");
            }
            Type type = typeof(T);
            if (GetType(key) != type)
            {
                throw new InvalidTypeException(key + " can't be converted as " + type + " from " + GetType(key));
            }
            object value = GetParameterAsObject(key);
            // When T is object, the stored value is returned untouched, skipping both the null
            // check and the conversion.
            if (type == typeof(object))
            {
                return (dynamic)value;
            }

            // Null passes only for reference types and Nullable<>; for T = int, a null value
            // throws here rather than inside ChangeType.
            if (value == null && !IsNullable<T>())
            {
                throw new System.NullReferenceException("Value extracted from " + key + " is NULL and can't be converted to " + type);
            }

            // Example: a value stored as a long 5 and read as int goes through ChangeType to a
            // boxed int 5, which the dynamic cast unboxes to T.
            return (dynamic)Convert(value, type);
        }


        /// <summary>
        /// Any failure, such as a missing key, a type mismatch, null for a value type or a failed
        /// conversion, yields defaultValue and nothing is logged.
        /// </summary>
        public static T TryGetParameter<T>(string key, T defaultValue = default(T))
        {
            try
            {
                return GetParameter<T>(key);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Checks run in this order: load, key existence, type, then null; they throw
        /// InvalidParameterException, InvalidTypeException or NullReferenceException respectively.
        /// </summary>
        public static T GetParameter<T>(string key)
        {
            Initialize();

            if (!ExistsAsParameter(key))
            {
                throw new InvalidParameterException("The key " + key + " doesn't exist.");
            }
            Type type = typeof(T);
            if (GetType(key) != type)
            {
                throw new InvalidTypeException(key + " can't be converted as " + type + " from " + GetType(key));
            }
            object value = GetParameterAsObject(key);
            if (type == typeof(object))
            {
                return (dynamic)value;
            }

            if (value == null && !IsNullable<T>())
            {
                throw new System.NullReferenceException("Value extracted from " + key + " is NULL and can't be converted to " + type);
            }

            return (dynamic)Convert(value, type);
        }

        /// <summary>
        /// Swallows every exception from GetResult and returns defaultValue instead.
        /// </summary>
        public static T TryGetResult<T>(string key, T defaultValue = default(T))
        {
            try
            {
                return GetResult<T>(key);
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Mirrors GetParameter against the result dictionary, but GetType(key) looks at parameters
        /// first, so a key present in both dictionaries is typed from its parameter entry.
        /// </summary>
        public static T GetResult<T>(string key)
        {
            Initialize();

            if (!ExistsAsResult(key))
            {
                throw new InvalidParameterException("The key " + key + " doesn't exist.");
            }
            Type type = typeof(T);
            if (GetType(key) != type)
            {
                throw new InvalidTypeException(key + " can't be converted as " + type + " from " + GetType(key));
            }
            object value = GetResultAsObject(key);
            if (type == typeof(object))
            {
                return (dynamic)value;
            }

            if (value == null && !IsNullable<T>())
            {
                throw new System.NullReferenceException("Value extracted from " + key + " is NULL and can't be converted to " + type);
            }

            return (dynamic)Convert(value, type);
        }

        /// <summary>
        /// Type and null checks run before the lookup; when the key exists in both dictionaries,
        /// the parameter is written and the result is left alone.
        /// </summary>
        public static void SetValue<T>(string key, T value)
        {
            Initialize();

            Type type = typeof(T);
            if (GetType(key) != type)
            {
                throw new InvalidTypeException(key + " can't be converted as " + type + " from " + GetType(key));
            }
            if (value == null && !IsNullable<T>())
            {
                throw new System.NullReferenceException("Value extracted from " + key + " is NULL and can't be converted to " + type);
            }

            if (ExistsAsParameter(key))
            {
                SetParameterAsObject(key, value);
                return;
            }
            if (ExistsAsResult(key))
            {
                SetResultAsObject(key, value);
                return;
            }
            throw new InvalidParameterException("The key " + key + " doesn't exist.");
        }


        /// <summary>
        /// Failures are logged through Debug.LogException and swallowed, so the caller cannot tell
        /// whether the write happened.
        /// </summary>
        public static void TrySetParameter<T>(string key, T value)
        {
            try
            {
                SetParameter(key, value);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Unlike SetValue, existence is checked before type, so an unknown key gives
        /// InvalidParameterException without consulting GetType.
        /// </summary>
        public static void SetParameter<T>(string key, T value)
        {
            Initialize();

            Type type = typeof(T);
            if (!ExistsAsParameter(key))
            {
                throw new InvalidParameterException("The key " + key + " doesn't exist.");
            }
            // Compares T with the entry's own GetType(); the message calls GetType(key), which
            // resolves to this same parameter entry.
            if (type != s_parameters[key].GetType())
            {
                throw new InvalidTypeException(key + " can't be converted as " + type + " from " + GetType(key));
            }
            if (value == null && !IsNullable<T>())
            {
                throw new System.NullReferenceException("Value extracted from " + key + " is NULL and can't be converted to " + type);
            }

            SetParameterAsObject(key, value);
        }

        public static void TrySetResult<T>(string key, T value)
        {
            try
            {
                SetResult(key, value);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs the same checks, in the same order as SetParameter, against the result dictionary,
        /// then passes the value to SetResultAsObject, which may raise OnResultValueChanged.
        /// </summary>
        public static void SetResult<T>(string key, T value)
        {
            Initialize();

            Type type = typeof(T);
            if (!ExistsAsResult(key))
            {
                throw new InvalidParameterException("The key " + key + " doesn't exist.");
            }
            if (type != s_result[key].GetType())
            {
                throw new InvalidTypeException(key + " can't be converted as " + type + " from " + GetType(key));
            }
            if (value == null && !IsNullable<T>())
            {
                throw new System.NullReferenceException("Value extracted from " + key + " is NULL and can't be converted to " + type);
            }

            SetResultAsObject(key, value);
        }

        /// <summary>
        /// Reads the dictionaries as they stand without calling Initialize, so a name resolves only
        /// after an earlier call has loaded them. Resolution goes from display name to its
        /// translation, and an empty display name or empty translation falls back to the key
        /// itself.
        /// </summary>
        public static string GetName(string key)
        {
            string name;
            if (ExistsAsParameter(key))
            {
                name = s_parameters[key].displayName;
            }
            else if (ExistsAsResult(key))
            {
                name = s_result[key].displayName;
            }
            else
            {
                throw new InvalidParameterException("The key " + key + " doesn't exist.");
            }
            if (string.IsNullOrEmpty(name))
            {
                return key;
            }
            // Looks up the display name exactly, without the quote handling that GetExistingTerm
            // applies.
            if (s_translations.ContainsKey(name))
            {
                name = s_translations[name];
            }

            if (string.IsNullOrEmpty(name))
            {
                return key;
            }
            return name;

        }
        /// <summary>
        /// Tries the term as given, then without its surrounding double quotes, then with double
        /// quotes added, and returns the first form found as a translation key; returns null when
        /// none matches.
        /// </summary>
        private static string GetExistingTerm(string term)
        {
            if (s_translations.ContainsKey(term))
            {
                return term;
            }

            // Length > 2 keeps at least one character between the quotes, so a lone quote
            // character, which both starts and ends with a quote, is rejected here.
            if (term.StartsWith("\"") && term.EndsWith("\"") && term.Length > 2 && s_translations.ContainsKey(term.Substring(1, term.Length - 2))) // Just remove the quotes
            {
                return term.Substring(1, term.Length - 2);
            }
            if (s_translations.ContainsKey("\"" + term + "\"")) // Just add quotes
            {
                return "\"" + term + "\"";
            }
            return null;
        }
        /// <summary>
        /// Returns an empty string for a null term and the term unchanged when no translation
        /// exists.
        /// </summary>
        public static string GetTranslation(string term, params object[] variables)
        {
            if (term == null)
            {
                return "";
            }
            // The argument uses _isPlaying from the previous Initialize call, because it is
            // evaluated before Initialize updates the flag; outside play mode this reloads the
            // files whenever the tick has moved on.
            Initialize(!_isPlaying);
            string existingTerm = GetExistingTerm(term);
            if (existingTerm != null)
            {
                // Turns the two-character sequence of a backslash and n stored in the text into a
                // real line break.
                string translation = s_translations[existingTerm].Replace("\\n", "\n");
                for (int i = 0; i < variables.Length; i++)
                {
                    // Replaces positional placeholders, so text Score {0} with the variable 42
                    // becomes Score 42. Each variable must be non-null because ToString is called
                    // on it.
                    translation = translation.Replace("{" + i + "}", variables[i].ToString());
                }
                return translation;
            }

            return term;
        }
        /// <summary>
        /// Uses named double-brace placeholders instead of positions: text Hi {{who}} with who
        /// mapped to team becomes Hi team. Every dictionary value must be non-null because ToString
        /// is called on it.
        /// </summary>
        public static string GetTranslation(string term, Dictionary<string, object> variables)
        {
            if (term == null)
            {
                return "";
            }
            Initialize(!_isPlaying);
            string existingTerm = GetExistingTerm(term);
            if (existingTerm != null)
            {
                string translation = s_translations[existingTerm].Replace("\\n", "\n");
                foreach (var item in variables.Keys)
                {
                    translation = translation.Replace("{{" + item + "}}", variables[item].ToString());
                }

                return translation;
            }
            return term;
        }
        /// <summary>
        /// A parameter takes precedence over a result with the same key; like GetName, this does
        /// not call Initialize.
        /// </summary>
        public static Units GetUnit(string key)
        {
            if (ExistsAsParameter(key))
            {
                return s_parameters[key].GetUnit();
            }
            else if (ExistsAsResult(key))
            {
                return s_result[key].GetUnit();
            }

            throw new InvalidParameterException("The key " + key + " doesn't exist.");
        }

        /// <summary>
        /// Return TRUE if the parameter exist, FALSE otherwise.
        /// </summary>
        public static bool ExistsAsParameter(string parameterKey)
        {
            return s_parameters.ContainsKey(parameterKey);
        }
        /// <summary>
        /// Return TRUE if the result exist, FALSE otherwise.
        /// </summary>
        public static bool ExistsAsResult(string resultKey)
        {
            return s_result.ContainsKey(resultKey);
        }
        /// <summary>
        /// Returns a copy of the keys, so later loads or edits don't change the returned list.
        /// </summary>
        public static List<string> GetParameterKeys()
        {
            Initialize(!_isPlaying);
            return s_parameters.Keys.ToList();
        }
        public static List<string> GetResultKeys()
        {
            Initialize(!_isPlaying);
            return s_result.Keys.ToList();
        }
        public static List<string> GetTranslationTerms()
        {
            Initialize(!_isPlaying);
            return s_translations.Keys.ToList();
        }

        /// <summary>
        /// Writes each entry without any type or null check, unlike SetParameter. An unknown key is
        /// logged and skipped, the remaining entries are still applied, and each changed reference
        /// raises OnParameterValueChanged.
        /// </summary>
        public static void OnReceivedParameterValues(Dictionary<string, object> dictionary)
        {
            Initialize();
            foreach (var element in dictionary)
            {
                try
                {
                    SetParameterAsObject(element.Key, element.Value);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    continue;
                }
            }
        }
        /// <summary>
        /// Pairs the key with the current value, which may be null; no type conversion is applied.
        /// </summary>
        public static KeyValuePair<string, object> GetParameterTuple(string parameterKey)
        {
            Initialize();
            if (!ExistsAsParameter(parameterKey))
            {
                throw new InvalidParameterException("The key " + parameterKey + " doesn't exist.");
            }
            return new KeyValuePair<string, object>(parameterKey, s_parameters[parameterKey].value);
        }
        public static KeyValuePair<string, object> GetResultTuple(string resultKey)
        {
            Initialize();
            if (!ExistsAsResult(resultKey))
            {
                throw new InvalidParameterException("The key " + resultKey + " doesn't exist.");
            }
            return new KeyValuePair<string, object>(resultKey, s_result[resultKey].value);
        }
        /// <summary>
        /// Builds a new dictionary of key to current value; the source keys are unique, so Add
        /// cannot hit a duplicate.
        /// </summary>
        public static Dictionary<string, object> GetParameterTuples()
        {
            Initialize();
            IEnumerable<KeyValuePair<string, object>> tuples = s_parameters.ToList().Select(x => new KeyValuePair<string, object>(x.Key, x.Value.value));
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> r in tuples)
            {
                dict.Add(r.Key, r.Value);
            }
            return dict;
        }

        /// <summary>
        /// For a missing key the indexer throws, and the exception is turned into null; a returned
        /// Parameter is the live entry, so edits to it change the values GPv3 serves.
        /// </summary>
        public static Parameter GetParameterConstraint(string key)
        {
            Initialize();
            try
            {
                return s_parameters[key];
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Hands out the live dictionary itself; once a later load assigns a new dictionary to
        /// s_parameters, this reference no longer reflects it.
        /// </summary>
        public static Dictionary<string, Parameter> GetParametersConstraints()
        {
            Initialize();
            return s_parameters;
        }

        /// <summary>
        /// Returns null instead of throwing when the key is missing; otherwise returns the live
        /// Result entry.
        /// </summary>
        public static Result GetResultConstraints(string key)
        {
            Initialize();
            try
            {
                return s_result[key];
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the live result dictionary, subject to the same replacement on reload as
        /// GetParametersConstraints.
        /// </summary>
        public static Dictionary<string, Result> GetResultsConstraints()
        {
            Initialize();
            return s_result;
        }

        /// <summary>
        /// Returns a snapshot of key to current value for results, built the same way as
        /// GetParameterTuples.
        /// </summary>
        public static Dictionary<string, object> GetResultTuples()
        {
            Initialize();
            IEnumerable<KeyValuePair<string, object>> results = s_result.ToList().Select(x => new KeyValuePair<string, object>(x.Key, x.Value.value));
            Dictionary<string, object> dict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> r in results)
            {
                dict.Add(r.Key, r.Value);
            }
            return dict;
        }

        /* ======================================================================== */
        /* ==================================  PRIVATE  =========================== */
        /* ======================================================================== */

        public static void Initialize(bool force = false)
        {
            // If reading Application.isPlaying throws, the exception is ignored and the previous
            // _isPlaying value stays.
            try
            {
                _isPlaying = Application.isPlaying;
            }
            catch (System.Exception)
            {

            }

            // Loading happens on the first call, and later only when force is set and the current
            // tick differs from lastInitTick; the three loads always run together.
            long time = System.DateTime.Now.Ticks;

            if (!s_isInitialized || (force && lastInitTick != time))
            {
                lastInitTick = time;
                LoadParametersFromFile();
                LoadResultsFromFile();
                LoadTranslation();

                // Set even when a load failed, so a failed file is not retried until a forced
                // call.
                s_isInitialized = true;
            }

        }

        public static bool IsInitialized()
        {
            return s_isInitialized;
        }

        /// <summary>
        /// When FileLoader returns null, the error is logged and the previous dictionary is kept;
        /// otherwise the entries are copied into a new dictionary that shares the same Parameter
        /// objects.
        /// </summary>
        private static void LoadParametersFromFile()
        {
            Dictionary<string, Parameter> data = FileLoader.ImportParametersFile();
            if (data == null)
            {
                Debug.LogError("<b>[GPv3]</b> Can't load parameters file");
                return;
            }
            s_parameters = new Dictionary<string, Parameter>(data);
        }

        /// <summary>
        /// Handles a null return the same way as LoadParametersFromFile, keeping the previous
        /// results.
        /// </summary>
        private static void LoadResultsFromFile()
        {
            Dictionary<string, Result> data = FileLoader.ImportResultsFile();
            if (data == null)
            {
                Debug.LogError("<b>[GPv3]</b> Can't load results file");
                return;
            }
            s_result = new Dictionary<string, Result>(data);
        }

        /// <summary>
        /// Merges the file's terms with InternalTranslationTerms for the configured language; on a
        /// key clash the file text wins, and a missing file leaves only the internal terms.
        /// </summary>
        private static void LoadTranslation()
        {
            Dictionary<string, string> translation = FileLoader.ImportTranslationFile(CommonSettings.Singleton.localization.language, true) ?? new Dictionary<string, string>();
            Dictionary<string, string> iTranslations = InternalTranslationTerms.GetTerms(CommonSettings.Singleton.localization.language);
            foreach (var key in iTranslations.Keys)
            {
                if (!translation.ContainsKey(key))
                {
                    translation.Add(key, iTranslations[key]);
                }
            }

            if (translation != null)
            {
                s_translations = new Dictionary<string, string>(translation);
            }
            else
            {
                s_translations = new Dictionary<string, string>();
            }
        }




        /// <summary>
        /// Checks SESSION_DURATION and SCREEN_MODE, with no alternative names passed.
        /// </summary>
        private static void CheckCommonParameters()
        {
            CheckCommonParameter("SESSION_DURATION");
            CheckCommonParameter("SCREEN_MODE");
        }

        /// <summary>
        /// Only warns and never renames or adds a key. It tries the exact key, then any key equal
        /// after FormattedKey, then each possible name formatted the same way, and finally warns
        /// through SolviraPackageDebug, only in play mode.
        /// </summary>
        private static void CheckCommonParameter(string officialName, params string[] possibleNames)
        {
            if (ExistsAsParameter(officialName))
            {
                return;
            }

            string key;
            // Example: Session_Duration matches SESSION_DURATION because both format to
            // session_duration, while Session Duration does not, since the underscore stays.
            key = s_parameters.Keys.ToList().Find(x => FormattedKey(x) == FormattedKey(officialName));
            if (key != null)
            {
                Debug.LogWarning("<b>[GPv3]</b> Malformed parameter key " + key + " must be " + officialName + ". Please correct this mistake.");
                return;
            }

            foreach (var possibleName in possibleNames)
            {
                key = s_parameters.Keys.ToList().Find(x => FormattedKey(x) == FormattedKey(possibleName));
                if (key != null)
                {
                    Debug.LogWarning("<b>[GPv3]</b> Malformed parameter key " + key + " must be " + officialName + ". Please correct this mistake.");
                    return;
                }
            }
            if (_isPlaying)
            {
                SolviraPackageDebug.LogWarning("Cannot found the parameter key " + officialName, "Please add it to the params.json file, if there is a mistake.");
            }



        }

        /// <summary>
        /// Lowercases with the invariant culture and removes spaces only; underscores and other
        /// characters stay.
        /// </summary>
        private static string FormattedKey(string key)
        {
            return key.ToLowerInvariant().Replace(" ", "");
        }

        /// <summary>
        /// Returns the raw stored value with no type check or conversion.
        /// </summary>
        private static object GetParameterAsObject(string parameterKey)
        {
            if (!ExistsAsParameter(parameterKey))
            {
                throw new InvalidParameterException("The key " + parameterKey + " doesn't exist.");
            }
            return s_parameters[parameterKey].value;
        }

        /// <summary>
        /// Stores any object without checking it against the entry's type; callers that need that
        /// check go through SetParameter.
        /// </summary>
        private static void SetParameterAsObject(string parameterKey, object value)
        {
            if (!ExistsAsParameter(parameterKey))
            {
                throw new InvalidParameterException("The key " + parameterKey + " doesn't exist.");
            }
            // Here != on object compares references, so a freshly boxed int 3 differs from a
            // stored boxed 3 and the event fires even though the value is equal, while passing the
            // same instance raises nothing.
            if (s_parameters[parameterKey].value != value)
            {
                s_parameters[parameterKey].value = value;
                if (OnParameterValueChanged != null)
                {
                    OnParameterValueChanged(parameterKey);
                }
            }
        }


        private static object GetResultAsObject(string resultKey)
        {
            if (!ExistsAsResult(resultKey))
            {
                throw new InvalidParameterException("The key " + resultKey + " doesn't exist.");
            }
            return s_result[resultKey].value;
        }

        private static void SetResultAsObject(string resultKey, object value)
        {
            if (!ExistsAsResult(resultKey))
            {
                throw new InvalidParameterException("The key " + resultKey + " doesn't exist.");
            }
            // Compares by reference as in SetParameterAsObject.
            if (s_result[resultKey].value != value)
            {
                s_result[resultKey].value = value;
                if (OnResultValueChanged != null)
                {
                    OnResultValueChanged(resultKey);
                }
            }
        }

        /// <summary>
        /// Returns what the entry's GetType() reports, checking parameters before results; an
        /// unknown key throws InvalidParameterException.
        /// </summary>
        private static Type GetType(string key)
        {
            if (ExistsAsParameter(key))
            {
                return s_parameters[key].GetType();
            }
            if (ExistsAsResult(key))
            {
                return s_result[key].GetType();
            }

            throw new InvalidParameterException("The key " + key + " doesn't exist.");

        }

        /// <summary>
        /// The dynamic argument binds at run time to ChangeType(object, Type), which throws
        /// InvalidCastException when a value that does not implement IConvertible needs a type
        /// change.
        /// </summary>
        private static object Convert(object value, Type type)
        {
            if (type == typeof(object))
            {
                return value;
            }
            return System.Convert.ChangeType((dynamic)value, type);

        }

        /// <summary>
        /// Example: string and int? give true, while int gives false.
        /// </summary>
        private static Boolean IsNullable<T>()
        {
            Type t = typeof(T);
            if (!t.IsValueType)
            {
                return true; // ref-type
            }

            if (System.Nullable.GetUnderlyingType(t) != null)
            {
                return true; // Nullable<T>
            }

            return false;

        }

    }

}
