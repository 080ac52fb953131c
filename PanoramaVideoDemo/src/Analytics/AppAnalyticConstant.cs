/*
 * Holds string names for analytics events: a scene category with an enter action and a loading
 * screen string, and a media interactive category whose actions cover hotspot activation and
 * deactivation, external link visits and quiz answers.
 */
namespace PanoramaVideoDemo.Analytics
{
    public static class AppAnalyticConstant
    {
        public const string CATEGORY_SCENE = "Scenes";
        public const string ACTION_SCENE_ENTER = "Enter";
        public const string SCREEN_PREPARE = "Loading_";

        /*Interactive*/
        public const string CATEGORY_MEDIAINTERACTIVE = "MediaInteractive";
        /// <summary>
        /// These action names are plain words with no category prefix, so the category string is
        /// what tells them apart.
        /// </summary>
        public const string ACTION_MEDIAINTERACTIVE_HOTSPOT_ACTIVATE = "Activate";
        public const string ACTION_MEDIAINTERACTIVE_HOTSPOT_DEACTIVATE = "Deactivate";
        public const string ACTION_MEDIAINTERACTIVE_EXTERNALLINK_VISIT = "Visit";
        public const string ACTION_MEDIAINTERACTIVE_QUIZ_ANSWER = "Answer";
    }//End of class
}
