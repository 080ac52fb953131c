/*
 * Marker placement, timing and trigger for a hotspot. After deserialization it derives millisecond
 * times, converts the API position into the app's coordinates and maps the trigger string to a
 * trigger type.
 */
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using System.Runtime.Serialization;
using GalvaRio;
using Newtonsoft.Json;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiSceneHotspotMarkerModel
    {
        public string label { get; set; }
        public string labelShow { get; set; }

        public string colorTheme { get; set; }

        public float startTime { get; set; }
        public float endTime { get; set; }
        [JsonIgnore]
        public int startTimeMS { get; set; }
        [JsonIgnore]
        public int endTimeMS { get; set; }
        public float posLon { get; set; }
        public float posLat { get; set; }
        public float posDis { get; set; }

        /// <summary>
        /// JSON null is skipped, leaving the icon id at 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int icon { get; set; }
        public float iconSize { get; set; }
        public string trigger { get; set; }
        [JsonIgnore]
        public HotspotTriggerType triggerType { get; set; }

        public bool autoplay { get; set; }

        public bool hideCloseBtn { get; set; }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Seconds to milliseconds, truncated: 2.5 s gives 2500.
            startTimeMS = (int)(startTime * 1000f);
            endTimeMS = (int)(endTime * 1000f);
            // Rewrites posLon and posLat in place, so it must run only once per deserialized
            // object.
            TranslateCoordinate();
            switch (trigger)
            {
                case "instant":
                    triggerType = HotspotTriggerType.instant;
                    break;
                case "gazeDelay":
                    triggerType = HotspotTriggerType.gazeDelay;
                    break;
                // Unknown or missing trigger strings fall back to gazeDelay.
                default:
                    triggerType = HotspotTriggerType.gazeDelay;
                    break;
            }
        }

        private void TranslateCoordinate()
        {
            // Sign flip, e.g. 30 becomes -30.
            posLon = -posLon;
            // Remapped by GalvaRio's Mapping with source range 0..180 and target range 90..-90.
            posLat = posLat.Mapping(0, 180, 90, -90);
        }
    }
}
