/*
 * Holds build settings as plain auto-properties with no logic. versionNumber is text while
 * versionCode is an integer, and the other members are names, identifiers and feature flags.
 */
namespace PanoramaVideoDemo.Model
{
    public class CompileSettingModel
    {
        public string appName { get; set; }

        public string company { get; set; }

        public string packageIdentifier { get; set; }

        public string versionNumber { get; set; }

        public int versionCode { get; set; }

        public string oculusRiftAppId { get; set; }

        public string gearVRAppId { get; set; }

        public bool picoLauncherMode { get; set; }

        public bool androidAppBundle { get; set; }

        public bool enableSpeechRecognition { get; set; }

        public bool enableDeviceTestAccess { get; set; }
    }
}
