/*
 * Keeps the hardware server settings as a process-wide string dictionary keyed by Variable names,
 * loaded lazily once and written back as indented JSON. LoadFile fills the cache first from a JSON
 * argument that follows "--hwServerSettings" on the command line, otherwise from the settings
 * file; Get and Set both call it first, and after a successful load it returns at once. The file
 * location is recomputed on every access by scanning all drives for the newest copy of filePath,
 * so Set writes to whichever drive currently holds the newest copy, or to the executable's drive
 * root when there is none.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ServerEasy.Internal
{
    public static class HW_Server_Settings
    {
        public enum Variable
        {
            ExecutablePath, ServerAddress, ServerPort, SocketType, ProcessID, DebugMode
        }

        /// <summary>
        /// Appended directly to a drive name from SettingsDisk to form the full settings path.
        /// </summary>
        public const string filePath = "/Solvira/Settings/hw_server.settings";

        /// <summary>
        /// Stays null until a load succeeds or Set creates it; once non-null, LoadFile does
        /// nothing.
        /// </summary>
        private static Dictionary<string, string> _settings;

        private static string SettingsDisk
        {
            get
            {
                var drives = DriveInfo.GetDrives();

                // Keeps only the drives where the settings file exists, each paired with that
                // file's last write time.
                List<Tuple<string, DateTime>> results = drives.ToList()
                    .Select(drive => new Tuple<string, DateTime?>(drive.Name, GetSettingsLastWriteTime(drive.Name)))
                    .Where(x => x.Item2.HasValue)
                    .Select(t => new Tuple<string, DateTime>(t.Item1, t.Item2.GetValueOrDefault()))
                    .ToList();

                if(results.Count > 0)
                {
                    // Sorts by write time in descending order, so index 0 is the newest; with
                    // copies on C:\ written earlier and D:\ written later, D:\ is returned.
                    results.Sort((t1, t2) => t2.Item2.CompareTo(t1.Item2));

                    return results[0].Item1;
                }
                else
                {
                    // When no drive has a copy, falls back to the root of the executable's path,
                    // using the cached name once SettingsFile has stored it.
                    var path = _ExecutableFullName == null ? ExecutableFullName : _ExecutableFullName;

                    return Path.GetPathRoot(path) ?? "C:\\";
                }
            }
        }

        private static FileInfo SettingsFile
        {
            get
            {
                // Caches the executable path on first use, so the fallback in SettingsDisk does
                // not query the process again.
                if (_ExecutableFullName == null)
                {
                    _ExecutableFullName = ExecutableFullName;
                }

                // Built anew on each access, so every use of this property enumerates the drives
                // again.
                return new FileInfo(SettingsDisk + filePath);
            }
        }

        internal static DateTime? GetSettingsLastWriteTime(string disk)
        {
            string settingsFilePath = disk + filePath;
            if (File.Exists(settingsFilePath))
            {
                return File.GetLastWriteTime(settingsFilePath);
            }
            return null;
        }

        /// <summary>
        /// Loads the settings from the "--hwServerSettings" command line argument or, failing that,
        /// from the most recently written settings file found on the drives.
        /// </summary>
        public static void LoadFile()
        {
            if (_settings != null)
                return;

            if (_settings == null)
            {
                List<string> commandLineArgs = Environment.GetCommandLineArgs().ToList();
                // IndexOf gives -1 when the flag is absent, which makes this 0 and skips the
                // branch; when the flag is the last argument, the index equals the count, so the
                // lookup below throws, and the exception is caught and logged.
                int settingsArgIndex = commandLineArgs.IndexOf("--hwServerSettings") + 1;

                if (settingsArgIndex > 0)
                {
                    try
                    {
                        UnityEngine.Debug.Log("[Config] Load server configuration GP arguments");
                        _settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(commandLineArgs[settingsArgIndex]);
                        
                        // A JSON literal null deserializes to null, so loading falls through to
                        // the file.
                        if (_settings != null) return;
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogError("[Config] Cannot parse HW Server settings from GP argument. " + ex.Message);
                        _settings = null;
                    }
                }
            }

            if (_settings == null && SettingsFile.Exists)
            {
                try
                {
                    UnityEngine.Debug.Log("[Config] Load HW Server configuration file from : " + SettingsFile.FullName);
                    string content = File.ReadAllText(SettingsFile.FullName);
                    UnityEngine.Debug.Log("[Config] HW Server configuration content : " + content);
                    _settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                    if (_settings != null) return;
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("[Config] Cannot parse HW Server settings from file. " + ex.Message);
                    _settings = null;
                }
            }

            if (_settings == null && !SettingsFile.Exists)
            {
                UnityEngine.Debug.LogError("[Config] Cannot load HW Server configuration file from unexisting file : " + SettingsFile.FullName);
            }

            if (_settings == null)
            {
                UnityEngine.Debug.LogError("[Config] Failed to load HW Server settings");
            }


        }

        /// <summary>
        /// Rereads the file even when settings are already cached and replaces them; it has no try
        /// block, so a read or parse error reaches the caller, and a missing file leaves the
        /// current settings in place.
        /// </summary>
        public static void ReloadFile()
        {
            if (SettingsFile.Exists)
            {
                UnityEngine.Debug.Log("[Config] Load server configuration file from : " + SettingsFile.FullName);
                string content = File.ReadAllText(SettingsFile.FullName);
                UnityEngine.Debug.Log("[Config] Server configuration content : " + content);
                _settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            }
            else
            {
                UnityEngine.Debug.LogError("[Config] Cannot load server configuration file from : " + SettingsFile.FullName);
            }
        }

        public static string Get(Variable variable)
        {
            LoadFile();

            if(_settings != null)
            {
                // Keys are enum member names, so Variable.ServerPort looks up "ServerPort"; a
                // missing key or a failed load yields null.
                if (!_settings.ContainsKey(variable.ToString()))
                    return null;
                else
                    return _settings[variable.ToString()];
            }

            return null;
        }

        public static void Set(Variable variable, string value)
        {
            // Loads first so existing entries are kept, because the whole dictionary, not just
            // this value, is written to the file.
            LoadFile();

            if(_settings == null)
            {
                _settings = new Dictionary<string, string>();
            }
            

            if(_settings.ContainsKey(variable.ToString()))
            {
                _settings[variable.ToString()] = value;
            }
            else
            {
                _settings.Add(variable.ToString(), value);
            }

            // Save file
            SettingsFile.Directory.Create();
            // Creating the directory above does nothing when it already exists; the file is
            // overwritten in full.
            File.WriteAllText(SettingsFile.FullName, JsonConvert.SerializeObject(_settings, Formatting.Indented));
        }

        private static string _ExecutableFullName;

        public static string ExecutableFullName
        {
            get 
            {
                // Path of the current process's main module, or an empty string when that is
                // unavailable.
                return System.Diagnostics.Process.GetCurrentProcess()?.MainModule?.FileName ?? "";
            }
        }
    }
}
