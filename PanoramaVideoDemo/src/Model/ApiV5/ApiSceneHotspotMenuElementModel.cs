/*
 * One menu entry from the API. CreateMenuElement builds the item from target id and title, then
 * adds start time, subtitle and cover image id. position, enabled, streaming and download are not
 * passed on.
 */
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using GalvaRio;
using Newtonsoft.Json;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiSceneHotspotMenuElementModel
    {
        public int targetMediaId { get; set; }
        public int position { get; set; }
        public int startTime { get; set; }
        public bool enabled { get; set; }

        public string title { get; set; }
        public string subtitle { get; set; }

        /// <summary>
        /// An integer media id; JSON null is skipped, leaving 0.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int coverUrl { get; set; }

        public bool streaming { get; set; }
        public bool download { get; set; }

        public MenuElementItemDataModel CreateMenuElement()
        {
            var model = new MenuElementItemDataModel(this.targetMediaId, this.title);
            // Assigned directly as milliseconds, with no seconds conversion.
            model.targetSceneEntry.targetSceneStartTimeMs = this.startTime;
            model.subtitle = this.subtitle;
            model.coverImageMediaId = this.coverUrl;
            return model;
        }
    }
}
