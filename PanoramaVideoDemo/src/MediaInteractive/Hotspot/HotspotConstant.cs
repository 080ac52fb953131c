/*
 * Holds string keys for hotspot models and for hotspot logic conditions and actions.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public static class HotspotConstant
    {
        /*MediaInteractive*/
        public const string PARAM_HOTSPOT = "HotspotModel";
        public const string PARAM_HOTSPOT_QUIZ = "HotspotQuizModel";

        //hotspot json
        public const string PARAM_HOTSPOT_MENU = "MenuModel";
        public const string PARAM_HOTSPOT_SETTING = "SettingModel";

        /*Hotspot Logic*/
        public const string LOGIC_PARAM_CONDITION_SHOWIF = "showIf";
        /// <summary>
        /// Logic keys are camelCase while model keys are PascalCase; each must match its data
        /// exactly.
        /// </summary>
        public const string LOGIC_PARAM_ACTION_ONACTIVATE = "onActivate";
        public const string LOGIC_PARAM_ACTION_ONFINISH = "onFinish";
        public const string LOGIC_PARAM_ACTION_ONCORRECT = "onCorrect";
        public const string LOGIC_PARAM_ACTION_ONFALSE = "onFalse";
    }//End of class
}
