// Stand-ins for Unity's static runtime classes (Unity engine): Time, Debug, Application, Screen,
// Input (state set by the host for one frame), KeyCode and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        /// <summary>
        /// Returns Time.time here, so it follows the host's clock; in Unity it is the real time
        /// since the player started, unaffected by timeScale.
        /// </summary>
        public static float realtimeSinceStartup { get { return time; } }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[" + type + "] ";
            lock (gate) Console.WriteLine(prefix + message);
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) { Write(LogType.Log, Convert.ToString(message), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, Convert.ToString(message), ""); }
        public static void LogError(object message) { Write(LogType.Error, Convert.ToString(message), Environment.StackTrace); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? ""); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
    }

    public enum RuntimePlatform { WindowsPlayer = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>The project's Assets folder.</summary>
        public static string dataPath { get; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        /// <summary>
        /// A fixed folder under the system temp path here, unlike Unity, which uses a per-company,
        /// per-product folder.
        /// </summary>
        public static string persistentDataPath { get; } = Path.Combine(Path.GetTempPath(), "Program", "persistent");
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string productName { get; } = "Program";

        /// <summary>
        /// Only raises a flag for the host here; Unity's player closes the application, and the
        /// editor ignores the call.
        /// </summary>
        public static void Quit() { EngineHost.quitRequested = true; }

        /// <summary>
        /// Only logs the URL here; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void RaiseLog(string message, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
        }
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static partial class Input
    {
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly bool[] mouseHeld = new bool[3];
        private static readonly bool[] mouseBefore = new bool[3];
        private static readonly bool[] mouseFrame = new bool[3];

        public static Vector2 mouseScrollDelta { get; set; }

        internal static void Press(KeyCode key) { lock (pendingKeys) pendingKeys.Add(key); }
        internal static void SetMouse(int button, bool held) { mouseHeld[button] = held; }

        internal static void BeginFrame()
        {
            lock (pendingKeys)
            {
                keysDown.Clear();
                keysDown.UnionWith(pendingKeys);
                pendingKeys.Clear();
            }
            Array.Copy(mouseHeld, mouseFrame, 3);
        }

        internal static void EndFrame()
        {
            Array.Copy(mouseFrame, mouseBefore, 3);
            keysDown.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Clear()
        {
            lock (pendingKeys) pendingKeys.Clear();
            keysDown.Clear();
            Array.Clear(mouseHeld, 0, 3);
            Array.Clear(mouseBefore, 0, 3);
            Array.Clear(mouseFrame, 0, 3);
            mouseScrollDelta = Vector2.zero;
        }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseFrame[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseFrame[button] && !mouseBefore[button]; }
        public static bool GetMouseButtonUp(int button) { return !mouseFrame[button] && mouseBefore[button]; }
    }

    public enum KeyCode
    {
        A = 97, B, C, D, E, F,
        F4 = 285
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Min and max are dropped here, while Unity's RangeAttribute keeps them in its min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}
