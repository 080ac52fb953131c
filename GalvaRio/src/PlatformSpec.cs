using UnityEngine;

namespace GalvaRio
{
    /// <summary>
    /// Notice:
    /// Games have different logic per-platform regardless of performance issues
    /// because the functionality might be different.
    /// </summary>
    /// <remarks>
    /// you can add a new platform:
    /// WebGL (Unity has WebGLPlayerManager.cs)
    /// UWP (Here have no UWP public support)
    /// XboxOne, PS4... (If your Unity single license supports consoles)
    /// Nintendo Switch, Oculus, PS VR... (consoles and VR)
    /// </remarks>
    public static class PlatformSpec
    {
        /// <summary>
        /// Read anew on every call, never cached.
        /// </summary>
        public static RuntimePlatform platform => Application.platform;

        // This is supposed to be where to find the StreamingAssets folder.
        // Unfortunately some platforms (Android) have Plugins or special code
        // running, explicit platform code is required. "file://", "jar:file://"
        public static string fileProtocol { get; private set; }

        /// <summary>
        /// If all seems OK, set to true
        /// </summary>
        public static bool hasLocalStorage { get; private set; }

        static PlatformSpec()
        {
            if (IsEditor())
            {
                fileProtocol = "file:///";
                hasLocalStorage = true;
            }
            else if (IsAndroid())
            {
                fileProtocol = "file://";
                hasLocalStorage = true;
            }
            else if (IsWindows())
            {
                fileProtocol = "file:///";
                hasLocalStorage = true;
            }
            else if (IsApple())
            {
                fileProtocol = "file://";
                // Side effect: the first access to PlatformSpec on an Apple player fixes the frame
                // rate at 60.
                Application.targetFrameRate = 60;
                hasLocalStorage = true;
            }
            else
            {
                Debug.LogErrorFormat("PlatformSpec() no known platform! platform={0}", Application.platform);
                fileProtocol = string.Empty;
                hasLocalStorage = false;
            }
        }

        public static bool IsMobilePlatform()
        {
            // Returns false on every platform, Android and iOS included.
            return false;
        }

        public static bool IsEditor()
        {
            return Application.isEditor;
        }

        /// <summary>
        /// Covers the Windows Editor and the UWP players as well as the desktop player.
        /// </summary>
        public static bool IsWindows()
        {
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WSAPlayerX64:
                case RuntimePlatform.WSAPlayerX86:
                case RuntimePlatform.WSAPlayerARM:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Covers the macOS Editor and tvOS as well as the macOS and iOS players.
        /// </summary>
        public static bool IsApple()
        {
            switch (platform)
            {
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    return true;
            }
            return false;
        }

        public static bool IsAndroid()
        {
            return (platform == RuntimePlatform.Android);
        }

        public static bool IsWebGL()
        {
            return (platform == RuntimePlatform.WebGLPlayer);
        }

        /// <summary>
        /// Keep this short as possible: E.g:"Windows", "iOS", "MacOS"
        /// </summary>
        /// <returns></returns>
        public static string GetShortOSName()
        {
            // Editor platforms and tvOS fall to the enum name, for example "WindowsEditor".
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WSAPlayerX64:
                case RuntimePlatform.WSAPlayerX86:
                case RuntimePlatform.WSAPlayerARM:
                    return "Windows";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.OSXPlayer:
                    return "MacOS";
                default:
                    return platform.ToString();
            }
        }
    }
}
