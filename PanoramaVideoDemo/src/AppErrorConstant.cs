/*
 * Defines numeric error codes grouped by hundreds, plus an error callback delegate, a VR mode
 * change listener and a publish platform enum. Dividing any code here by 100 gives its group: 0
 * general, 1 server, 2 internet, 3 import, 4 preparation, 5 scene. The tens digit marks a
 * subgroup, so 521 falls under 520 video within scene.
 */
namespace PanoramaVideoDemo
{
    public static class AppErrorConstant
    {
        public const int ERROR_UNKNOWN = 0;
        public const int ERROR_PHONE_STORAGE_NOT_ENOUGH = 1;

        //Server
        public const int ERROR_SERVER = 100;
        public const int ERROR_SERVER_URL_NOT_VALID = 101;
        public const int ERROR_SERVER_API_PARSER_ERROR = 102;
        public const int ERROR_SERVER_API_JSON_DOWNLOAD_FAIL = 103;
        public const int ERROR_SERVER_API_APPLY = 104;
        /// <summary>
        /// 111 and 112 form a scene file subgroup under server errors.
        /// </summary>
        public const int ERROR_SERVER_API_SCENE_NOT_EXIST_FILE_SIZE_RETRIEVE = 111;
        public const int ERROR_SERVER_API_SCENE_NOT_EXIST_FILE_DOWNLOAD = 112;

        //API - Expire
        public const int ERROR_SERVER_API_EXPIRE = 120;

        //API - Variable
        public const int ERROR_SERVER_API_VARIABLE_ERROR = 130;
        public const int ERROR_SERVER_API_VARIABLE_SEND_ERROR = 131;

        //Internet/Connection
        public const int ERROR_INTERNET = 200;
        /// <summary>
        /// 201 is left unused between the group code and these two.
        /// </summary>
        public const int ERROR_INTERNET_FILE_DOWNLOAD_SIZE_FAIL = 202;
        public const int ERROR_INTERNET_FILE_DOWNLOAD_PROCESS_FAIL = 203;

        //Import
        public const int ERROR_IMPORT = 320;
        /// <summary>
        /// The import group starts at 320; 300 to 319 are unassigned.
        /// </summary>
        public const int ERROR_IMPORT_JSON_FAIL = 321;


        //Preparation
        public const int ERROR_PREPARE = 400;
        public const int ERROR_PREPARE_VIDEO_TEST_FAIL = 401;
        public const int ERROR_PREPARE_VIDEO_TEST_FAIL_PERFORMANCE = 402;
        public const int ERROR_PREPARE_VIDEO_TEST_FAIL_PROGRAMERROR = 403;
        public const int ERROR_PREPARE_STEP_URL_SIZE = 404;
        /// <summary>
        /// 410 and 411 form a start scene subgroup within preparation.
        /// </summary>
        public const int ERROR_PREPARE_START_SCENE_NOT_EXIST = 410;
        public const int ERROR_PREPARE_START_SCENE_CANT_START = 411;


        //Scene
        public const int ERROR_SCENE = 500;
        public const int ERROR_SCENE_MENU = 501;
        public const int ERROR_SCENE_IMAGE = 510;
        public const int ERROR_SCENE_IMAGE_SIZETOOLARGE = 511;
        public const int ERROR_SCENE_VIDEO = 520;
        public const int ERROR_SCENE_VIDEO_FILEPATH = 521;
        public const int ERROR_SCENE_VIDEO_PLAYEROBJ = 522;
    }//End of class

    /// <summary>
    /// The last two parameters default to empty strings, so a handler can be invoked with only a
    /// code and user message.
    /// </summary>
    public delegate void ErrorCallbackDel(int errorCode, string userMessage, string techMessage = "", string stackTrace = "");

    public interface IVRModeChangedListener
    {
        void OnVRModeChanged(bool enable);
    }//End of class

    /// <summary>
    /// None is 0, the enum's default value, so an unset field reads as None.
    /// </summary>
    public enum PublishPlatformType
    {
        None = 0,
        GooglePlayStore = 1,
        AppleAppStore = 2,
        Oculus = 3,
        Steam = 4,
        MicrosoftStore = 5,
    }
}
