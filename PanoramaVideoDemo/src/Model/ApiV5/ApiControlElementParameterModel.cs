/*
 * Holds the target id from a control element's JSON attributes.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiControlElementParameterModel
    {
        public int targetMediaId { get; set; }
    }
}
