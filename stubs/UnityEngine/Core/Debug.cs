// Stand-in for Unity's UnityEngine.Debug (engine not available here): prints to the console and raises
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();

        static void Write(LogType type, string message, string stackTrace = "")
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : "Error: ";
            lock (s_Lock) Console.WriteLine(prefix + message + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            Application.RaiseLog(message, stackTrace, type);
        }

        /// <summary>
        /// The context object is ignored here; in the Unity editor it selects that object when the
        /// message is clicked.
        /// </summary>
        public static void Log(object message, Object context = null) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message, Object context = null) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context = null) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) =>
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
    }
}
