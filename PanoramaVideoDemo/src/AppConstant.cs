/*
 * Gathers the app's fixed settings as constants: a storage threshold, sorting layer names, folder
 * and file names, relative API paths, quality levels, camera depths, input limits, device name
 * strings, and hotspot timing and sizing values. Because they are const, their values are compiled
 * into every caller, so a change needs those callers rebuilt.
 */
namespace PanoramaVideoDemo
{
    public static class AppConstant
    {
        public const int APP_MINIMAL_STORAGE_MB = 30;

        /*Declare layering*/
        public const string SORTINGLAYER_DEFAULT = "Default";
        /// <summary>
        /// Two layer names; their spelling must match wherever these layers are defined.
        /// </summary>
        public const string SORTINGLAYER_BACKGROUND_MEDIA = "BackgroundMedia";

        /*Folder navigation and naming*/
        public const string FOLDER_NAME_IMPORT = "Player360ImportData";
        public const string FILE_NAME_HUBLIST = "HubList.json";
        public const string FILE_NAME_SETTING = "UserSetting.json";
        public const string FILE_NAME_HUBSETTING = "HubSetting.json";
        public const string FILE_NAME_REGISTRY = "Registry.json";
        public const string FOLDER_NAME_SCENEDATA = "SceneData";
        public const string FILE_NAME_MEDIASOURCE_LIST = "MediaSourceList.json"; //Folder inside FolderName_loadData
        public const string FILE_NAME_SCENELIST = "SceneList.json";
        /// <summary>
        /// Takes two format arguments, so string.Format(FILE_NAME_SCENEDATA_UNFORMAT, 3, "en")
        /// gives "Scene_3_en.json".
        /// </summary>
        public const string FILE_NAME_SCENEDATA_UNFORMAT = "Scene_{0}_{1}.json"; //sceneID_languageCode
        /// <summary>
        /// Takes one format argument, so string.Format(FILE_NAME_SCENELIST_WITH_HUBNAME, "Main")
        /// gives "SceneList_Main.json".
        /// </summary>
        public const string FILE_NAME_SCENELIST_WITH_HUBNAME = "SceneList_{0}.json";
        public const string FILE_NAME_LOGIC_SAVEDATA = "LogicSaveData.json";

        /*URL format*/
        public const string URL_SUB_ROOTV5_RELEASE = "/api/v5/media";
        /// <summary>
        /// The release and debug paths differ only by the "/debug" segment. All paths here begin
        /// with a slash, so the base address they are joined to needs no trailing slash.
        /// </summary>
        public const string URL_SUB_ROOTV5_DEBUG = "/api/v5/debug/media";
        public const string URL_SUB_DEVICE_REGISTRY = "/api/device";
        /// <summary>
        /// Differs from the path above only by the plural "devices".
        /// </summary>
        public const string URL_SUB_DEVICE_REGISTRY_SERIAL = "/api/devices"; //send serial number, return Device info
        public const string URL_SUB_BUGREPORT = "/api/device/report";
        public const string URL_SUB_DEVICE_VARIABLE = "/api/device/variables";

        /*Quality Level*/
        public const int QUALITY_LEVEL_NOVR_LOW = 0; //Default
        /// <summary>
        /// Quality levels run from 0 to 4 with no gaps, from non-VR up to desktop VR.
        /// </summary>
        public const int QUALITY_LEVEL_NOVR_HIGH = 1; //WebGL
        public const int QUALITY_LEVEL_VR_MOBILE_LOW = 2;
        public const int QUALITY_LEVEL_VR_MOBILE_HIGH = 3;
        public const int QUALITY_LEVEL_VR_DESKTOP = 4; //No quality limit

        /*Scene*/
        public const int CAMERA_DEPTH_NORMAL = 0;
        /// <summary>
        /// Depth 1 is higher than the normal 0; in Unity a camera with higher depth renders after
        /// one with lower depth.
        /// </summary>
        public const int CAMERA_DEPTH_LATER = 1; //VRStudioFirstPerson for Web VR Device

        /*scene*/
        public const int CAMERA_DEADZONE_DEGREE = 5;
        /// <summary>
        /// Floats rather than whole numbers; the horizontal limit is half the vertical one.
        /// </summary>
        public const float INPUT_SCREEN_LIMIT_HORIZONTAL = 0.1f;
        public const float INPUT_SCREEN_LIMIT_VERTICAL = 0.2f;

        /*VR Device*/
        public const string VR_DEVICE_NONE = "None";
        /// <summary>
        /// Casing differs between entries, so case-sensitive comparisons must use these exact
        /// spellings.
        /// </summary>
        public const string VR_DEVICE_CARDBOARD = "cardboard";
        public const string VR_DEVICE_DAYDREAM = "daydream";
        public const string VR_DEVICE_OCULUS = "Oculus";
        public const string VR_DEVICE_STEAMVR = "OpenVR";
        /// <summary>
        /// Audio device names are held apart from the VR device names above.
        /// </summary>
        public const string VR_AUDIO_RIFT = "Rift Audio";
        public const string VR_AUDIO_HTCVIVE = "HTC VIVE USB Audio";

        /*feature key*/
        public const string FEATURE_KEY_MEDIAINTERACTIVE = "SceneMediaInteractive";

        /*interactive*/
        public const string MEDIAINTERACTIVE_CUSTOM = "custom";

        /*hotspot timer state*/
        public const int HOTSPOT_VIDEO_SHOWTIME_BUFFER_LONG = 2000; //2s
        /// <summary>
        /// The long buffer is five times the short one (2000 / 400).
        /// </summary>
        public const int HOTSPOT_VIDEO_SHOWTIME_BUFFER_SHORT = 400; //0.4s

        /*hotspot UI size*/
        public const int UI_SIZE_MULTIPLY = 20;
        /// <summary>
        /// The UI multiplier is an int and the mesh multiplier a float, so integer math stays
        /// integer only with the first.
        /// </summary>
        public const float MESH_SIZE_MULTIPLY = 0.1f;
    }
}
