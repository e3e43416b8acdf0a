// Stand-in for the Unity engine: UnityEngine.Application (paths, quit, the log event).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The kind of a log message.</summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    /// <summary>Run-time data of the application.</summary>
    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_DataPath;
        internal static bool s_QuitPending;

        /// <summary>Raised for every Debug message.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Always true: the program runs in the player.</summary>
        public static bool isPlaying => true;

        /// <summary>The player's data folder; the host sets it (default: "Data" beside the program).</summary>
        public static string dataPath
        {
            get => s_DataPath ?? Path.Combine(AppContext.BaseDirectory, "Data").Replace('\\', '/');
            set => s_DataPath = value?.Replace('\\', '/');
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Asks the player to quit: OnApplicationQuit at the end of the frame, then the loop ends.</summary>
        public static void Quit()
        {
            s_QuitPending = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            s_QuitPending = false;
            logMessageReceived = null;
            targetFrameRate = -1;
        }
    }
}
