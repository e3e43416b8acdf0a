// Stand-in for the Unity engine: UnityEngine.Debug, written to the console (and Application.logMessageReceived).
using System;

namespace UnityEngine
{
    /// <summary>Log messages to the console.</summary>
    public static partial class Debug
    {
        private static readonly object s_Lock = new object();

        public static void Log(object message) => Write(LogType.Log, message, null);

        public static void LogWarning(object message) => Write(LogType.Warning, message, null);

        public static void LogError(object message) => Write(LogType.Error, message, null);

        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context)
        {
            string condition = exception is null ? "Null" : exception.GetType().Name + ": " + exception.Message;
            Emit(LogType.Exception, condition, exception?.StackTrace ?? "", context, exception?.ToString());
        }

        private static void Write(LogType type, object message, Object context)
        {
            string text = message is null ? "Null" : message.ToString();
            Emit(type, text, "", context, text);
        }

        /// <summary>
        /// context is ignored, and messages go to standard output or standard error; Unity shows
        /// them in its Console, where context selects the related object.
        /// </summary>
        private static void Emit(LogType type, string condition, string stackTrace, Object context, string printed)
        {
            lock (s_Lock)
            {
                if (type == LogType.Log)
                {
                    Console.Out.WriteLine(printed);
                }
                else
                {
                    Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + printed);
                }
            }
            try
            {
                Application.RaiseLog(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                lock (s_Lock)
                {
                    Console.Error.WriteLine("Exception in a log handler: " + e);
                }
            }
        }
    }
}
