/*
 * API response carrying a success flag, logic variables and a timestamp.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiDeviceVariableResponse
    {
        public bool success { get; set; }
        public ApiLogicVariableModel[] items { get; set; }
        public long timestamp { get; set; }

    }
}
