/*
 * Maps an API condition onto a condition token: operation becomes the operator string, var the
 * value name, and value the target value, all kept as raw strings.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiLogicConditionModel
    {
        public string var { get; set; }
        public string operation { get; set; }
        public string value { get; set; }

        public LogicConditionTokenModel CreateConditionTokenModel()
        {
            var model = new LogicConditionTokenModel();
            model.operString = operation;
            model.valName = var;
            model.targetValue = value;
            return model;
        }
    }
}
