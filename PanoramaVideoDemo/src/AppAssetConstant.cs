/*
 * Holds compile-time names of the app's scenes and project-relative prefab paths, so every caller
 * shares one spelling of each.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
	public static class AppAssetConstant
	{
		/// <summary>
		/// These are const, so their values are copied into calling code at compile time, and
		/// callers must be rebuilt after a value changes.
		/// </summary>
		public const string SCENE_NAME_SPLASH = "03SplashSphere";
		public const string SCENE_NAME_PROJECT_LIBRARY = "05ProjectLibrary";
		public const string SCENE_NAME_PREPARE = "10Prepare";
		public const string SCENE_NAME_IMAGE = "20ImageScene";
		public const string SCENE_NAME_IMAGE_3D = "21ImageStereoScene";
		public const string SCENE_NAME_VIDEO = "30VideoScene";
		public const string SCENE_NAME_VIDEO_3D = "31VideoStereoScene";
		public const string SCENE_NAME_NATIVE = "40UnityNativeScene";

		/// <summary>
		/// Project-relative prefab paths that must stay in step with where those prefabs actually
		/// sit.
		/// </summary>
		public const string ADDRESSABLE_PATH_FBAUDIOENGINE = "Assets/Core/MediaPlayer/FB360Audio/FBSpatialAudioEngine.prefab";
		public const string ADDRESSABLE_PATH_TBEAUDIO = "Assets/Core/MediaPlayer/FB360Audio/FBSpatialAudioGroup.prefab";
		public const string ADDRESSABLE_PATH_GOOGLEANALYTICS = "Assets/ExternalLibrary/GoogleAnalytics/GoogleAnalyticsV4/GAv4.prefab";
		public const string ADDRESSABLE_PATH_VOICERECOGNITION = "Assets/ExternalLibrary/ObmevelVoiceRecognise/Prefabs/VoiceRecognisePrefab.prefab";

		public const string ADDRESSABLE_PATH_BASEELEMENT_INTERACTIVE_EMPTY = "Assets/Core/MediaInteractive/BasicElements/InteractiveTrigger/InteractiveEmptyPrefab.prefab";
	}
}
