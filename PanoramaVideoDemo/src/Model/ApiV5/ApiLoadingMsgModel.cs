/*
 * One loading-screen message; converts to a rolling text group model, passing position, text,
 * duration and next unchanged.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiLoadingMsgModel
    {
        public int pos { get; set; }
        public string text { get; set; }
        public int duration { get; set; }
        public int next { get; set; }

        public RollingTextGroupModel CreateRollingTextModel()
        {
            return new RollingTextGroupModel(pos, text, duration, next);
        }
    }
}
