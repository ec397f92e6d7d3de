// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability, LogType,
// ThreadPriority, SystemInfo and Resources (engine not available here). The device is an Android phone.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { Android = 11 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }
    public enum ThreadPriority { Low = 0, Normal = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static string version => "1.0";
        public static string identifier => "com.example.voxelpainter";
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "engine-standin-data");
        // Settable here (not in Unity) so a host or test can take the device offline.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void Quit() => EngineHost.QuitRequested = true;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void ClearEvents() => logMessageReceived = null;
    }

    // The device is set by the host (EngineHost.SetDevice); until then, an Android 10 phone with 4 GB.
    public static class SystemInfo
    {
        public static string operatingSystem { get; internal set; }
        public static int systemMemorySize { get; internal set; }

        internal static void Reset()
        {
            operatingSystem = "Android OS 10 / API-29";
            systemMemorySize = 4096;
        }

        static SystemInfo() => Reset();
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
