using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Solvira.PatientManager;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// What every test starts from: the engine reset, the example's scene and data path, the
    /// settings written to a folder of the test run's own, and the log kept.
    /// </summary>
    public static class TestHost
    {
        public static readonly List<string> Logs = new List<string>();
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "ball-exercise-tests-" + Environment.ProcessId);

        static TestHost()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            // The example finds the repository from the working folder, wherever the build went.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(SourceFile()));
        }

        static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;

        /// <summary>
        /// Resets the engine and builds the example's scene; returns the camera rig.
        /// </summary>
        public static GameObject StartScene()
        {
            EngineHost.Reset();
            lock (Logs) Logs.Clear();
            Application.logMessageReceived += (message, stackTrace, type) => { lock (Logs) Logs.Add(message); };
            Example.Scene.SetDataPath();
            // Parameters and results as the data files give them, whatever an earlier test wrote.
            foreach (var cache in new[] { "_parametersFileData", "_resultsFileData" })
                typeof(FileLoader).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GPv3.Initialize(true);
            return Example.Scene.Build();
        }

        /// <summary>
        /// Runs frames until the condition holds, at most for the given wall-clock time.
        /// </summary>
        public static bool StepUntil(Func<bool> condition, double seconds = 5)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                EngineHost.Step();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Steps(int frames, float deltaTime = 1f / 90f)
        {
            for (int i = 0; i < frames; i++) EngineHost.Step(deltaTime);
        }

        public static bool Logged(string text)
        {
            lock (Logs) return Logs.Exists(line => line.Contains(text));
        }

        /// <summary>
        /// Presses a key for one frame.
        /// </summary>
        public static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.Step();
            Input.SetKey(key, false);
            EngineHost.Step();
        }
    }
}
