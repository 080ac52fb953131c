/*
 * A logic variable as the API sends it: name, string value, scope string and the id of the object
 * that scope refers to.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiLogicVariableModel
    {
        public static string SCOPE_SCENE = "scene";
        public static string SCOPE_GLOBAL = "persistent";

        public string var { get; set; }
        public string value { get; set; }
        public string scope { get; set; }
        public int scopeObjectId { get; set; }
    }
}
