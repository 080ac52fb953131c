/*
 * Base behaviour for a media scene, which loads a scene, shows it, and later closes it. Awake
 * registers the instance as the static current scene and turns on standalone debug mode when there
 * is no AppManager. Start calls LoadNewScene, which resolves the scene data and media URLs, spawns
 * the view mesh and runs the start command. It then hands off to the subclass's LoadSceneMedia and
 * builds the HUD, media interactions and logic variables. A coroutine then waits for loadingCount
 * and IsLoadFinished before opening the mesh, the animation and the HUD. Every loading step reads
 * usedScene, so RefreshMediaInfo must run first.
 */
using GalvaRio.ExComponent;
using GalvaRio.Network;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaMesh;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// WaitForLoadFinish waits while loadingCount is above zero. A subclass that raises it during
    /// LoadSceneMedia holds back the opening until the count drops to zero or below.
    /// </summary>
    public abstract class MediaSceneScriptBase : MonoBehaviour
    {
        [Header("MediaSceneScriptBase")]
        [SerializeField] protected MediaMeshAsset mediaMeshAssetObject = null;
        /// <summary>
        /// LoadMediaMesh passes the mesh's blocker renderer to this without a null check, while the
        /// open and close paths check it for null.
        /// </summary>
        [SerializeField] protected MediaSceneOnOffAnim sceneOpenCloseAnim = null;

        [Header("Test")]
        [SerializeField] protected TestSceneDataAsset sceneTestData = null;
        [Space(10)]
        [SerializeField] protected Text errorText = null;

        // if found no script dragged in, means there's no AppManager on the test scene setup.
        protected bool singleSceneDebug = false;

        //Scene controller
        public static MediaSceneScriptBase currentScene { get; private set; } = null;

        //scene data
        protected SceneDataModel usedScene = null;
        /// <summary>
        /// LoadMediaMesh may change its viewType in place.
        /// </summary>
        protected MediaSourceData usedMediaSource = null;

        // null if no override. used if returning to library
        protected SceneCommandModel endCommandOverride = null;

        /// <summary>
        /// When streaming, RefreshMediaInfo replaces this with the URL for the user's streaming
        /// quality after the local path has been worked out.
        /// </summary>
        protected MediaSourceUrlStruct mediaFileUrl;
        /// <summary>
        /// Built from the cache-quality URL, so it can refer to a different quality than
        /// mediaFileUrl when streaming.
        /// </summary>
        protected string mediaFileLocalPath;

        protected virtual bool isStereo => false;
        /// <summary>
        /// Read from DataContainer on each access rather than stored.
        /// </summary>
        protected bool isMediaStreaming => DataContainer.instance.selectedSceneStreaming;
        /// <summary>
        /// Passed to CacheManager.GetCachedFilePath when the local path is built.
        /// </summary>
        protected virtual bool shouldFilePathWithPrefix => true;

        /// <summary>
        /// Start sets this to true and CloseCurrentScene sets it to false.
        /// </summary>
        public bool targetOpen { get; protected set; }
        /// <summary>
        /// Becomes true only at the end of WaitForLoadFinish, and false once the close animation
        /// ends or an immediate close runs.
        /// </summary>
        public bool isOpened { get; protected set; }

        /// <summary>
        /// Stays null outside the editor, so every SetInfo call is skipped there.
        /// </summary>
        protected ObjectInfo objectInfo = null;
        protected MediaMeshController meshController = null;
        protected MIManager mediaInteractiveManager = null;

        protected int loadingCount = 0;

        /// <summary>
        /// Awake binds this to SceneErrorReceived.
        /// </summary>
        protected ErrorCallbackDel ErrorCallback;

        /// <summary>
        /// Null by default, and then no play/pause HUD element is built.
        /// </summary>
        protected virtual TimeRef timeRef => null;

        /// <summary>
        /// LoadNewScene calls this after the mesh exists and the start command has run, but before
        /// the HUD and interactions are built.
        /// </summary>
        protected abstract void LoadSceneMedia();

        #region Scene start load

        protected virtual void Awake()
        {
            currentScene = this;
            // A missing AppManager makes RefreshMediaInfo take its data from sceneTestData instead
            // of DataContainer.
            singleSceneDebug = AppManager.instance == null;

            if (errorText != null)
                errorText.enabled = false;

            UserRigManager.SetEnableStereoCamera(isStereo);

            ErrorCallback = SceneErrorReceived;

            // Fetched only in the editor and when the log option does not disable it.
            if (Application.isEditor && !AppFeatureOption.LogOptions.DISABLE_OBJECTINFO)
            {
                objectInfo = GetComponent<ObjectInfo>();
            }

            if (objectInfo != null)
            {
                objectInfo.SetInfo(true);
            }
        }

        protected void OnDestroy()
        {
            if (currentScene == this)
                currentScene = null;
        }

        protected void Start()
        {
            // Set before loading so targetOpen already reads true while the load steps run.
            targetOpen = true;

            LoadNewScene();

            // CancelWith stops the wait if this GameObject is destroyed before loading ends.
            Timing.RunCoroutine(WaitForLoadFinish().CancelWith(gameObject));
        }

        /// <summary>
        /// The order matters: media info fills usedScene and the URLs, the mesh must exist before
        /// the subclass loads media, and the HUD and interactions read usedScene.
        /// </summary>
        public void LoadNewScene()
        {
            Debug.Log("MediaSceneScriptBase.LoadNewScene() Start load new Scene.");

            RefreshMediaInfo();

            LoadMediaMesh();
            OnSceneStart();
            LoadSceneMedia();
            LoadHUDControl();
            LoadMediaInteraction();
            LoadLogicVariable();
        }

        /// <summary>
        /// Re-resolves the data and calls the RefreshCurrentMedia hook without rebuilding the mesh,
        /// HUD or interactions.
        /// </summary>
        public void RefreshCurrentScene()
        {
            Debug.Log("MediaSceneScriptBase.RefreshCurrentScene() Start refresh current Scene.");
            RefreshMediaInfo();

            RefreshCurrentMedia();
        }

        protected virtual void RefreshMediaInfo()
        {
            if (singleSceneDebug == false)
            {
                // New-version data is used only when streaming and when that version exists;
                // otherwise the old version is used, even while streaming.
                if (isMediaStreaming && DataContainer.instance.sceneDataManager.SceneExist(DataContainer.instance.selectedSceneId, newVersion: true))
                {
                    usedScene = DataContainer.instance.sceneDataManager.GetSceneData(DataContainer.instance.selectedSceneId, newVersion: true);
                }
                else
                {
                    usedScene = DataContainer.instance.sceneDataManager.GetSceneData(DataContainer.instance.selectedSceneId, newVersion: false);
                }


                usedMediaSource = DataContainer.instance.sceneDataManager.GetMediaSource(usedScene.mediaSourceId);

                // If this is non-null, OnSceneEnd runs it in place of the scene's own end command.
                endCommandOverride = DataContainer.instance.endSceneCommandOverride;

                // When the scene lists the main source among its required resources, its handle
                // decides the quality used to find the cached file.
                if (usedScene.requiredResourcesDict.ContainsKey(usedScene.mediaSourceId))
                {
                    var handle = usedScene.requiredResourcesDict[usedScene.mediaSourceId];
                    var qualityTarget = MediaQualityHelperService.GetResQualityIntersect(handle);
                    mediaFileUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(usedScene.mediaSourceId, qualityTarget);
                    // Worked out before the streaming swap below, so the local path always follows
                    // the cache-quality URL.
                    mediaFileLocalPath = CacheManager.GetCachedFilePath(mediaFileUrl, shouldFilePathWithPrefix);

                    if (isMediaStreaming)
                    {
                        mediaFileUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(usedScene.mediaSourceId, DataContainer.instance.userSettingData.streamingQuality);
                    }
                }
                else
                {
                    // Without a resource entry the scene has no main URL or local path.
                    mediaFileUrl = MediaSourceUrlStruct.Empty;
                    mediaFileLocalPath = string.Empty;
                }
            }
            else
            {
                // Debug mode: if sceneTestData is null, usedScene is left unchanged.
                CreateTestEnvironment();
            }

            if (objectInfo != null)
            {
                objectInfo.SetInfo(false,
                    $"scene id= {usedScene.id}",
                    $"scene name= {usedScene.name}",
                    $"streaming= {isMediaStreaming}",
                    $"url= {mediaFileUrl.url}",
                    $"localpath= {mediaFileLocalPath}");
            }
        }


        /// <summary>
        /// Returns true only when the ids match, for example current id 5 and new model id 5.
        /// Subclasses may widen this.
        /// </summary>
        public virtual bool CanDirectLoad(SceneDataModel newModel)
        {
            if (usedScene.id == newModel.id)
                return true;

            return false;
        }

        protected virtual void CreateTestEnvironment()
        {
            if (sceneTestData == null)
                return;

            sceneTestData.InitTestProcess();
            usedScene = sceneTestData.GetSceneDataModel();
            usedMediaSource = sceneTestData.mainSourceData.CreateMediaSourceData();
            mediaFileUrl = sceneTestData.GetMediaSourceUrl();
            // In test mode the URL itself serves as the local path.
            mediaFileLocalPath = mediaFileUrl.url;
        }

        protected virtual void LoadMediaMesh()
        {
            // A view type of none falls back to sphere, and the change is written into
            // usedMediaSource.
            if (usedMediaSource.viewType == MediaViewType.none)
                usedMediaSource.viewType = MediaViewType.sphere;

            // Spawned at the origin and kept closed until LoadSceneFinish opens it.
            meshController = Instantiate(mediaMeshAssetObject.GetPrefab(usedMediaSource.viewType), Vector3.zero, Quaternion.identity);
            meshController.SetMediaOpen(false);
            meshController.SetMediaMaterial(isStereo);
            sceneOpenCloseAnim.SetMediaBlocker(meshController.GetMediaBlockerRenderer());
        }

        /// <summary>
        /// Called when the current scene is refreshed. Can change UI according to stream status, media view type,
        /// or the url of the original asset file, for example.
        /// </summary>
        protected virtual void RefreshCurrentMedia()
        {
            // empty in base
        }

        /// <summary>
        /// Replaces the HUD's element data with this scene's set, then builds the elements.
        /// </summary>
        protected void LoadHUDControl()
        {
            UserHUDManager.instance.SetNewElementDataDict(GetMIControlElementCollection());
            UserHUDManager.instance.InitializeElements();
        }

        /// <summary>
        /// For each command with UI, playPause gets "Command_PlayPause" only if the current scene
        /// has a timeRef, and is otherwise skipped. Every other type gets "Command". For example,
        /// [playPause, jump] with a null timeRef yields a single "Command" element that carries the
        /// jump command.
        /// </summary>
        protected List<MediaInteractionDataModel> GetMIControlElementCollection()
        {
            List<MediaInteractionDataModel> outList = new List<MediaInteractionDataModel>();

            foreach (var cmd in usedScene.commandWithUI)
            {
                string elementId = null;

                switch (cmd.type)
                {
                    case CommandType.playPause:
                        if (currentScene.timeRef != null)
                            elementId = "Command_PlayPause";
                        break;
                    default:
                        elementId = "Command";
                        break;
                }

                if (!string.IsNullOrEmpty(elementId))
                {
                    MediaInteractionDataModel newMIModel = new MediaInteractionDataModel(elementId);
                    newMIModel.miAdditionalData.Add("Command", cmd);
                    outList.Add(newMIModel);
                }
            }

            Debug.LogWarning($"Feature Test DataContainer.instance.hubSetting.showProjectLibraryButton={DataContainer.instance.hubLibraryData.showProjectLibraryButton}");

            // The library button needs the library enabled and a condition other than never.
            // "startscene" adds it only when this scene's id matches the start scene's id, while
            // "always" adds it in every scene.
            if (DataContainer.instance.enableProjectLibrary && DataContainer.instance.hubLibraryData.showProjectLibraryButton != Model.UserData.HubLibraryData.ShowLibraryButtonCondition.never)
            {
                if ((DataContainer.instance.hubLibraryData.showProjectLibraryButton == Model.UserData.HubLibraryData.ShowLibraryButtonCondition.startscene
                    && DataContainer.instance.sceneDataManager.GetStartSceneData(DataContainer.instance.startAsStreaming).id == usedScene.id) || DataContainer.instance.hubLibraryData.showProjectLibraryButton == Model.UserData.HubLibraryData.ShowLibraryButtonCondition.always)
                {
                    outList.Add(UserHUDManager.GetReturnToLibraryButtonModel());
                }
            }

            // The stall indicator is added only for streamed video sources.
            if (isMediaStreaming && usedMediaSource.sourceType == MediaSourceType.video)
            {
                outList.Add(UserHUDManager.GetVideoStallIndicatorModel());
            }

            return outList;
        }

        protected void LoadMediaInteraction()
        {
            var interactions = GetMediaInteractionModels();

            // With no interactions, any existing manager's GameObject is destroyed and nothing is
            // created.
            if (interactions == null || interactions.Length == 0)
            {
                if (mediaInteractiveManager != null)
                    Destroy(mediaInteractiveManager.gameObject);
                return;
            }

            // The manager is created once and then reused, with its old elements cleared before
            // new data goes in.
            if (mediaInteractiveManager == null)
            {
                mediaInteractiveManager = AppFeatureAsset.CreateObjectInstance<MIManager>("SceneMediaInteractive");
            }
            else
            {
                mediaInteractiveManager.ClearMIElements();
            }

            // Subclass hook, run before the data is set and the elements are created.
            LoadMediaInteraction_InitManager();

            mediaInteractiveManager.SetMIData(interactions);
            mediaInteractiveManager.CreateMIElements();

            // Elements are loaded up front only for local media, and IsLoadFinished checks
            // isAllMILoaded only in that same case.
            if (!isMediaStreaming)
            {
                mediaInteractiveManager.LoadMIElements();
            }
        }

        protected virtual void LoadMediaInteraction_InitManager()
        {

        }

        protected MediaInteractionDataModel[] GetMediaInteractionModels()
        {
            if (usedScene == null)
                return null;

            // Without a watermark, the scene's own array is returned as it is. With one, a new
            // array holds the scene's models followed by the watermark models, and usedScene stays
            // unchanged.
            if (!DataContainer.instance.showWatermark && !AppFeatureOption.ProgramTestFeatureOptions.FORCE_WATERMARK)
            {
                return usedScene.mediaInteractions;
            }

            var clone = new List<MediaInteractionDataModel>(usedScene.mediaInteractions);
            clone.AddRange(MIManager.GetWatermarkerModelList());

            return clone.ToArray();
        }

        protected void LoadLogicVariable()
        {
            // Keys added here are removed again in CloseCurrentScene.
            if (usedScene.sceneLogicVariable == null || usedScene.sceneLogicVariable.Count <= 0)
                return;

            foreach (var kv in usedScene.sceneLogicVariable)
            {
                AppLogicCenter.AddKey(kv.Key, kv.Value);
            }
        }

        #endregion

        #region Scene finish load

        /// <summary>
        /// Used by WaitForLoadFinish() to ensure all necessary objects are ready to be used.
        /// </summary>
        protected virtual bool IsLoadFinished()
        {
            // Returns false while no scene is registered, so the wait keeps polling.
            if (currentScene == null)
                return false;

            bool ans = true;

            if (!isMediaStreaming && mediaInteractiveManager != null)
                ans = ans && mediaInteractiveManager.isAllMILoaded;

            return ans;
        }

        private IEnumerator<float> WaitForLoadFinish()
        {
            // The finish sequence waits two frames, then for loadingCount to drop and for
            // IsLoadFinished, and two more frames. After that it opens the scene and runs the
            // extra step, and only then sets isOpened and starts the interactions.
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;

            yield return Timing.WaitUntilDone(new WaitUntil(() => loadingCount <= 0));
            yield return Timing.WaitUntilDone(new WaitUntil(IsLoadFinished));

            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;

            LoadSceneFinish();
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(LoadSceneFinish_Extra()));

            isOpened = true;

            if (mediaInteractiveManager != null)
            {
                mediaInteractiveManager.StartShowMediaInteraction();
            }

            Debug.LogFormat("MediaSceneScriptBase.LoadSceneFinish() Load Scene finished. scene id={0}", usedScene.id);
        }

        /// <summary>
        /// Each of these reveal steps is undone by CloseCurrentScene or WaitForSceneClose.
        /// </summary>
        private void LoadSceneFinish()
        {
            if (meshController != null)
                meshController.SetMediaOpen(true);

            if (sceneOpenCloseAnim != null)
                sceneOpenCloseAnim.Switch(true);

            UserHUDManager.instance.SwitchHUDShow(true);

            UserRigManager.ShowVisualObjects(true);
        }

        /// <summary>
        /// Subclass hook awaited before isOpened is set; by default it waits one frame.
        /// </summary>
        protected virtual IEnumerator<float> LoadSceneFinish_Extra()
        {
            yield return Timing.WaitForOneFrame;
        }

        protected void OnSceneStart()
        {
            // Nothing runs when the start command is null or of type none.
            if (usedScene.startSceneCommand == null || usedScene.startSceneCommand.type == CommandType.none)
                return;

            Debug.LogFormat("MediaSceneScriptBase.OnSceneStart() triggered. current scene id={0}, cmd type={1}",
                usedScene.id, usedScene.startSceneCommand.type);
            CommandExecuter.ExecuteCommand(usedScene.startSceneCommand.type, usedScene.startSceneCommand.parameters);
        }

        protected void OnSceneEnd()
        {
            // A non-null override wins. If its type is none, nothing runs, even when the scene has
            // its own end command.
            bool targetIsOverride = endCommandOverride != null;
            var targetCMD = targetIsOverride ? endCommandOverride : usedScene.endSceneCommand;

            if (targetCMD == null || targetCMD.type == CommandType.none)
                return;

            Debug.LogFormat("MediaSceneScriptBase.OnSceneEnd() triggered. current scene id={0}, cmd type={1} is override={2}",
                usedScene.id, targetCMD.type, targetIsOverride);

            CommandExecuter.ExecuteCommand(targetCMD.type, targetCMD.parameters);
        }

        #endregion

        #region Other universal scene control

        /// <summary>
        /// Logs the error, reports it through APICommunicationService and queues the user message
        /// in DataContainer.
        /// </summary>
        protected void SceneErrorReceived(int errorId, string userMsg, string techMsg, string stackTrace = null)
        {
            Debug.LogErrorFormat("MediaSceneScriptBase.SceneErrorReceived(): {0}, userMsg={1}", techMsg, userMsg);
            APICommunicationService.ReportError(errorId, userMsg, techMsg, stackTrace);
            DataContainer.instance.AddUserMessage(userMsg);
        }

        protected void DisplayIssueMessage(string msg)
        {
            // Without an error Text field, the message is dropped.
            if (errorText == null)
                return;

            errorText.enabled = true;
            errorText.text = msg;
        }

        /// <summary>
        /// Clears the HUD and interactions, which are not destroyed, and hides the rig visuals. It
        /// also removes the logic keys added by LoadLogicVariable. An immediate close closes the
        /// mesh and clears isOpened at once; otherwise WaitForSceneClose does it after the
        /// animation.
        /// </summary>
        public virtual void CloseCurrentScene(bool immediate = false)
        {
            targetOpen = false;

            UserHUDManager.instance.ClearElements();
            UserHUDManager.instance.SwitchHUDShow(false);

            if (sceneOpenCloseAnim != null)
                sceneOpenCloseAnim.Switch(false, immediate);

            if (mediaInteractiveManager != null)
            {
                mediaInteractiveManager.ClearMIElements();
            }

            UserRigManager.ShowVisualObjects(false);

            if (usedScene.sceneLogicVariable != null && usedScene.sceneLogicVariable.Count > 0)
            {
                foreach (var kv in usedScene.sceneLogicVariable)
                {
                    AppLogicCenter.RemoveKey(kv.Key);
                }
            }

            if (!immediate)
                Timing.RunCoroutine(WaitForSceneClose().CancelWith(gameObject));
            else
            {
                if (meshController != null)
                    meshController.SetMediaOpen(false);

                isOpened = false;
            }
        }

        /// <summary>
        /// Polls the animation each frame until it ends, then closes the mesh and marks the scene
        /// as not opened.
        /// </summary>
        private IEnumerator<float> WaitForSceneClose()
        {
            if (sceneOpenCloseAnim != null)
            {
                while (sceneOpenCloseAnim.isDoingAnim)
                {
                    yield return Timing.WaitForOneFrame;
                }
            }

            if (meshController != null)
                meshController.SetMediaOpen(false);

            isOpened = false;
        }

        #endregion
    }
}
