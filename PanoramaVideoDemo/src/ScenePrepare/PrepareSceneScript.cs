/*
 * Runs the loading scene that decides how the first scene is obtained, then hands off to it. Awake
 * prepares the cache and the scene data for the hub named in the root API URL and resets the
 * status flags. Start subscribes to the data-load events and launches ProcessSplash. That
 * coroutine waits in fixed order: the video compatibility test, data loading, the
 * download-or-stream choice, download completion, the start-scene check and the clearing of any
 * error. Event handlers, the dialog callback and download callbacks communicate with it only
 * through the shared flags it polls. Every error goes through OnPrepareErrorAction, which switches
 * to offline mode when a previously downloaded start scene exists, or shows a blocking error
 * dialog when it doesn't.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.SceneSplash;
using PanoramaVideoDemo.UserHUD;
using PanoramaVideoDemo.VRSystem;
using GalvaRio;
using GalvaRio.Network;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.UserHUD.HUDDialog;

namespace PanoramaVideoDemo.ScenePrepare {

    public class PrepareSceneScript : MonoBehaviour {

        // ---- field ----
        private ErrorCallbackDel ErrorCallback;

        /// <summary>
        /// Forced to false outside the editor; when true, LoadingFinish returns and the scene stays
        /// on the loading screen.
        /// </summary>
        [SerializeField] private bool stayInSplashToTest = false;

        [Space(10)]
        [SerializeField] private APIUpdater apiUpdater = null;
        [SerializeField] private CheckVideoCompatScript videoTestScript = null;

        [Space(10)]
        [SerializeField] private PrepareStatusController prepareController = null;

        [Space(10)]
        [SerializeField] private DefaultSphereTextureSetter textureSetter = null;
        [SerializeField] private Texture2D multiHubSphereTexture = null;
        [SerializeField] private Texture2D splashTexture = null;

        [Space(10)]
        [SerializeField] protected SimpleSwitchAnimationBase sceneOpenCloseAnim = null;
        [SerializeField] protected DownloadDialogScript downloadDialogPrefab = null;

        [Space(10)]
        [SerializeField] protected PrepareSceneDialogProcessor dialogProcessor = null;

        private bool processStarted { get; set; }
        private ObjectInfo objectInfo;

        private bool downloadAllMedia = false;
        private DownloadDialogScript downloadDialog = null;
        /// <summary>
        /// Set by the dialog callback, or directly by AnalyseData when no dialog is needed;
        /// ProcessSplash waits on it before acting on the choice.
        /// </summary>
        private bool dialogAnswered = false;
        /// <summary>
        /// Chooses streaming over local files, both for the start-scene lookup and for the final
        /// scene load.
        /// </summary>
        private bool dialogAnswerStreaming = false;
        /// <summary>
        /// Set by a successful load or by the offline fallback; a failed load leaves it false, so
        /// ProcessSplash waits until the error handler sets it.
        /// </summary>
        private bool dataLoaded = false;
        private bool dataLoadSuccess = false;
        /// <summary>
        /// True while the start content still has to be fetched; cleared when the download
        /// succeeds, when streaming is chosen, or by the offline fallback.
        /// </summary>
        private bool cachingFirstScreen = false;
        private SceneDataModel startScene = null;
        private SceneDataModel downloadScene = null;

        /// <summary>
        /// Set on every error and cleared only by the offline fallback, so an unrecovered error
        /// keeps ProcessSplash waiting and the error dialog stays in control.
        /// </summary>
        private bool errorMark = false;

        /// <summary>
        /// Recorded half a second after the video test finishes; DelaySwitchScene measures its 3 s
        /// minimum from here.
        /// </summary>
        private float startTime = 0f;
        /// <summary>
        /// Set when the start scene fails NavigationManager's check, and set before reporting, so
        /// that the error handler skips the offline fallback.
        /// </summary>
        private bool blockStart = false;

        private float totalFileSize = 0;

        // ---- methods ----

        private void Awake() {

            NavigationManager.CallForInstance();
    
            DataContainer.instance.SetAppStart();

            // The hub name derived from the root URL keys both the cache processor and the scene
            // data manager.
            string urlStr = APICommunicationService.GetRootUrl();
            string hubName = APICommunicationService.GetHubName(urlStr);
            CacheManager.SetCacheProcessor(new StudioCacheProcessor(hubName));

            DataContainer.instance.InitSceneDataManager(hubName);

            // The progress bar, error area and loading animation start hidden; SetShowError(null)
            // hides the area without latching the controller's error flag.
            prepareController.SetEnableProgressObject(false);
            prepareController.SetShowError(null);
            prepareController.SetEnableLoadingAnim(false);

            dataLoaded = false;
            dataLoadSuccess = false;
            cachingFirstScreen = false;
            dialogAnswered = false;
            dialogAnswerStreaming = false;
            errorMark = false;
            blockStart = false;
            processStarted = false;
           
            // The two textures are passed in swapped order depending on whether the project
            // library is enabled.
            if (DataContainer.instance.enableProjectLibrary) {
                textureSetter.SetInitTexture(this.multiHubSphereTexture, this.splashTexture);
            }else {
                textureSetter.SetInitTexture(this.splashTexture, this.multiHubSphereTexture);
            }
        
            if (!Application.isEditor) {
                stayInSplashToTest = false;
            }

            // ObjectInfo is only looked up in the editor, so AnalyseData's debug line is skipped
            // elsewhere.
            if (Application.isEditor && !AppFeatureOption.LogOptions.DISABLE_OBJECTINFO) {
                objectInfo = GetComponent<ObjectInfo>();
            }

            ErrorCallback = OnPrepareErrorAction;
        }

        protected void Start() {
            // Both handlers are attached before the coroutine starts, because the coroutine only
            // polls the flags they set.
            apiUpdater.onDataLoadErrorEvent += OnDataLoaded_Fail;
            DataContainer.instance.OnDataLoadedEvent += OnDataLoaded_Success;

            UserRigManager.ShowVisualObjects(true);

            LoadHUDControl();
            // CancelWith stops the sequence if this GameObject is destroyed.
            Timing.RunCoroutine(ProcessSplash().CancelWith(gameObject));
        }

        private void OnDestroy() {
            DataContainer.instance.OnDataLoadedEvent -= this.OnDataLoaded_Success;
        }

        private void LoadHUDControl() {
            UserHUDManager.instance.SetNewElementDataDict(GetControlElement());
            UserHUDManager.instance.InitializeElements();
            UserHUDManager.instance.SwitchHUDShow(true);
        }

        /// <summary>
        /// Returns either an empty list or a single return-to-library button, which is added only
        /// when the library is enabled and its show condition is not "never".
        /// </summary>
        private List<MediaInteractionDataModel> GetControlElement() {
            List<MediaInteractionDataModel> controlData = new List<MediaInteractionDataModel>();

            var debugMode = DataContainer.instance.isDebugMode;

            if (DataContainer.instance.enableProjectLibrary) {
                if (DataContainer.instance.hubLibraryData.showProjectLibraryButton != Model.UserData.HubLibraryData.ShowLibraryButtonCondition.never) {
                    controlData.Add(UserHUDManager.GetReturnToLibraryButtonModel());
                }
            }

            return controlData;
        }
        
        private IEnumerator<float> ProcessSplash() {
            processStarted = true;

            if (DataContainer.instance.hubSetting != null) {
                // When hubSetting is missing here, the animation stays hidden until
                // OnDataLoaded_Success sets it.
                prepareController.SetEnableLoadingAnim(!DataContainer.instance.hubSetting.disableStartAnimation);
            }

            yield return Timing.WaitForOneFrame;

            UserRigManager.GetActiveCameraBehaviour().LookAtCenterForward();

            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;

            // wait until video compat test is complete
            while (!videoTestScript.videoTestFinished) {
                // The compatibility test is polled once per second.
                yield return Timing.WaitForSeconds(1f);
            }

            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;

            // A failed test is only logged and reported; preparation continues.
            if (!videoTestScript.videoTestSuccess) {
                Debug.LogError($"PrepareSceneScript.ProcessSplash(): Test video compability failed");
                ReportError(CheckVideoCompatScript.errorCode, String.Empty, "Test video compability failed.\r\n " + CheckVideoCompatScript.errorMsg, String.Empty);
            }
            else {
                Debug.Log($"PrepareSceneScript.ProcessSplash(): Test video compability success");
            }

            yield return Timing.WaitForSeconds(0.5f);

            // The loading-screen minimum is timed from here rather than from scene start.
            startTime = Time.unscaledTime;

            // wait for API and json loaded
            while (!dataLoaded) {
                yield return Timing.WaitForOneFrame;
            }

            yield return Timing.WaitForOneFrame;

            // data loaded, analyse through data to get config
            if (dataLoadSuccess) {
                // Skipped after the offline fallback, which leaves dataLoadSuccess false and has
                // already cleared the caching flag.
                AnalyseData();
            }

            yield return Timing.WaitForOneFrame;

            // user need to do some selections
            if (cachingFirstScreen) {
                // The dialog's answer, or AnalyseData's automatic choice, is needed before
                // ProcessDialogResult can start a download or pick streaming.
                while (!dialogAnswered) {
                    yield return Timing.WaitForOneFrame;
                }
                ProcessDialogResult(downloadScene.id);
            }
            yield return Timing.WaitForOneFrame;

            // Waits for the download to succeed or for streaming to be chosen; a failed download
            // goes to the error handler instead.
            while (cachingFirstScreen) {
                yield return Timing.WaitForOneFrame;
            }

            yield return Timing.WaitForOneFrame;

            // This uses the same streaming flag that DelaySwitchScene later uses to pick the
            // scene, so the check matches the scene that will actually load.
            if (!NavigationManager.CanStartLoadScene(DataContainer.instance.sceneDataManager.GetStartSceneData(dialogAnswerStreaming).id, dialogAnswerStreaming)) {
                // Set before the callback, so that OnPrepareErrorAction shows the error dialog
                // instead of falling back to offline mode.
                blockStart = true;
                //send an error report
                ErrorCallback(AppErrorConstant.ERROR_PREPARE_START_SCENE_CANT_START, LocalizeReader.GetString(LocalizeReader.LCKeys.Error_General),
                    "Start Scene can't be started. NavigationManager.CanStartLoadScene() returns false.", "");
            }

            yield return Timing.WaitForOneFrame;

            // Only the offline fallback clears this, so an unrecovered error leaves the scene
            // here.
            while (errorMark) {
                yield return Timing.WaitForOneFrame;
            }

            yield return Timing.WaitForOneFrame;

            LoadingFinish();
        }

        // onSuccess from API call
        private void OnDataLoaded_Success() {
            // The animation may already have been set in ProcessSplash; here it is applied again
            // from the freshly loaded hub settings.
            prepareController.SetEnableLoadingAnim(!DataContainer.instance.hubSetting.disableStartAnimation);
            SendAnalyticPrepareScreen();

            // The start scene is resolved with streaming allowed unless the app is in offline
            // mode.
            startScene = DataContainer.instance.sceneDataManager.GetStartSceneData(!DataContainer.instance.offlineMode);
            if (startScene == null) {
                string errorStr = $"SplashScript.OnDataLoaded_Success(): startMedia doesn't exist.";
                Debug.LogError(errorStr);
                ErrorCallback(AppErrorConstant.ERROR_PREPARE_START_SCENE_NOT_EXIST, LocalizeReader.GetString(LocalizeReader.LCKeys.Error_General), errorStr, "");
                // Returning before the flags are set leaves ProcessSplash waiting on dataLoaded;
                // only the error handler's offline fallback can release it.
                return;
            }

            dataLoaded = true;
            dataLoadSuccess = true;
        }

        // onError from API call
        private void OnDataLoaded_Fail(int errorId, string errorUserMsg, string errorTechMsg, string stackTrace) {
            // The API's message is always replaced with the localized "missing content" text
            // before it reaches the error handler.
            errorUserMsg = LocalizeReader.GetString(LocalizeReader.LCKeys.Error_Internet_NotAvailable_MissingContent);
            dataLoadSuccess = false;
            ErrorCallback(errorId, errorUserMsg, errorTechMsg, stackTrace);
        }

        private void AnalyseData() {
            // Exhibition mode always downloads everything, whatever the user setting says.
            downloadAllMedia = DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart || DataContainer.instance.exhibitionMode;

            if (objectInfo != null) {
                objectInfo.SetInfo(false, "startMedia= " + startScene.ToString());
            }

            bool startSceneIsPlayable = DataContainer.instance.sceneDataManager.IsScenePlayable(startScene, !DataContainer.instance.offlineMode);
            this.downloadScene = startScene;

            if (downloadAllMedia) {
                // In download-all mode, readiness depends on every scene, and the download target
                // becomes the scene data that GetSceneData returns for id -1.
                startSceneIsPlayable = DataContainer.instance.sceneDataManager.AreAllScenesPlayable(true);
                this.downloadScene = DataContainer.instance.sceneDataManager.GetSceneData(-1, false);
            }

            if (!startSceneIsPlayable) {
                cachingFirstScreen = true;
                // The sizes are read from the scene model right after RetrieveFullFileSize is
                // called, and the checks below compare notDownloadedSize against the limit.
                RetrieveSceneFileSize(this.downloadScene);

                if (!DataContainer.instance.enableStreaming || DataContainer.instance.exhibitionMode) {
                    // Without streaming, or in exhibition mode, the size prompt appears only on a
                    // cellular connection, outside exhibition mode, when the missing data exceeds
                    // DOWNLOAD_STREAMING_LIMIT; in every other case downloading is chosen with no
                    // dialog.
                    if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && !DataContainer.instance.exhibitionMode && this.downloadScene.notDownloadedSize > AppFeatureOption.DefaultBehaviourOptions.DOWNLOAD_STREAMING_LIMIT) {
                        ShowOptionDialog(this.downloadScene.notDownloadedSize);
                    }
                    else {
                        Debug.LogFormat("PrepareSceneScript.AnalyseData(): show dialog skipped, download selected. enableStreaming={0} exhibitionMode={1}", 
                            DataContainer.instance.enableStreaming, DataContainer.instance.exhibitionMode);
                        dialogAnswered = true;
                        dialogAnswerStreaming = false;
                    }
                }                
                else {
                    // With streaming available, the dialog appears only when the missing data
                    // exceeds DOWNLOAD_STREAMING_LIMIT; smaller amounts are downloaded without
                    // asking.
                    if (this.downloadScene.notDownloadedSize > AppFeatureOption.DefaultBehaviourOptions.DOWNLOAD_STREAMING_LIMIT) {                        
                        ShowOptionDialog(this.downloadScene.notDownloadedSize);
                    }
                    else {
                        Debug.LogFormat("PrepareSceneScript.AnalyseData(): show dialog skipped, download selected. enableStreaming={0} exhibitionMode={1} notDownloadedSize={2}", 
                            DataContainer.instance.enableStreaming, DataContainer.instance.exhibitionMode, this.downloadScene.notDownloadedSize);
                        dialogAnswered = true;
                        dialogAnswerStreaming = false;
                    }
                }
            }else {
                // Marking a playable start scene as downloaded and saving it is what lets a later
                // error fall back to offline mode, because OnPrepareErrorAction checks
                // userDownloaded.
                if (!startScene.userDownloaded) {
                    startScene.userDownloaded = true;
                    startScene.SaveData();
                }

                cachingFirstScreen = false;
            }
        }

        private void RetrieveSceneFileSize(SceneDataModel targetScene) {
            float downloadFileSize = 0f;

            DataContainer.instance.sceneDataManager.RetrieveFullFileSize(this, targetScene, null, null);
            totalFileSize = targetScene.fullSize;
            downloadFileSize = targetScene.notDownloadedSize;

            prepareController.SetTotalSize(totalFileSize);
            Debug.LogFormat("PrepareSceneScript.RetrieveSceneFileSize() successfully totalFileSize={0}, downloadFileSize={1}", totalFileSize, downloadFileSize);
        }

        private void ShowOptionDialog(float downloadFileSize) {
            Debug.LogFormat("PrepareSceneScript.ShowOptionDialog(): enableStreaming={0} exhibitionMode={1}", DataContainer.instance.enableStreaming, DataContainer.instance.exhibitionMode);
            // The answer true means download; false means stream and also clears
            // cachingFirstScreen, so ProcessSplash will not wait for a download.
            downloadDialog = downloadDialogPrefab.CreateDialog(DataContainer.instance.enableStreaming, downloadFileSize, (bool result)=> {
                dialogAnswered = true;
                if (result) {
                    Debug.Log("PrepareSceneScript.ShowOptionDialog() OK (Download) clicked");
                    dialogAnswerStreaming = false;
                }else {
                    Debug.Log("PrepareSceneScript.ShowOptionDialog() Cancel (Streaming) clicked");
                    dialogAnswerStreaming = true;
                    cachingFirstScreen = false;
                }
            }, UserHUDManager.instance.GetDialogContainer());
            UserHUDManager.instance.PushNewDialog(downloadDialog);
        }

        private void SendAnalyticPrepareScreen() {
            string deviceStr = VRSystemManager.xrSystem.ToString();

            // The device string depends on the XR system: GoogleVR uses the head device alone,
            // OpenVR appends the head device, no-VR appends the short OS name, and any other
            // system uses the system name alone; the scene is logged as "Loading_" plus that
            // string.
            if (VRSystemManager.xrSystem == XRSystemType.GoogleVR) {
                deviceStr = VRSystemManager.xrHeadDevice.ToString();
            }else if (VRSystemManager.xrSystem == XRSystemType.OpenVR) {
                deviceStr = $"{deviceStr}_{VRSystemManager.xrHeadDevice.ToString()}";
            }else if (VRSystemManager.xrSystem == XRSystemType.NoneVR) {
                deviceStr = $"{deviceStr}_{PlatformSpec.GetShortOSName()}";
            }

            AppAnalytic.LogScene($"Loading_{deviceStr}");
        }

        private void OnPrepareErrorAction(int errorId, string errorUserMsg, string errorTechMsg, string stackTrace) {
            Debug.LogErrorFormat("PrepareSceneScript.OnPrepareErrorAction(): error occured. errorId={0}. errorTechMsg={1}", errorId, errorTechMsg);

            // Set first, so that ProcessSplash holds even if the fallback below is not taken.
            errorMark = true;

            if (prepareController != null && prepareController.gameObject != null) {
                prepareController.SetEnableProgressObject(false);
                prepareController.SetRollingText(null);
            }

            SceneDataModel offlineStartScene = DataContainer.instance.sceneDataManager.GetStartSceneData(false);
            // The fallback requires offline start-scene data that the user has already downloaded,
            // and requires that the start-scene check has not failed.
            if (offlineStartScene != null && offlineStartScene.userDownloaded && !blockStart) {
                Debug.LogWarning("PrepareSceneScript.OnPrepareErrorAction() now switch to offline mode!");
                DataContainer.instance.SwitchToOfflineMode();
                // Setting these flags lets ProcessSplash skip the wait for data and the download
                // wait, and later load the local start scene.
                dataLoaded = true;
                cachingFirstScreen = false;
                dialogAnswerStreaming = false;
                errorMark = false;
            }
            else {
                Debug.LogWarning("PrepareSceneScript.OnPrepareErrorAction() first scene not prepared, app can't be started!");

                // Error ids 100 to 299 offer "try again"; for example, 150 gets a restart button,
                // while 99 and 300 get only the back/close button.
                if (errorId >= 100 && errorId < 300) {
                    dialogProcessor.SpawnErrorDialog(errorUserMsg, true);
                } else {
                    dialogProcessor.SpawnErrorDialog(errorUserMsg, false);
                }
            }

            // The report is sent even when the offline fallback succeeded.
            ReportError(errorId, errorUserMsg, errorTechMsg, stackTrace);
        }

        /// <summary>
        /// Calls with count 0 through 5 send a report, so one error produces at most six sends. The
        /// callback passed as the last argument sends again with count+1 unless the app is offline.
        /// </summary>
        private void ReportError(int errorId, string errorUserMsg, string errorTechMsg, string stackTrace, int count = 0) {
            if(count > 5) {
                return;
            }
            
            APICommunicationService.ReportError(errorId, errorUserMsg, errorTechMsg, stackTrace, null, () => {
                if (!DataContainer.instance.offlineMode) {
                    ReportError(errorId, errorUserMsg, errorTechMsg, stackTrace, count + 1);
                }
            });
        }

        private void ProcessDialogResult(int downloadSceneId) {
            // Choosing streaming needs no download, so only the caching wait is released.
            if (dialogAnswerStreaming) {
                cachingFirstScreen = false;
                return;
            }else {
                Debug.Log("PrepareSceneScript.DownloadScene_Start() start download startScene, id=");
                // The success and failure callbacks clear the caching flag or go to the error
                // handler; the detection coroutine only drives the progress display.
                DataContainer.instance.sceneDataManager.DownloadScene(downloadSceneId, DownloadScene_Success, DownloadScene_Failed);

                StartDownloadDetection(downloadSceneId);
            }
        }

        private void StartDownloadDetection(int sceneId) {
            // The sleep lock is tagged with this class's name and released in both
            // DownloadScene_Success and DownloadScene_Failed.
            AppManager.SetPreventSleep(true, "PrepareSceneScript");
            Debug.Log($"PrepareSceneScript.DownloadScene_Start() start download detection, id={sceneId}");
            prepareController.SetRollingText(DataContainer.instance.loadingRollingText.ToArray());
            Timing.RunCoroutine(DownloadScene_Detection(sceneId).CancelWith(gameObject));
        }

        private void DownloadScene_Success() {
            cachingFirstScreen = false;
            AppManager.SetPreventSleep(false, "PrepareSceneScript");
        }

        private void DownloadScene_Failed(int errorCode, string userMsg, string techMsg, string stackTrace = null) {
            Debug.LogError($"SplashScript.CacheFirstScreen_Download cache error=" + techMsg);
            // Unity reports a destroyed component as equal to null, so a failure that arrives
            // after this scene has been torn down is only logged.
            if (this == null) {
                return;
            }

            AppManager.SetPreventSleep(false, "PrepareSceneScript");
            ErrorCallback(errorCode, userMsg, techMsg, stackTrace);
        }

        private IEnumerator<float> DownloadScene_Detection(int sceneId) {
            prepareController.SetEnableProgressObject(true);
            SetProgress(0);
            // First waits until the download has actually begun; otherwise the loop below could
            // exit at once because no download is running yet.
            yield return Timing.WaitUntilDone(new WaitUntil(() => DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneId)));

            while (DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneId)) {
                // Progress is copied to the status controller every frame until the scene is no
                // longer downloading.
                SetProgress(DataContainer.instance.sceneDataManager.DownloadScene_GetProgress(sceneId));
                yield return Timing.WaitForOneFrame;
            }
        }

        private void SetProgress(int progress) {
            prepareController.SetProgressPercent(progress);
        }

        protected void LoadingFinish() {
            if (stayInSplashToTest) {
                Debug.LogWarning("SplashScript: Stay on loading screen to debug something.");
                return;
            }

            Timing.RunCoroutine(DelaySwitchScene().CancelWith(gameObject));
        }

        IEnumerator<float> DelaySwitchScene() {
            // The streaming choice is stored in DataContainer before the switch.
            DataContainer.instance.SetStartIsStream(dialogAnswerStreaming);

            yield return Timing.WaitForOneFrame;

            /* wait for minimum 3s on the loading screen */
            float curTime = Time.unscaledTime;
            // For example, with startTime at 10 s and the current time at 11.2 s, the delay is 1.8
            // s; if 3 s have already passed, there is no wait.
            float delayS = 3f - (curTime - startTime);

            if (delayS > 0) {
                yield return Timing.WaitForSeconds(delayS);
            }

            UserHUDManager.instance.ClearElements();
            UserHUDManager.instance.SwitchHUDShow(false);

            // The HUD is cleared and the close animation is started before loading; the load waits
            // until the animation reports it is finished.
            sceneOpenCloseAnim.Switch(false);
            UserRigManager.ShowVisualObjects(false);

            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitUntilDone(new WaitUntil(() => !sceneOpenCloseAnim.isDoingAnim));

            // load target media
            SceneDataModel startSceneModel = DataContainer.instance.sceneDataManager.GetStartSceneData(dialogAnswerStreaming);
            NavigationManager.StartLoadScene(sceneId:startSceneModel.id, useStream: dialogAnswerStreaming);

            yield break;
        }
    } // end of class

}
