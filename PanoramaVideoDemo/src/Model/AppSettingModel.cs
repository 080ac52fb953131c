/*
 * Holds app settings as plain properties. ToString prints apiUrl on its own line, then the two
 * flags, and leaves out appDevVersion.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    public class AppSettingModel
    {
        public string appDevVersion { get; set; } //Android version string can not be published

        public string apiUrl { get; set; }

        public bool enableMultiHub { get; set; }

        public bool exhibitionMode { get; set; }

        public override string ToString()
        {
            return $"apiUrl={apiUrl}\r\n enableMultiHub={enableMultiHub}, exhibitionMode={exhibitionMode}";
        }
    }
}
