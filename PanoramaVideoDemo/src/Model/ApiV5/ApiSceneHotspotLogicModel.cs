/*
 * Hotspot logic from the API. conditions holds the showIf condition list, and events holds action
 * lists for activate, finish, correct and false. Both properties are read through
 * JsonObjectIgnoreArrayConverter.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiSceneHotspotLogicModel
    {
        [Newtonsoft.Json.JsonConverter(typeof(JsonObjectIgnoreArrayConverter<ApiSceneHotspotLogicConditionModel>))]
        public ApiSceneHotspotLogicConditionModel conditions { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(JsonObjectIgnoreArrayConverter<ApiSceneHotspotLogicEventsModel>))]
        public ApiSceneHotspotLogicEventsModel events { get; set; }

    }

    public class ApiSceneHotspotLogicConditionModel
    {
        public ApiLogicConditionModel[] showIf { get; set; }
    }
    public class ApiSceneHotspotLogicEventsModel
    {
        public ApiLogicActionModel[] onActivate { get; set; }
        public ApiLogicActionModel[] onFinish { get; set; }
        public ApiLogicActionModel[] onCorrect { get; set; }
        public ApiLogicActionModel[] onFalse { get; set; }
    }
}
