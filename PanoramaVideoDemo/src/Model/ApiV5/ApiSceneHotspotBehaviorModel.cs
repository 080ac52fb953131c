/*
 * Quiz sub-models. An answer has text, correctness and optional audio, with volume defaulting to
 * 100 when absent. A media link names a target id as a string plus a start time.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiHotspotModel_QuizAnswer
    {
        public string text { get; set; }
        public bool correct { get; set; }

        public bool audioActive { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int audioUrl { get; set; }

        [System.ComponentModel.DefaultValue(100)]
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Populate)]
        public int volume { get; set; }
    }

    public class ApiHotspotModel_QuizSceneMediaLink
    {
        public string targetMediaId { get; set; }
        public int startTime { get; set; }
    }
}
