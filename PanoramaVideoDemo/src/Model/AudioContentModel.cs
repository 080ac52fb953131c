/*
 * Describes how one audio source plays: looping, volume in percent and spatialization. Both
 * constructors start with looping off, volume 100 and spatialization on, and the second one also
 * sets the source id.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace PanoramaVideoDemo.Model
{
    public class AudioContentModel
    {
        public int audioSourceId { get; set; }

        public bool audioLoop { get; set; }

        public float audioVolumePercent { get; set; }

        /// <summary>
        /// With Populate, a JSON object that lacks this key still ends up true.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        //There are json made before audioSpatialize feature
        public bool audioSpatialize { get; set; }

        public AudioContentModel()
        {
            this.audioLoop = false;
            this.audioVolumePercent = 100;
            this.audioSpatialize = true;
        }

        public AudioContentModel(int sourceId) : this()
        {
            this.audioSourceId = sourceId;
        }
    }
}
