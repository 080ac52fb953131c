/*
 * Converts an API variable action into a setVar logic action. The variable name becomes the id,
 * and the parameters are the operation followed by the value.
 */
using System.Collections.Generic;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiLogicActionModel
    {
        public string var { get; set; }
        public string operation { get; set; }
        public string value { get; set; }

        public LogicActionModel CreateLogicActionModel()
        {
            var model = new LogicActionModel();
            model.type = LogicActionModel.ActionType.setVar;
            model.idStr = var;
            // Order matters: index 0 is the operation, index 1 the value.
            model.parameters = new List<object> { operation, value };
            return model;
        }
    }
}
