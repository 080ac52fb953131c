/*
 * Turns an API control element into a scene command. The type string is parsed into a CommandType
 * with none as the fallback. When attr is present, the parameters are replaced by
 * CreateCommandParameter's result.
 */
using GalvaRio;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiSceneControlElementModel
    {
        public string type { get; set; }
        public ApiControlElementParameterModel attr { get; set; }

        public SceneCommandModel CreateSceneCommandModel()
        {
            var cmdType = AppUtility.ParseStringToEnum<CommandType>(type, CommandType.none);
            var model = new SceneCommandModel(cmdType);
            // Without attr, the parameters the SceneCommandModel constructor set are kept. With
            // attr, any non-navigation type or negative target sets them to null.
            if (attr != null) model.parameters = CreateCommandParameter(cmdType);
            return model;
        }

        public SceneCommandParameterModel CreateCommandParameter(CommandType cmdType)
        {
            SceneCommandParameterModel param = null;
            switch (cmdType)
            {
                case CommandType.back:
                case CommandType.forward:
                case CommandType.home:
                case CommandType.previous:
                    // A negative target means no parameter object, so null is returned.
                    if (attr.targetMediaId < 0) break;
                    param = new SceneCommandParameterModel();
                    param.targetSceneEntry.targetSceneId = attr.targetMediaId;
                    // Jumps from a control element always start the target scene at 0 ms.
                    param.targetSceneEntry.targetSceneStartTimeMs = 0;
                    break;
            }
            return param;
        }
    }
}
