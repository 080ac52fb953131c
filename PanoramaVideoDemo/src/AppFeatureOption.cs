/*
 * Groups app-wide switches and defaults into nested static classes for behaviour defaults,
 * logging, experimental keys and test-only overrides. Most are consts or get-only auto-properties
 * fixed at build time. A few are computed on each read from the platform or editor state, and one
 * is a writable field.
 */
using GalvaRio;
using UnityEngine;

namespace PanoramaVideoDemo
{
	public static class AppFeatureOption
	{
		public static class DefaultBehaviourOptions
		{
			public const int DEFAULT_CAMERA_FOV_HORIZONTAL = 100;
			/// <summary>
			/// The _MS values are milliseconds, so 2000 is two seconds and 5000 is five.
			/// </summary>
			public const int DEFAULT_INPUT_GAZE_DELAYCLICK_MS = 2000;
			public const int DEFAULT_EXHIBITION_RESET_TIMER_MS = 5000;
			public const int DEFAULT_VIDEOHOTSPOT_SKIP_TIME_MS = 5000;
			public const Model.MediaQualityType DEFAULT_STREAMING_QUALITY = Model.MediaQualityType.resFullHD;
			public const float DOWNLOAD_STREAMING_LIMIT = 50.0f;
			public const float CAMERA_POINTER_DISTANCE = 5;
			/// <summary>
			/// Evaluated on each read: false only on Apple mobile platforms and true everywhere
			/// else.
			/// </summary>
			public static bool KEEP_CACHE_MENU_GRAPHIC { get { return (PlatformSpec.IsApple() && PlatformSpec.IsMobilePlatform()) ? false : true; } }
			public static bool NOSLEEP { get; } = true;
			public static bool HOTSPOT_EXTRA_FIELD { get; } = true;
			/// <summary>
			/// Evaluated on each read: false inside the editor and true in player builds.
			/// </summary>
			public static bool DELETE_SOURCE_ON_IMPORT { get { return Application.isEditor ? false : true; } }
			public static bool ENABLE_ERROR_REPORT { get; } = true;
			public static bool DISABLE_VRVIEW_ON_LOWPHONE { get; } = false;
			public static bool ALWAYS_CLEAR_CACHE { get; } = false;
			public static bool AUTOHIDE_CAMERA_POINTER_IN_STEREO_CONTENT { get; } = true;
			public static bool AUTOHIDE_EYEGAZE_POINTER { get; } = true;
			public static bool ENABLE_CAMERA_GAZE_VISUALPOINT { get; } = true;
			/// <summary>
			/// Unlike its neighbours, this is a mutable public static field, so code can switch it
			/// at runtime.
			/// </summary>
			public static bool ENABLE_VOICE_RECOGNITION = true;
		}

		public static class LogOptions
		{
			public const string FILENAME_ENABLELOG = "EnableLog.txt";
			/// <summary>
			/// There is no initializer, so every LogOptions switch is false and, being get-only,
			/// stays false.
			/// </summary>
			public static bool DISABLE_LOG_ONDEMAND { get; }
			public static bool DISABLE_OBJECTINFO { get; }
			public static bool ROOT_API_CONTENT { get; }
			public static bool SAVEDATA_CONTENT_LOAD { get; }
			public static bool SAVEDATA_CONTENT_SAVE { get; }
			public static bool MEDIASOURCE_SELECTION_WARNING { get; }
			public static bool SCENE_DELETE_DETAIL { get; }
		}

		public static class ExperimentFeatureOptions
		{
			public const string KEY_ALTERNATEVIEWPARAM = "NewViewParam";
			public static bool SHOW_SETTING_IN_LIBRARY { get; } = true;
			public const string KEY_NATIVESCENE_OBJNAME = "MainObjName";
			public const string KEY_NATIVESCENE_INSPOS = "InstantiatePosition";
			public static bool MODIFY_HOTSPOT_DYNAMICPPU { get; } = true;
		}

		/// <summary>
		/// Test overrides, all off except error reporting in the editor.
		/// </summary>
		public static class ProgramTestFeatureOptions
		{
			public static bool ENABLE_ERROR_REPORT_INEDITOR { get; } = true;
			public static bool USE_TEST_MOCKUP_API { get; } = false;
			public static bool FORCE_WATERMARK { get; } = false;
			public static bool FORCE_EXHIBITION { get; } = false;
		}
	}
}
