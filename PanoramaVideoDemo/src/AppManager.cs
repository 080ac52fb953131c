/*
 * Keeps one application-wide manager alive across scene loads and prepares the app in Awake. Awake
 * runs in a fixed order: it loads the app and hub settings into DataContainer, sets the quality
 * level, logs device information, loads feature assets and analytics, and sets the pooling parent.
 * Start refreshes the VR view and maps the Escape key to back navigation through
 * NavigationManager. After that, the manager forwards Unity's per-frame callbacks to
 * VRSystemManager and raises static events for focus, pause, readiness to sleep and each frame's
 * tick. Sleep prevention is counted by string keys, and in exhibition mode a long loss of focus
 * restarts the app.
 */
using System.Collections.Generic;
using UnityEngine;
using GalvaRio.CustomInput;
using System.Collections;
using Newtonsoft.Json;
using System;
using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.VRSystem;
using GalvaRio;
using GalvaRio.ObjectPool;

#pragma warning disable CS0618 // Type or member is obsolete

namespace PanoramaVideoDemo
{
    public class AppManager : MonoBehaviour
    {
        #region Inspector
        /// <summary>
        /// JSON text for the app setting. It is parsed only when DataContainer holds no app setting
        /// yet.
        /// </summary>
        [SerializeField] private TextAsset appSettingTextAsset;
        /// <summary>
        /// Optional JSON for the hub setting. When it is unassigned,
        /// HubSettingModel.CreateDefault() is used instead.
        /// </summary>
        [SerializeField] private TextAsset hubDefaultSettingTextAsset;
        /// <summary>
        /// Start maps the Escape key on this device to the KEY_BACK action.
        /// </summary>
        [SerializeField] private KeyInputDevice backButtonInputDevice;
        /// <summary>
        /// Reacts to KEY_BACK key-up by calling BackButtonStateUp.
        /// </summary>
        [SerializeField] private KeyInputReaction backButtonInputReaction;
        /// <summary>
        /// Handed to ObjectPoolSystem as the pooling parent at the end of Awake.
        /// </summary>
        [SerializeField, Space(10)] private Transform objectPoolContainer;
        #endregion Inspector

        /// <summary>
        /// The action name is shared by the device mapping and the reaction in
        /// Start_InitiateBackButton, so both must use this same string.
        /// </summary>
        const string KEY_BACK = "back";
        public static AppManager instance { get; private set; }
        /// <summary>
        /// Each key is one reason the screen must stay awake. Because this is a set, adding the
        /// same key twice still counts once, and SetPreventSleep decides the sleep timeout from the
        /// count.
        /// </summary>
        private HashSet<string> preventSleepKeys;
        /// <summary>
        /// MaxValue means "not currently unfocused". DateTime.Now minus MaxValue is negative, so
        /// the exhibition reset check cannot pass until an unfocus has stored a real time.
        /// </summary>
        private DateTime lastFocusTime = DateTime.MaxValue;
        #region Events
        public static event Action<bool> onAppFocusEvent;
        /// <summary>
        /// Raised by SetPreventSleep: true when no prevent keys remain, false otherwise.
        /// </summary>
        public static event Action<bool> onAppReadyToPauseEvent;
        public static event Action<bool> onAppPauseEvent;
        /// <summary>
        /// Raised in LateUpdate once per frame while any subscriber exists.
        /// </summary>
        public static event Action onAppTickEvent;
        #endregion Events


        #region Application Entry
        private void Awake()
        {
            // The first manager persists across scene loads. Any later copy destroys itself and
            // returns before subscribing or re-running setup, so setup happens once per session.
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Forwards Unity exceptions to ReportAppException. OnDestroy removes this
            // subscription.
            Application.logMessageReceived += ReportAppException;

            // Basic 
            LogService.SetLogAvailability();
            // Must exist before SetPreventSleep uses it. That method checks only that instance is
            // set.
            preventSleepKeys = new HashSet<string>();
            // Runs before LogAppStartInfo because the log reads appDeviceInfo.appVersion, which is
            // set here from appDevVersion.
            LoadInitialSetting();
            SetQuality();
            LogAppStartInfo();

            // Controller
            InitExtraFeature();

            
            ObjectPoolSystem.SetPoolingParent(objectPoolContainer);
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= ReportAppException;
        }
        #endregion Application Entry


        #region Initiation
        /// <summary>
        /// Never returns null. If reading the arguments throws or yields null, an empty array is
        /// returned.
        /// </summary>
        private string[] GetCmdArgs()
        {
            var args = (string[])null;
            try
            {
                args = Environment.GetCommandLineArgs();
            }
            catch (Exception)
            {
            }

            if (args == null)
            {
                args = new string[0];
            }
            return args;
        }

        private void LogAppStartInfo()
        {
            Dictionary<string, string> logDict = new Dictionary<string, string>()
            {
                { "Application.version", Application.version },
                { "App Actual Version", DataContainer.instance.appDeviceInfo.appVersion },
            };
            logDict.Add("Application.internetReachability", Application.internetReachability.ToString());
            logDict.Add("AppDeviceInfoModel", DataContainer.instance.appDeviceInfo.GetFullString());
            logDict.Add("Application.installMode", Application.installMode.ToString());
            logDict.Add("Application.installerName", Application.installerName);
            logDict.Add("Application.persistentDataPath", Application.persistentDataPath);
            // When the disk query fails, this logs the fallback value of 4096.
            logDict.Add("DiskUtils.CheckAvailableSpace", GetAvailableStorageSpaceMB().ToString());

            logDict.Add("SystemInfo.maxTextureSize", SystemInfo.maxTextureSize.ToString());
            logDict.Add("SystemInfo.systemMemorySize", SystemInfo.systemMemorySize.ToString());
            logDict.Add("SystemInfo.graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString());
            logDict.Add("SystemInfo.graphicsUVStartsAtTop", SystemInfo.graphicsUVStartsAtTop.ToString());
            var audioSetting = AudioSettings.GetConfiguration();
            logDict.Add("AudioSettings.dspBufferSize", audioSetting.dspBufferSize.ToString());
            logDict.Add("Input.mousePresent", Input.mousePresent.ToString());
            logDict.Add("ScreenSize", Screen.width + "*" + Screen.height);

            // Command-line arguments are logged only on Windows.
            if (PlatformSpec.IsWindows())
            {
                logDict.Add("Arguments", GetCmdArgs().EnumerableToString(false));
            }

            LogService.PrintDictLog("App started. Here are the infos", logDict);
        }

        private void LoadInitialSetting()
        {
            #region App Setting
            // Parsing is skipped when a setting is already present, so an existing DataContainer
            // value is kept.
            if (DataContainer.instance.appSetting == null)
            {
                var setting = APICommunicationService.GetAppSettingFromText(appSettingTextAsset.text);
                // Load Version based app setting
                DataContainer.instance.SetAppSettingSelf(setting);
                DataContainer.instance.SetAppSetting(setting);
                // The device version comes from the setting's appDevVersion rather than from
                // Application.version.
                DataContainer.instance.appDeviceInfo.SetVersion(setting.appDevVersion);
            }

            #endregion App Setting

            #region Hub Setting
            if (DataContainer.instance.hubSetting == null)
            {
                if (hubDefaultSettingTextAsset != null)
                {
                    // The text is trimmed before deserializing.
                    var setting = JsonConvert.DeserializeObject<HubSettingModel>(hubDefaultSettingTextAsset.text.Trim());
                    DataContainer.instance.SetHubSetting(setting, false);
                }
                else
                {
                    Debug.LogWarning("AppManager.LoadInitialSetting(): hubDefaultSettingTextAsset not exist, create app default.");
                    // Falls back to a code-built default hub setting when no asset is assigned.
                    DataContainer.instance.SetHubSetting(HubSettingModel.CreateDefault(), false);
                }
            }
            #endregion Hub Setting
        }

        private void InitExtraFeature()
        {
            DefaultMediaAssetContainer.Load();
            AppFeatureAsset.Load();

            // Analytics start after the media and feature assets have loaded.
            AppAnalytic.Initialize();
        }

        private void SetQuality()
        {
            // The Windows player uses a maximized window rather than exclusive fullscreen.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
                Screen.fullScreen = false;
            }

            // Quality is chosen by case: level 3 in the editor; without an XR system, the low or
            // high constant depending on whether the platform is mobile; otherwise the level
            // suggested by VRSystemManager.
            if (PlatformSpec.IsEditor())
            {
                // Editor's choice
                QualitySettings.SetQualityLevel(3, true);   // Use ultra as default
            }
            else if (VRSystemManager.xrSystem == XRSystemType.NoneVR)
            {
                // No xrSystem (for problem solve)
                if (PlatformSpec.IsMobilePlatform())
                {
                    QualitySettings.SetQualityLevel(AppConstant.QUALITY_LEVEL_NOVR_LOW, true);
                }
                else
                {
                    QualitySettings.SetQualityLevel(AppConstant.QUALITY_LEVEL_NOVR_HIGH, true);
                }
            }
            else
            {
                QualitySettings.SetQualityLevel(VRSystemManager.suggestQualityLevel, true);
            }

            // Logs the level's name by indexing QualitySettings.names with the current level.
            Debug.LogFormat("AppManager.SetQuality(): quality set to {0}", QualitySettings.names[QualitySettings.GetQualityLevel()]);
        }

        /// <summary>
        /// Start runs after Awake, so the settings and quality level are already in place when the
        /// VR view refreshes.
        /// </summary>
        private void Start()
        {
            VRSystemManager.RefreshVRView();
            Start_InitiateBackButton();
        }

        private void Start_InitiateBackButton()
        {
            backButtonInputDevice.AddKeyAction(KeyCode.Escape.ToString(), KEY_BACK);
            // Only a key-up callback is registered; the key-down slot is null.
            backButtonInputReaction.AddKeyDownUpEvent(KEY_BACK, null, BackButtonStateUp);
        }
        #endregion Initiation


        #region Unity Event
        private void BackButtonStateUp()
        {
            Debug.Log("AppManager.BackButtonStateUp() back button clicked.");
            NavigationManager.DoBackClick();
        }

        /// <summary>
        /// True when no AppManager has run Awake, meaning the current scene is running without the
        /// manager.
        /// </summary>
        public static bool IsSceneTestMode()
        {
            return instance == null;
        }

        /// <summary>
        /// Returns free space in megabytes for the path "C:/" on every platform. If the query
        /// throws, it logs the error and returns 4096.
        /// </summary>
        public static int GetAvailableStorageSpaceMB()
        {
            int freeSpaceMB = 4096;     // minimum app buffer 4GB

            try
            {
                freeSpaceMB = SimpleDiskUtils.DiskUtils.CheckAvailableSpace("C:/");
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("DiskUtils.CheckAvailableSpace() is not useable!!!!!!! error={0}", ex.Message);
            }

            return freeSpaceMB;
        }

        private void OnApplicationQuit()
        {
            NavigationManager.AppExitCalled();
        }

        private void Update()
        {
            VRSystemManager.Update();
        }

        private void FixedUpdate()
        {
            VRSystemManager.FixedUpdate();
        }

        private void LateUpdate()
        {
            // An event with no subscribers is null, so it is checked before invoking. The same
            // check is made before every other event here.
            if (onAppTickEvent != null)
            {
                onAppTickEvent();
            }
        }

        /// <summary>
        /// Reference-counted sleep control. For example, with keys "video" and "download" added,
        /// the count is 2 and the screen never sleeps. Removing "video" leaves a count of 1.
        /// Removing "download" brings the count to 0, which restores the system timeout and raises
        /// onAppReadyToPauseEvent(true). Removing a key that is absent changes nothing. Calls are
        /// ignored before any manager exists.
        /// </summary>
        public static void SetPreventSleep(bool prevent, string preventKey)
        {
            if (instance == null)
            {
                // Not enabled, ignore.
                return;
            }

            if (prevent)
            {
                instance.preventSleepKeys.Add(preventKey);
            }
            else
            {
                instance.preventSleepKeys.Remove(preventKey);
            }

            int count = instance.preventSleepKeys.Count;
            // The NOSLEEP option forces NeverSleep regardless of the count. The readiness event
            // below still follows the count.
            if (AppFeatureOption.DefaultBehaviourOptions.NOSLEEP)
            {
                // Overridden, app won't sleep
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
            else if(count <= 0)
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
            else
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }


            // The readiness event is raised on every call, even when the state has not changed.
            if (count <= 0)
            {
                Debug.LogFormat("AppManager.SetPreventSleep() app is safe to sleep. preventSleepCount={0}", count);
                if (onAppReadyToPauseEvent != null)
                {
                    onAppReadyToPauseEvent(true);
                }
            }
            else
            {
                Debug.LogFormat("AppManager.SetPreventSleep() app can't sleep right now. preventSleepCount={0}", count);
                if (onAppReadyToPauseEvent != null)
                {
                    onAppReadyToPauseEvent(false);
                }
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            // Only logs. onAppFocusEvent is raised solely by FireAppFocusChangeEvent.
            Debug.LogFormat("OnApplicationFocus called focused={0}", focus);
        }

        private void OnApplicationPause(bool pause)
        {
            Debug.LogFormat("OnApplicationPause called, paused={0}", pause);
            if (onAppPauseEvent != null)
            {
                // Forwards Unity's pause state unchanged to subscribers.
                onAppPauseEvent(pause);
            }
        }

        public void FireAppFocusChangeEvent(bool isFocused)
        {
            Debug.LogFormat("AppManager.FireAppFocusChangeEvent() event triggered, isFocused={0}", isFocused);
            if (onAppFocusEvent != null)
            {
                onAppFocusEvent(isFocused);
            }

            // The restart timer runs only when exhibition mode is on and the app has started.
            // Subscribers are notified in either case.
            if (DataContainer.instance.exhibitionMode && DataContainer.instance.appStarted)
            {
                // Vive Focus will cause app focus lost because of System menu open / close
                // So we only restart when it focus lost for a period of time.
                if (isFocused)
                {
                    // With appResetTimerMS = 30000, losing focus at 10:00:00 and regaining it at
                    // 10:00:45 gives 45 s, which is more than 30 s, so the app restarts. Regaining
                    // focus at 10:00:10 does not restart it.
                    if (DateTime.Now - lastFocusTime > new TimeSpan(0, 0, 0, 0, DataContainer.instance.hubSetting.appResetTimerMS))
                    {
                        Debug.Log("AppManager.FireAppFocusChangeEvent() exhibition mode, unfocused time more than defined, restart app.");
                        NavigationManager.ExhibitionRestartApp();
                    }
                    // Resets the marker so that further focused events without a new unfocus
                    // cannot trigger another restart.
                    lastFocusTime = DateTime.MaxValue;
                }
                else
                {
                    // Each unfocused event overwrites the stored time, so the interval is measured
                    // from the most recent one.
                    lastFocusTime = DateTime.Now;
                }
            }
        }

        private void ReportAppException(string condition, string stackTrace, UnityEngine.LogType type)
        {
            if (type == UnityEngine.LogType.Exception)
            {
                // Only LogType.Exception is reported; errors, asserts and warnings are not sent.
                APICommunicationService.ReportError(AppErrorConstant.ERROR_UNKNOWN, string.Empty, "Unity Exception: \r\n" + condition, stackTrace, null, null);
            }
        }

        /// <summary>
        /// A coroutine that must be started with StartCoroutine. It waits in scaled time, then
        /// invokes the callback if it is not null.
        /// </summary>
        public IEnumerator DelayMethod(float second, Action callBack)
        {
            yield return new WaitForSeconds(second);
            if (callBack != null)
            {
                callBack();
            }
        }
        #endregion Unity Event
    }
}
#pragma warning restore CS0618 // Type or member is obsolete
