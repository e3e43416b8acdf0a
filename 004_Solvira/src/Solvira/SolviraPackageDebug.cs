/*
 * Formats log entries and writes them to the Unity console. Headers pushed by PushHeader form a
 * stack shared by all callers. Each entry gets that stack, then the classes passed in, then the
 * title, with the message on the next line.
 */
using System.Collections.Generic;

namespace Solvira
{
    /// <summary>
    /// The platform's log: each entry is prefixed with the pushed headers and the classes that
    /// wrote it, then goes to the engine's console. Entries marked not verbose are dropped.
    /// </summary>
    public static class SolviraPackageDebug
    {
        /// <summary>
        /// Locked on every access, so threads can push, pop and format at the same time.
        /// </summary>
        static readonly List<string> s_headers = new List<string>();

        public static void PushHeader(string header)
        {
            lock (s_headers) s_headers.Add(header);
        }

        public static void PopHeader()
        {
            // Popping an empty stack does nothing.
            lock (s_headers) if (s_headers.Count > 0) s_headers.RemoveAt(s_headers.Count - 1);
        }

        /// <summary>
        /// A call with only strings after the message, such as Log(t, m, "C"), binds here and is
        /// verbose.
        /// </summary>
        public static void Log(string title, string message, params string[] classes_name) => Log(title, message, true, classes_name);

        public static void Log(string title, string message = "", bool verbose = true, params string[] classes_name)
        {
            if (verbose) UnityEngine.Debug.Log(Format(title, message, classes_name));
        }

        public static void LogWarning(string title, string message, params string[] classes_name) => LogWarning(title, message, true, classes_name);

        public static void LogWarning(string title, string message = "", bool verbose = true, params string[] classes_name)
        {
            if (verbose) UnityEngine.Debug.LogWarning(Format(title, message, classes_name));
        }

        public static void LogError(string title, string message = "", params string[] classes_name) => LogError(title, message, true, classes_name);

        /// <summary>
        /// Writes the entry whatever verbose says.
        /// </summary>
        public static void LogError(string title, string message, bool verbose, params string[] classes_name)
        {
            UnityEngine.Debug.LogError(Format(title, message, classes_name));
        }

        /// <summary>
        /// Example: headers Net then Init, classes A and B, title T and message m give "[Net/Init]
        /// [A, B] T" with m on the next line. An empty message adds no line break.
        /// </summary>
        static string Format(string title, string message, string[] classes_name)
        {
            string headers;
            lock (s_headers) headers = s_headers.Count > 0 ? "[" + string.Join("/", s_headers) + "] " : "";
            string classes = classes_name != null && classes_name.Length > 0 ? "[" + string.Join(", ", classes_name) + "] " : "";
            return headers + classes + title + (string.IsNullOrEmpty(message) ? "" : "\n" + message);
        }
    }
}
