/*
 * Checks the platform layer: the tools the startup methods add to the scene, the licence refusal
 * that ends the program, the encrypted local settings and the common settings, GPv3's parameters,
 * results and translations, and the changelog export. Most tests start a scene with
 * TestHost.StartScene. They then either run the startup methods of SolviraPackage's assembly or
 * call the settings and GPv3 APIs directly. Tests that point Application.dataPath at their own
 * folder or change the language put these back and call GPv3.Initialize(true) again in finally, so
 * later tests read the example's data. One test runs the example program as a separate dotnet
 * process to check its command-line handling.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Solvira.Device.Tracker;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using Solvira.Tools;
using Solvira.Utility;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class PlatformTests
    {
        /// <summary>
        /// Records that the engine called OnApplicationQuit on it.
        /// </summary>
        class QuitProbe : MonoBehaviour
        {
            /// <summary>
            /// Static so the flag outlives the probe object. Each test that uses it resets it to
            /// false first.
            /// </summary>
            public static bool quitCalled;
            void OnApplicationQuit() => quitCalled = true;
        }

        [Fact]
        public void StartUp_AddsThePlatformTools()
        {
            var rig = TestHost.StartScene();
            // The tools do not all exist when this call returns. The test therefore steps until an
            // EventSystem appears before looking for the others.
            EngineHost.RunStartupMethods(typeof(SolviraPackage).Assembly);
            Assert.True(TestHost.StepUntil(() => UnityEngine.Object.FindObjectOfType<EventSystem>() != null));

            // The product name and version must both have been logged at startup.
            Assert.True(TestHost.Logged("VR Ball Exercise") && TestHost.Logged("1.0.0"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<Solvira.Tools.LicenseManager.QLM.LicenseManager>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<TrackerManager>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<InGameConsole>());
            // SteamVR_Recenter is expected on the rig that StartScene returned, not on a separate
            // object.
            Assert.NotNull(rig.GetComponent<SteamVR_Recenter>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<FPSCounterPanel>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ExerciseState>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ScreenMode>());
            // ExternalDeviceManager must not be added by these startup methods.
            Assert.Null(UnityEngine.Object.FindObjectOfType<Solvira.Device.External.ExternalDeviceManager>());
            Assert.Equal("[Solvira] TrackerManager", UnityEngine.Object.FindObjectOfType<TrackerManager>().name);
        }

        [Fact]
        public void LicenceCheck_RefusesAndQuits()
        {
            TestHost.StartScene();
            QuitProbe.quitCalled = false;
            new GameObject("Probe").AddComponent<QuitProbe>();
            EngineHost.RunStartupMethods(typeof(SolviraPackage).Assembly);

            // Without a valid licence the startup asks the engine to quit. The probe then shows
            // that OnApplicationQuit reached objects in the scene.
            Assert.True(TestHost.StepUntil(() => EngineHost.QuitRequested));
            Assert.True(TestHost.Logged("No valid licence"));
            Assert.True(QuitProbe.quitCalled);
        }

        [Fact]
        public void Settings_AreCreatedReadBackAndRecovered()
        {
            TestHost.StartScene();
            string file = FileLoader.SolviraLocalFolder + "/local.settings";
            // All three files are removed, the main one and its .tmp and .old copies, so that the
            // import starts from nothing.
            foreach (var path in new[] { file, file + ".tmp", file + ".old" }) File.Delete(path);

            // Clearing the singleton makes ImportLocalSettings read from disk again.
            LocalSettings.Singleton = null;
            // With true and no file, the import must create one. The stored file is encrypted, so
            // it is decrypted before the key is looked for.
            Assert.True(FileLoader.ImportLocalSettings(true));
            Assert.Contains("solviraData", Encryption.Decrypt(File.ReadAllText(file)));

            LocalSettings.Singleton.paths.solviraData = TestHost.DataHome + "/data";
            // A minimal file is written by hand and encrypted, so the value read back can only
            // come from disk.
            File.WriteAllText(file, Encryption.Encrypt("{\"paths\":{\"solviraData\":\"" + TestHost.DataHome + "/data\"}}"));
            LocalSettings.Singleton = null;
            Assert.True(FileLoader.ImportLocalSettings());
            Assert.Equal(TestHost.DataHome + "/data", LocalSettings.Singleton.paths.solviraData);

            // With only the .old copy left, the import must recover from it and give the same
            // path.
            File.Move(file, file + ".old");
            LocalSettings.Singleton = null;
            Assert.True(FileLoader.ImportLocalSettings());
            Assert.Equal(TestHost.DataHome + "/data", LocalSettings.Singleton.paths.solviraData);

            // The common settings' default is written where they are read.
            string common = FileLoader.SolviraDataFolder + "/common.settings";
            File.Delete(common);
            // With the file deleted, reading the singleton again must produce a default and write
            // it to disk.
            CommonSettings.Singleton = null;
            Assert.NotNull(CommonSettings.Singleton);
            Assert.True(File.Exists(common));
        }

        [Fact]
        public async System.Threading.Tasks.Task Settings_CommandLineOverridesTheFile()
        {
            // Runs the built example with XDG_DATA_HOME pointing at the test's data folder, so it
            // reads and writes its settings there.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Example.Scene.Root, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            start.ArgumentList.Add(typeof(Example.Program).Assembly.Location);
            start.ArgumentList.Add("--commonSettings");
            // The JSON given with --commonSettings sets the language to fr. Output showing fr
            // right after the import message means the command line took precedence over the file.
            start.ArgumentList.Add("{\"localization\":{\"language\":\"fr\",\"unitSystem\":\"imperial\",\"dateFormat\":\"YMD\"}}");
            start.Environment["XDG_DATA_HOME"] = TestHost.DataHome;
            using var process = Process.Start(start);
            // stderr is read asynchronously while stdout is read to its end, so neither pipe can
            // fill up and block the child.
            var errors = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(30000));

            Assert.True(output.Contains("[CommonSettings] Settings imported !\nfr"), output);
            Assert.Contains("No valid licence", await errors);
        }

        [Fact]
        public void GPv3_ReadsTypedValuesConstraintsAndTranslations()
        {
            TestHost.StartScene();
            CommonSettings.Singleton.localization.language = "en";
            // Reloads GPv3 from the example's data with English translations.
            GPv3.Initialize(true);

            Assert.Equal(300, GPv3.GetParameter<int>("SESSION_DURATION"));
            // Asking for the int parameter as a float returns the given fallback, -1, instead of
            // 300.
            Assert.Equal(-1f, GPv3.TryGetParameter<float>("SESSION_DURATION", -1f));
            Assert.Equal(3600f, GPv3.GetParameterConstraint("SESSION_DURATION").max);
            Assert.Equal("Ball speed", GPv3.GetTranslation("ball_speed"));
            Assert.Equal("START", GPv3.GetTranslation("start_button_label"));
            Assert.Equal("unknown_term", GPv3.GetTranslation("unknown_term"));

            string changed = null;
            int changes = 0;
            GPv3.OnParameterValueChanged += key => { changed = key; changes++; };
            // Exactly one change event, carrying the key, must fire for this set.
            GPv3.TrySetParameter("ball_speed", 60);
            Assert.Equal(60, GPv3.GetParameter<int>("ball_speed"));
            Assert.Equal("ball_speed", changed);
            Assert.Equal(1, changes);
            // Results start at their default of 0 after initialization.
            Assert.Equal(0, GPv3.GetResult<int>("left_hand_hits"));

            // One change event per written result.
            int resultChanges = 0;
            Action<string> count = key => resultChanges++;
            GPv3.OnResultValueChanged += count;
            GPv3.SetResult("left_hand_hits", 2);
            GPv3.OnResultValueChanged -= count;
            Assert.Equal(1, resultChanges);
        }

        [Fact]
        public void GPv3_ReadsResultsWithAValueAndTranslationsWithAUrl()
        {
            TestHost.StartScene();
            string data = Path.Combine(TestHost.DataHome, "own", "SolviraData");
            Directory.CreateDirectory(data + "/translations");
            File.Copy(Path.Combine(Example.Scene.Root, "SolviraData/params.json"), data + "/params.json", true);
            // A results file that carries an explicit value field. Both files are encrypted as the
            // program stores them.
            File.WriteAllText(data + "/results.json", Encryption.Encrypt("{\"left_hand_hits\":{\"type\":\"int\",\"default\":0,\"value\":0,\"displayName\":\"left_hand_hits\"}}"));
            // The translation value contains "//" and the object ends with a trailing comma. Both
            // must be read through without cutting the value short.
            File.WriteAllText(data + "/translations/en.js", Encryption.Encrypt("var translations = {\n\t\"help\": \"See https://example.org/help\",\n\t\"next\": \"Next\",\n};"));
            // The SolviraData folder written above sits beside this Game_Data folder, and the test
            // relies on GPv3 reading from there.
            Application.dataPath = Path.Combine(TestHost.DataHome, "own", "Game_Data");
            try
            {
                GPv3.Initialize(true);
                GPv3.SetResult("left_hand_hits", 3);
                Assert.Equal(3, GPv3.GetResult<int>("left_hand_hits"));
                // GetResultTuples maps each result key to its current value.
                Assert.Equal(3, GPv3.GetResultTuples()["left_hand_hits"]);
                Assert.Equal("See https://example.org/help", GPv3.GetTranslation("help"));
                Assert.Equal("Next", GPv3.GetTranslation("next"));
            }
            finally
            {
                // Restores the example's data path and reloads GPv3, so later tests do not read
                // this test's files.
                Example.Scene.SetDataPath();
                GPv3.Initialize(true);
            }
        }

        [Fact]
        public void Changelogs_ExportAsJsonAndKeepTheStoredTexts()
        {
            var build = new BuildData();
            // The text holds quotes, a backslash and a newline, so the JSON export has to escape
            // all three.
            build.SetChangelogs("1.1.0", "en", "Ball \"speed\" fixed\nSee C:\\Solvira");
            // Reading a language that was never set still leaves an empty de entry in the export.
            build.GetChangelogs("1.1.0", "de");

            var json = Newtonsoft.Json.Linq.JObject.Parse(build.changelogs.ConvertToJSON());
            // The export doubles the newline into a blank line, while GetChangelogs returns the
            // text exactly as stored.
            Assert.Equal("Ball \"speed\" fixed\n\nSee C:\\Solvira", (string)json["1.1.0"]["changes"]["translations"]["en"]);
            Assert.Equal("", (string)json["1.1.0"]["changes"]["translations"]["de"]);
            Assert.Equal("Ball \"speed\" fixed\nSee C:\\Solvira", build.GetChangelogs("1.1.0", "en"));
        }

        [Fact]
        public void GPv3_KeepsBuiltInTermsWithoutTranslationFiles()
        {
            TestHost.StartScene();
            // With French selected and no translations folder, a built-in term must still come
            // back translated.
            CommonSettings.Singleton.localization.language = "fr";
            string data = Path.Combine(TestHost.DataHome, "nolang", "SolviraData");
            Directory.CreateDirectory(data);
            File.Copy(Path.Combine(Example.Scene.Root, "SolviraData/params.json"), data + "/params.json", true);
            File.Copy(Path.Combine(Example.Scene.Root, "SolviraData/results.json"), data + "/results.json", true);
            Application.dataPath = Path.Combine(TestHost.DataHome, "nolang", "Game_Data");
            try
            {
                GPv3.Initialize(true);
                Assert.Equal("COMMENCER", GPv3.GetTranslation("start_button_label"));
            }
            finally
            {
                // Puts English, the example's data path and its parameters back for later tests.
                CommonSettings.Singleton.localization.language = "en";
                Example.Scene.SetDataPath();
                GPv3.Initialize(true);
            }
        }
    }
}
