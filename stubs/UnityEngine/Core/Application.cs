// Stand-in for UnityEngine.Time, Application, Debug/ILogger/Logger, Screen, SystemInfo, QualitySettings and their enums (a WindowsPlayer on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8,
        XBOX360 = 10, PS3 = 9, Android = 11, NaCl = 12, FlashPlayer = 15, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, MetroPlayerX86 = 18,
        WSAPlayerX86 = 18, MetroPlayerX64 = 19, WSAPlayerX64 = 19, MetroPlayerARM = 20, WSAPlayerARM = 20, WP8Player = 21, BlackBerryPlayer = 22, TizenPlayer = 23,
        PSP2 = 24, PS4 = 25, PSM = 26, XboxOne = 27, SamsungTVPlayer = 28, WiiU = 30, tvOS = 31, Switch = 32, Lumin = 33, Stadia = 34, CloudRendering = 35, PS5 = 38
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum LogOption { None, NoStacktrace }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class Time
    {
        internal static float s_Time, s_Delta, s_Unscaled, s_UnscaledDelta, s_FixedTime, s_LevelLoad, s_Smooth;
        internal static bool s_InFixed;
        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledTime => s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float smoothDeltaTime => s_Smooth;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => s_Time - s_LevelLoad;
        /// <summary>
        /// Here the value moves only at BeginFrame and equals unscaledTime, so it stays constant
        /// within a frame. In Unity it reads the real clock on every call.
        /// </summary>
        public static float realtimeSinceStartup => s_Unscaled;
        internal static void BeginFrame(float dt)
        {
            Debug.s_MainThread = Environment.CurrentManagedThreadId;
            frameCount++;
            s_UnscaledDelta = dt; s_Unscaled += dt;
            s_Delta = Math.Min(dt, maximumDeltaTime) * timeScale; s_Time += s_Delta;
            s_Smooth = frameCount == 1 ? s_Delta : s_Smooth + (s_Delta - s_Smooth) * 0.2f;
        }
        internal static void LevelLoaded() { s_LevelLoad = s_Time; }
        internal static void ResetInternal()
        {
            s_Time = s_Delta = s_Unscaled = s_UnscaledDelta = s_FixedTime = s_LevelLoad = s_Smooth = 0f;
            s_InFixed = false; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_Persistent, s_Streaming, s_Data;
        static readonly string s_Root = Path.Combine(Path.GetTempPath(), "UnityStandIn");

        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isMobilePlatform => false;
        /// <summary>
        /// Unity's paths are read-only and point into install or user folders. Here they can be
        /// set, default to folders under the system temp directory, and are created on each read.
        /// </summary>
        public static string persistentDataPath { get => Dir(ref s_Persistent, "persistent"); set => s_Persistent = value; }
        public static string streamingAssetsPath { get => Dir(ref s_Streaming, "StreamingAssets"); set => s_Streaming = value; }
        public static string dataPath { get => Dir(ref s_Data, "Data"); set => s_Data = value; }
        static string Dir(ref string field, string sub)
        {
            if (field == null) field = Path.Combine(s_Root, sub).Replace('\\', '/');
            try { Directory.CreateDirectory(field); } catch { }
            return field;
        }
        public static string version { get; set; } = "1.7.0";
        public static string productName { get; set; } = "PanoramaVideoDemo";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.PanoramaVideoDemo";
        public static string installerName => "";
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Unknown;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static readonly List<string> openedURLs = new List<string>();

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Unity hands the URL to the operating system; here it is only recorded in openedURLs and
        /// logged.
        /// </summary>
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("Application.OpenURL: " + url); }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Unity closes the player; here only EngineLoop.quitRequested is set, and exitCode is
        /// ignored.
        /// </summary>
        public static void Quit(int exitCode) { EngineLoop.quitRequested = true; }
        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.IsRegistered(levelName);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (Debug.s_MainThread != 0 && Environment.CurrentManagedThreadId != Debug.s_MainThread)
                EngineLoop.RunOnMainThread(() => RaiseLog(condition, stackTrace, type));
            else try { logMessageReceived?.Invoke(condition, stackTrace, type); } catch (Exception e) { Console.Out.WriteLine("[Exception] " + e); }
        }
        internal static void ResetInternal()
        {
            logMessageReceived = null;
            openedURLs.Clear(); internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; targetFrameRate = -1;
            Debug.unityLogger.logEnabled = true; Debug.unityLogger.filterLogType = LogType.Log;
        }
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }
    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(LogType logType, string tag, object message, Object context);
        void Log(object message);
        void Log(string tag, object message);
        void Log(string tag, object message, Object context);
        void LogWarning(string tag, object message);
        void LogWarning(string tag, object message, Object context);
        void LogError(string tag, object message);
        void LogError(string tag, object message, Object context);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            if (filterLogType != LogType.Exception) return logType <= filterLogType;
            return true;
        }
        static string S(object m) => m == null ? "Null" : m is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : m.ToString();
        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", S(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", S(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}: {1}", tag, S(message)); }
        public void Log(LogType logType, string tag, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}: {1}", tag, S(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag, message);
        public void Log(string tag, object message, Object context) => Log(LogType.Log, tag, message, context);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag, message);
        public void LogWarning(string tag, object message, Object context) => Log(LogType.Warning, tag, message, context);
        public void LogError(string tag, object message) => Log(LogType.Error, tag, message);
        public void LogError(string tag, object message, Object context) => Log(LogType.Error, tag, message, context);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) => LogException(exception, null);
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    internal sealed class DebugLogHandler : ILogHandler
    {
        static readonly object s_Lock = new object();
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg = args == null || args.Length == 0 ? format : string.Format(format, args);
            // Here only Error and Assert messages carry a stack trace. Unity by default also
            // attaches script stack traces to Log and Warning messages.
            string stack = logType == LogType.Error || logType == LogType.Assert ? Environment.StackTrace : "";
            Write(logType, msg);
            Application.RaiseLog(msg, stack, logType);
        }
        public void LogException(Exception e, Object context)
        {
            string cond = $"{e.GetType().Name}: {e.Message}";
            Write(LogType.Exception, cond + Environment.NewLine + e.StackTrace);
            Application.RaiseLog(cond, e.StackTrace ?? "", LogType.Exception);
        }
        static void Write(LogType t, string msg)
        {
            string tag = t == LogType.Log ? "Log" : t == LogType.Warning ? "Warning" : t == LogType.Error ? "Error" : t == LogType.Assert ? "Assert" : "Exception";
            lock (s_Lock) Console.Out.WriteLine($"[{tag}] {msg}");
        }
    }

    public static class Debug
    {
        internal static int s_MainThread;
        public static ILogger unityLogger { get; } = new Logger(new DebugLogHandler());
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }
        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => ((Logger)unityLogger).LogFormat(LogType.Log, context, format, args);
        /// <summary>
        /// logOptions is ignored here, so NoStacktrace has no effect, unlike Unity, where it
        /// suppresses the stack trace.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => ((Logger)unityLogger).LogFormat(logType, context, format, args);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => unityLogger.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => ((Logger)unityLogger).LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => unityLogger.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => ((Logger)unityLogger).LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => unityLogger.LogException(exception);
        public static void LogException(Exception exception, Object context) => ((Logger)unityLogger).LogException(exception, context);
        public static void LogAssertion(object message) => unityLogger.Log(LogType.Assert, message);
        public static void LogAssertionFormat(string format, params object[] args) => unityLogger.LogFormat(LogType.Assert, format, args);
        public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) unityLogger.Log(LogType.Assert, message, context); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) unityLogger.LogFormat(LogType.Assert, format, args); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1920 by 1080 at 96 dpi. Unlike Unity, these values do not follow
        /// the display or window, and setting fullScreen or fullScreenMode changes nothing else.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 96f;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        internal static void ResetInternal() { sleepTimeout = SleepTimeout.SystemSetting; fullScreen = true; fullScreenMode = FullScreenMode.FullScreenWindow; }
    }

    public static class SystemInfo
    {
        public static int maxTextureSize => 8192;
        public static string deviceModel => "Standard PC";
        public static string deviceName => Environment.MachineName;
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                {
                    // Here the identifier is the 40-character lowercase hex SHA-1 of the machine
                    // name, a slash and the user name, so it changes with the user. Unity on
                    // Windows derives it from the hardware.
                    var h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    var sb = new StringBuilder(); foreach (var b in h) sb.Append(b.ToString("x2")); return sb.ToString();
                }
            }
        }
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string graphicsDeviceName => "Stand-in Renderer";
        public static int graphicsMemorySize => 4096;
        public static bool graphicsUVStartsAtTop => true;
        /// <summary>
        /// This gives the process architecture name from RuntimeInformation, not the CPU model name
        /// that Unity reports.
        /// </summary>
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// This is the memory the .NET garbage collector may use, in MB; for example, 17179869184
        /// bytes gives 16384. It can be lower than the physical memory Unity reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public static class QualitySettings
    {
        static int s_Level = 3;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        /// <summary>
        /// The index is only clamped into the fixed six-level list and stored, so rendering does
        /// not change and applyExpensiveChanges is ignored. For example, 9 gives 5 and -1 gives 0.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }
}
