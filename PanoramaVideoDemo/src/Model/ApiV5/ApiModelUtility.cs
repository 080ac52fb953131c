/*
 * Converts the API's integer jump action into a scene command. -1 means back, 0 means no command
 * (null), and any other value, including negatives below -1, is a forward jump to that scene id.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public static class ApiModelUtility
    {
        public static SceneCommandModel ApiSceneJumpActionIntToCmdModel(int apiCommandInt)
        {
            SceneCommandModel model;
            if (apiCommandInt == -1)
            {
                model = new SceneCommandModel(CommandType.back);
            }
            else if (apiCommandInt == 0)
            {
                model = null;
            }
            else
            {
                model = new SceneCommandModel(CommandType.forward);
                model.parameters.targetSceneEntry.targetSceneId = apiCommandInt;
            }
            return model;
        }
    }
}
