/*
 * Holds the app's single shared state: settings loaded from storage, the current hub, the selected
 * scene, the offline flag and a queue of messages for the user. The static constructor builds the
 * one instance, which runs the compatibility helpers, loads hub, user, registry and hub library
 * data, and stamps the user setting with the app version. Other code then changes state through
 * the Set and Switch methods, some of which save the affected data and raise events for listeners.
 * Scene selection depends on InitSceneDataManager having supplied a manager first, since
 * SetSelectedScene asks it whether a scene exists.
 */
using System.Collections.Generic;
using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using PanoramaVideoDemo.Service;
using UnityEngine;

namespace PanoramaVideoDemo
{
    public class DataContainer
    {
        #region STATIC_ACCESS

        public static DataContainer instance { get; private set; }

        /// <summary>
        /// The type initializer runs once, on first use of DataContainer, so instance is set before
        /// any member is read.
        /// </summary>
        static DataContainer()
        {
            instance = new DataContainer();
        }

        private DataContainer()
        {
            Debug.Log("DataContainer static ctor called. DataContainer will be initialized");

            //Temporary deprecated field fix
            CompatibilityHelperService.TransferDeprecatedData();
            CompatibilityHelperService.SetupUnityJsonConverter();
            CompatibilityHelperService.AOTResolver();

            offlineMode = false;
            dataLoaded = false;

            // -1 is the value before any hub entry is chosen; SetHubEntry later replaces it with
            // an index into hubLibraryData.hubList.
            selectedHubIndex = -1;

            // appDeviceInfo must exist before LoadUserSetting runs, because UpdateUserSetting
            // copies appDeviceInfo.appVersion into the user setting.
            appDeviceInfo = new AppDeviceInfoModel();
            loadingRollingText = new List<RollingTextGroupModel>();

            hubSetting = HubSettingModel.LoadData(false);

            LoadUserSetting();

            registryData = RegistryData.LoadData(true);
            hubLibraryData = HubLibraryData.LoadData(true);
            appToUserMessage = new Queue<string>();
        }

        #endregion STATIC_ACCESS

        #region GLOBAL_VAR

        public AppDeviceInfoModel appDeviceInfo { get; private set; }

        public AppSettingModel appSettingSelf { get; private set; }

        public AppSettingModel appSetting { get; private set; }

        public HubSettingModel hubSetting { get; private set; }

        /// <summary>
        /// Reads appSettingSelf, not appSetting, which SetHubEntry replaces with the chosen hub's
        /// settings.
        /// </summary>
        public bool enableProjectLibrary
        {
            get { return appSettingSelf?.enableMultiHub ?? false; }
        }

        public bool exhibitionMode
        {
            get { return appSettingSelf?.exhibitionMode ?? false; }
        }

        public bool isDebugMode
        {
            get { return hubSetting?.debugMode ?? false; }
        }

        /// <summary>
        /// Exhibition mode overrides the user's choice: with exhibitionMode true this is false even
        /// when userSettingData.enableStreaming is true, and a missing user setting also gives
        /// false.
        /// </summary>
        public bool enableStreaming
        {
            get { return (userSettingData?.enableStreaming ?? false) && !exhibitionMode; ; }
        }

        public bool showWatermark
        {
            get { return hubSetting?.showWatermark ?? false; }
        }

        /// <summary>
        /// The app-wide default delay is used only while no hub setting is loaded.
        /// </summary>
        public int gazeClickDelayMS
        {
            get { return hubSetting?.gazeClickDelayMS ?? AppFeatureOption.DefaultBehaviourOptions.DEFAULT_INPUT_GAZE_DELAYCLICK_MS; }
        }

        public bool startAsStreaming { get; private set; }
        public bool offlineMode { get; private set; }

        public List<RollingTextGroupModel> loadingRollingText { get; private set; }

        private SceneDataManagerBase _sceneDataManager;

        /// <summary>
        /// The getter logs a warning but still returns null when no manager has been set, so
        /// callers must handle null themselves.
        /// </summary>
        public SceneDataManagerBase sceneDataManager
        {
            get
            {
                if (_sceneDataManager == null)
                {
                    Debug.LogWarning("DataContainer.instance.sceneDataManager called, which is still null!");
                }
                return _sceneDataManager;
            } private set
            {
                _sceneDataManager = value;
            }
        }

        #endregion GLOBAL_VAR

        #region USER_DATA

        public UserSettingData userSettingData { get; private set; }
        public RegistryData registryData { get; private set; }
        public HubLibraryData hubLibraryData { get; private set; }

        #endregion USER_DATA

        #region RUNTIME

        public int selectedHubIndex { get; private set; }
        public int selectedSceneId { get; private set; }
        public bool selectedSceneStreaming { get; private set; }
        public bool selectedSceneAutoPlay { get; private set; }
        public int selectedSceneStartPosition { get; private set; }

        public SceneCommandModel endSceneCommandOverride { get; private set; }

        public event System.Action appToUserMessageChangedEvent;

        public Queue<string> appToUserMessage
        {
            get; private set;
        }

        #endregion RUNTIME

        #region EVENT

        public event System.Action OnDataLoadedEvent;

        public event System.Action OnSettingChangedEvent;

        #endregion EVENT

        #region PERSISTANT_STATUS

        public bool appStarted { get; private set; }
        public bool dataLoaded { get; private set; }

        #endregion PERSISTANT_STATUS

        #region STATUS_UPDATE

        public void SetAppStart()
        {
            appStarted = true;
        }

        /// <summary>
        /// A null or empty hub name clears the manager instead of creating one.
        /// </summary>
        public void InitSceneDataManager(string newHubName)
        {
            if (string.IsNullOrEmpty(newHubName))
            {
                sceneDataManager = null;
                return;
            }

            sceneDataManager = SceneDataManager.CreateInstance(newHubName);
        }

        /// <summary>
        /// Outside the editor this only logs a warning; the manager is assigned either way.
        /// </summary>
        public void InitSceneDataManager(SceneDataManagerBase newManager)
        {
            if (!Application.isEditor)
            {
                Debug.LogWarning("DataContainer.InitSceneDataManager() This action should not be performed.");
            }

            sceneDataManager = newManager;
        }

        /// <summary>
        /// Returns early when already offline, so the offline notice is queued at most once per
        /// switch, and in exhibition mode no notice is queued at all. SwitchToOnlineMode resets the
        /// flag without any message.
        /// </summary>
        public void SwitchToOfflineMode()
        {
            if (offlineMode)
                return;

            if (!exhibitionMode)
            {
                AddUserMessage(GalvaRio.LocalizeReader.GetString("UserMessage_OfflineMode"));
            }

            offlineMode = true;
        }

        public void SwitchToOnlineMode()
        {
            offlineMode = false;
        }

        public void SetStartIsStream(bool result)
        {
            startAsStreaming = result;
        }

        public void SetAppSettingSelf(AppSettingModel model)
        {
            Debug.LogFormat("DataContainer.SetOriginalAppSetting() integrated AppSetting loaded. model=\r\n{0}", model);

            appSettingSelf = model;
        }

        public void SetAppSetting(AppSettingModel model)
        {
            Debug.LogFormat("DataContainer.SetAppSetting() AppSetting loaded. model=\r\n{0}", model);

            appSetting = model;
        }

        /// <summary>
        /// A null model is ignored and the current hubSetting stays. Each accepted model also
        /// updates the analytics ID, and it is written to storage only when saveHubSetting is true.
        /// </summary>
        public void SetHubSetting(HubSettingModel model, bool saveHubSetting = false)
        {
            if (model == null)
            {
                return;
            }

            Debug.LogFormat("DataContainer.SetHubSetting() HubSetting loaded. model=\r\n{0}", model);

            hubSetting = model;

            AppAnalytic.SetAnalyticId(hubSetting.analyticID);

            if (saveHubSetting)
                hubSetting?.SaveData();
        }

        /// <summary>
        /// ApplyUserSetting is subscribed to the setting's internal change event before
        /// UpdateUserSetting runs, so later internal changes are saved and re-raised as
        /// OnSettingChangedEvent.
        /// </summary>
        private void LoadUserSetting()
        {
            userSettingData = UserSettingData.LoadData(true);

            Debug.LogFormat("DataContainer.LoadUserSetting() UserSetting loaded. model=\r\n{0}", userSettingData);

            userSettingData.OnSettingChangedEventInternal += ApplyUserSetting;

            UpdateUserSetting();
        }

        /// <summary>
        /// Saves first, then notifies, so OnSettingChangedEvent listeners run after the data has
        /// been written.
        /// </summary>
        private void ApplyUserSetting()
        {
            userSettingData.SaveData();

            OnSettingChangedEvent?.Invoke();
        }

        /// <summary>
        /// Does nothing when there is no hub setting or no hub default; otherwise copies the hub
        /// defaults inside a SetEditing(true) and SetEditing(false) pair and marks hubValueInited.
        /// </summary>
        public void ResetUserSettingToDefault()
        {
            if (hubSetting?.defaultUserSettingData == null)
                return;

            Debug.Log("DataContainer.OverwriteUserSetting(): Overriding the user setting from hub default setting.");
            userSettingData.SetEditing(true);
            userSettingData.hubValueInited = true;
            userSettingData.SetValueFromSettingData(hubSetting.defaultUserSettingData);
            userSettingData.SetEditing(false);
        }

        /// <summary>
        /// A user setting whose main version number is below 17 is reset to program defaults and
        /// hubValueInited is cleared; for example, version 16 resets and version 17 keeps its
        /// values. Either way, saveVersion becomes the current app version.
        /// </summary>
        private void UpdateUserSetting()
        {
            userSettingData.SetEditing(true);
            if (userSettingData.GetMainVersionNumber() < 17)
            {
                Debug.LogWarning("DataContainer.LoadUserSetting(): user setting version is old. Set userSettings to program default.");
                userSettingData.hubValueInited = false;
                userSettingData.SetToDefault();
            }

            userSettingData.saveVersion = appDeviceInfo.appVersion;
            userSettingData.SetEditing(false);
        }

        /// <summary>
        /// The event fires before dataLoaded turns true, so handlers still read dataLoaded as false
        /// while they run.
        /// </summary>
        public void ConfirmDataLoaded()
        {
            OnDataLoadedEvent?.Invoke();
            dataLoaded = true;
        }

        public void SetPrepareScreen(List<RollingTextGroupModel> newRollingText)
        {
            loadingRollingText = newRollingText;
        }

        /// <summary>
        /// When the manager reports that newId does not exist, nothing changes and the previous
        /// selection stays.
        /// </summary>
        public void SetSelectedScene(int newId, bool isStreaming = false, int startPosition = 0, bool autoPlay = true, SceneCommandModel _endSceneCommandOverride = null)
        {
            if (sceneDataManager.SceneExist(newId))
            {
                selectedSceneId = newId;
                selectedSceneStreaming = isStreaming;
                selectedSceneStartPosition = startPosition;
                selectedSceneAutoPlay = autoPlay;
                endSceneCommandOverride = _endSceneCommandOverride;
            }
        }

        /// <summary>
        /// Clears the selection to id 0 with autoplay off, unlike SetSelectedScene, whose autoPlay
        /// defaults to true.
        /// </summary>
        public void RemoveSelectedScene()
        {
            selectedSceneId = 0;
            selectedSceneStreaming = false;
            selectedSceneStartPosition = 0;
            selectedSceneAutoPlay = false;
            endSceneCommandOverride = null;
        }

        public void SetRegistryCode(string newCode)
        {
            registryData.registrationCode = newCode;
            registryData.SaveData();
        }

        public void SaveHubEntryInfo(HubLibraryData newEntryData)
        {
            hubLibraryData = newEntryData;
            hubLibraryData.SaveData();
        }

        /// <summary>
        /// index selects an entry of hubLibraryData.hubList; that hub's apiSetting gets
        /// enableMultiHub forced to true and becomes appSetting.
        /// </summary>
        public void SetHubEntry(int index)
        {
            selectedHubIndex = index;

            var info = hubLibraryData.hubList[index];

            Debug.LogFormat("DataContainer.SetHubEntry() hub selected, info=\r\n{0}", hubLibraryData.hubList[index]);

            info.apiSetting.enableMultiHub = true;
            SetAppSetting(info.apiSetting);
        }

        /// <summary>
        /// A message already waiting in the queue is dropped, and the change event fires only when
        /// something was enqueued.
        /// </summary>
        public void AddUserMessage(string newMessage)
        {
            if (appToUserMessage.Contains(newMessage))
                return;

            appToUserMessage.Enqueue(newMessage);

            appToUserMessageChangedEvent?.Invoke();
        }

        /// <summary>
        /// Clearing the queue raises no appToUserMessageChangedEvent.
        /// </summary>
        public void ClearUserMessage()
        {
            appToUserMessage.Clear();
        }

        #endregion STATUS_UPDATE
    }
}
