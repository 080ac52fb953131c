/*
 * Routes scene navigation through one instance built in the static constructor. Commands
 * registered with CommandExecuter, the back button and restart calls all end in StartLoadScene,
 * BackToLastScene or the library and hub coroutines. StartLoadScene checks a scene id against
 * DataContainer's scene data and its stream or cache state. StartLoadScene_Prepare then records
 * history and updates the selected scene. It either lets the current media scene show the new
 * scene in place, or closes it and loads a Unity scene chosen by source type and stereo layout. A
 * stack of scenes that were left drives back navigation, and each Unity scene load resets the
 * loading and quit-dialog flags.
 */
using PanoramaVideoDemo.VRSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Analytics;
using UnityEngine.SceneManagement;
using PanoramaVideoDemo.Service;
using UnityEngine.Networking;
using System.Linq;
using GalvaRio.Network;
using MEC;
using GalvaRio.ObjectPool;
using GalvaRio;
using UnityEngine.XR;

namespace PanoramaVideoDemo
{
    public class NavigationManager
    {
        /// <summary>
        /// Created by the static constructor, so it exists before any static member runs; every
        /// static entry point forwards to it.
        /// </summary>
        private static NavigationManager instance;

        /// <summary>
        /// Raised by AppExitCalled; the constructor subscribes ClearData, so app exit also wipes
        /// pools, caches, downloads, the selected scene and the back history.
        /// </summary>
        public event Action onAppExitEvent;

        /// <summary>
        /// One-shot handler for the next back press: BackClicked runs it instead of navigating and
        /// then clears it.
        /// </summary>
        public Action BackOverrideAction;

        /// <summary>
        /// History of scenes left by forward navigation, each kept with the streaming flag it was
        /// shown with so back reloads it the same way; ClearData empties it.
        /// </summary>
        private Stack<SceneStackStatus> backStack;
        /// <summary>
        /// True once the quit dialog has been shown in the current Unity scene; a later back press
        /// may then quit directly if the publisher platform allows it.
        /// </summary>
        private bool exitDialogShowed;

        /// <summary>
        /// Set when StartLoadScene_LoadCoroutine begins a Unity scene change and cleared in
        /// SceneLoaded; BackClicked ignores back presses while it is set.
        /// </summary>
        private bool sceneIsLoading;

        /// <summary>
        /// One back-stack entry: a scene id and whether that scene was streamed.
        /// </summary>
        struct SceneStackStatus
        {
            public int sceneId;
            public bool isStreaming;
        }

        static NavigationManager()
        {
            instance = new NavigationManager();
        }

        /// <summary>
        /// Subscribes to Unity's sceneLoaded and maps each command type to a static handler;
        /// previous and forward both jump straight to the scene id carried in the parameter.
        /// </summary>
        private NavigationManager()
        {
            backStack = new Stack<SceneStackStatus>();
            sceneIsLoading = false;
            SceneManager.sceneLoaded += SceneLoaded;
            onAppExitEvent += ClearData;

            CommandExecuter.AddCommand(CommandType.back, DoSceneBack);
            CommandExecuter.AddCommand(CommandType.previous, SceneJump);
            CommandExecuter.AddCommand(CommandType.forward, SceneJump);
            CommandExecuter.AddCommand(CommandType.home, DoSceneHome);
            CommandExecuter.AddCommand(CommandType.backToLibrary, ReturnToProjectLibrary);
            CommandExecuter.AddCommand(CommandType.reStart, RestartHub);
            UnityEngine.Debug.Log("NavigationManager() instance created.");
        }

        /// <summary>
        /// Runs after every Unity scene load, ending the loading phase begun by
        /// StartLoadScene_LoadCoroutine and re-arming the quit dialog.
        /// </summary>
        private void SceneLoaded(Scene newScene, LoadSceneMode loadMode)
        {
            exitDialogShowed = false;
            this.sceneIsLoading = false;
        }

        // Template Methods
        public static void CallForInstance()
        {
        }

        /// <summary>
        /// Entry point for the back button; BackClicked applies the override action, the loading
        /// guard and the quit logic.
        /// </summary>
        public static void DoBackClick()
        {
            instance.BackClicked();
        }

        /// <summary>
        /// When no positive target id is given, writes the start scene's id (streamed or not per
        /// startAsStreaming) into the parameter object and jumps there. For example, a parameter
        /// with targetSceneId 0 leaves holding the start scene's id.
        /// </summary>
        public static void DoSceneHome(SceneCommandParameterModel param)
        {
            if (param == null || param.targetSceneEntry == null || param.targetSceneEntry.targetSceneId <= 0)
            {
                if (param == null || param.targetSceneEntry == null)
                {
                    param = new SceneCommandParameterModel();
                }
                param.targetSceneEntry.targetSceneId = DataContainer.instance.sceneDataManager.GetStartSceneData(DataContainer.instance.startAsStreaming).id;
            }
            SceneJump(param);
        }

        /// <summary>
        /// Without a positive target id, this goes back through the history stack. Otherwise it
        /// jumps like forward, which pushes the current scene instead of popping one.
        /// </summary>
        public static void DoSceneBack(SceneCommandParameterModel param)
        {
            if (param == null || param.targetSceneEntry == null || param.targetSceneEntry.targetSceneId <= 0)
            {
                instance.BackToLastScene();
            }
            else
            {
                SceneJump(param);
            }
        }

        /// <summary>
        /// The parameter is ignored, so the method can be registered as a command and also called
        /// with null.
        /// </summary>
        public static void RestartHub(SceneCommandParameterModel param)
        {
            Timing.RunCoroutine(instance.RestartCurrentHub());
        }

        public static void ReturnToProjectLibrary(SceneCommandParameterModel param)
        {
            Timing.RunCoroutine(instance.BackToProjectLibrary());
        }

        /// <summary>
        /// Uses the current selectedSceneStreaming flag, not anything in the parameter, so the
        /// target opens in the same streaming mode as the current scene.
        /// </summary>
        private static void SceneJump(SceneCommandParameterModel param)
        {
            if (param == null)
            {
                return;
            }
            StartLoadScene(param.targetSceneEntry.targetSceneId, DataContainer.instance.selectedSceneStreaming);
        }

        /// <summary>
        /// Replaces any earlier override; only the latest one runs.
        /// </summary>
        public static void SetOverrideBackAction(Action newAction)
        {
            instance.BackOverrideAction = newAction;
        }

        /// <summary>
        /// Clears only when the caller's action is still the registered one, so a component cannot
        /// remove an override another component set later.
        /// </summary>
        public static void UnsetOverrideBackAction(Action oldAction)
        {
            if (instance.BackOverrideAction == oldAction)
            {
                instance.BackOverrideAction = null;
            }
        }

        public static void AppExitCalled()
        {
            instance.onAppExitEvent?.Invoke();
        }

        /// <summary>
        /// Does nothing while 10Prepare, the scene RestartCurrentHub loads, is active. Otherwise it
        /// closes the current media scene and then returns to the library or restarts the hub,
        /// depending on enableProjectLibrary.
        /// </summary>
        public static void ExhibitionRestartApp()
        {
            if (SceneManager.GetActiveScene().name.Equals("10Prepare"))
            {
                return;
            }
            // Clean the scene first
            if (MediaSceneScriptBase.currentScene != null)
            {
                MediaSceneScriptBase.currentScene.CloseCurrentScene(true);
            }

            if (DataContainer.instance.enableProjectLibrary)
            {
                ReturnToProjectLibrary(null);
            }
            else
            {
                RestartHub(null);
            }
        }

        /// <summary>
        /// Check if new Scene can be loaded by ID before StartLoadScene()
        /// </summary>
        public static bool CanStartLoadScene(int sceneId, bool canStream = false)
        {
            if (DataContainer.instance == null)
            {
                return false;
            }

            // Offline mode overrides the caller's request, so only fully cached scenes can pass.
            if (DataContainer.instance.offlineMode)
            {
                canStream = false;
            }

            SceneDataModel scene = DataContainer.instance.sceneDataManager.GetSceneData(sceneId);
            MediaSourceData source = scene == null ? null : DataContainer.instance.sceneDataManager.GetMediaSource(scene.mediaSourceId);
            if (scene == null || source == null)
            {
                return false;
            }
            // Only image and video sources pass; every other source type returns false.
            switch (source.sourceType)
            {
                case MediaSourceType.image:
                    break;
                case MediaSourceType.video:
                    break;
                default:
                    return false;
            }

            // A scene passes when streaming is enabled globally and allowed by the caller, or when
            // its media is fully playable from cache. For example, enableStreaming true, canStream
            // false and a partly cached scene gives false.
            bool newSceneFollowUserDecision = DataContainer.instance.enableStreaming & canStream;
            bool newSceneCachedCompletely = DataContainer.instance.sceneDataManager.IsScenePlayable(scene);
            if (!newSceneFollowUserDecision && !newSceneCachedCompletely)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each failed check logs an error and returns without changing any state. startTime,
        /// autoPlay and overrideEndAction pass through to SetSelectedScene; processStack false
        /// keeps the current scene off the back stack.
        /// </summary>
        public static void StartLoadScene(int sceneId, bool useStream = false, int startTime = 0, bool processStack = true, bool autoPlay = true, SceneCommandModel overrideEndAction = null)
        {
            if (DataContainer.instance == null)
            {
                UnityEngine.Debug.LogError("NavigationManager.StartLoadMedia(): DataContainer.instance is null. Editor test?");
                return;
            }
            if (DataContainer.instance.offlineMode)
            {
                useStream = false;
            }

            if (!DataContainer.instance.sceneDataManager.SceneExist(sceneId))
            {
                UnityEngine.Debug.LogErrorFormat("NavigationManager.StartLoadMedia() sceneId doesn't exist! id={0}", sceneId);
                return;
            }
            
            // Refuses while the current media scene is opening or closing; BackToLastScene relies
            // on this refusal leaving selectedSceneId unchanged.
            if (IsCurrentSceneInTransition())
            {
                UnityEngine.Debug.LogErrorFormat("NavigationManager.StartLoadMedia() Current Scene not yet loaded. Cancel load new scene. ");
                return;
            }

            SceneDataModel newScene;
            // The streaming variant of the scene data is used only when streaming is requested and
            // such a variant exists; otherwise the non-streaming data is loaded.
            if (useStream && DataContainer.instance.sceneDataManager.SceneExist(sceneId, true))
            {
                newScene = DataContainer.instance.sceneDataManager.GetSceneData(sceneId, true);
            }
            else
            {
                newScene = DataContainer.instance.sceneDataManager.GetSceneData(sceneId, false);
            }

            MediaSourceData newMainSource = DataContainer.instance.sceneDataManager.GetMediaSource(newScene.mediaSourceId);
            if (newMainSource == null)
            {
                UnityEngine.Debug.LogErrorFormat("NavigationManager.StartLoadMedia(): no media source! scene id={0}", sceneId);
                return;
            }
            // The enum's default value counts as having no usable source type.
            if (newMainSource.sourceType == default(MediaSourceType))
            {
                UnityEngine.Debug.LogErrorFormat("NavigationManager.StartLoadMedia(): no suitable scene. newMainSource.sourceType={0}", newMainSource.sourceType);
                return;
            }

            // The combined decision is what passes on as the streaming flag. A scene requested as
            // streamed while streaming is disabled therefore plays from cache or is refused.
            bool newSceneFollowUserDecision = DataContainer.instance.enableStreaming & useStream;
            bool newSceneCachedCompletely = DataContainer.instance.sceneDataManager.IsScenePlayable(newScene);
            if (!newSceneFollowUserDecision && !newSceneCachedCompletely)
            {
                UnityEngine.Debug.LogErrorFormat("NavigationManager.StartLoadScene(): newScene is not yet completely cached. id={0}", newScene.id);
                return;
            }

            instance.StartLoadScene_Prepare(newScene, newMainSource, newSceneFollowUserDecision, startTime, processStack, autoPlay, overrideEndAction);
        }

        /// <summary>
        /// A current scene that is not yet opened, or is no longer meant to be open, is
        /// mid-transition; with no current scene, nothing is in transition.
        /// </summary>
        private static bool IsCurrentSceneInTransition()
        {
            var current = MediaSceneScriptBase.currentScene;
            return current != null && (!current.isOpened || !current.targetOpen);
        }

        // Instance API
        private void StartLoadScene_Prepare(SceneDataModel newScene, MediaSourceData newMainSource, bool streaming = false, int startTime = 0, bool processStack = true, bool autoPlay = true, SceneCommandModel overrideEndAction = null)
        {
            // Compares against DataContainer's selected scene: reloading the same scene, or
            // loading with nothing selected, never pushes history.
            SceneDataModel oldScene = DataContainer.instance.sceneDataManager.GetSceneData(DataContainer.instance.selectedSceneId);
            if (oldScene == null || newScene.id == oldScene.id)
            {
                processStack = false;
            }

            if (processStack)
            {
                ProcessBackStack(oldScene.id, DataContainer.instance.selectedSceneStreaming, newScene.id);
            }

            UnityEngine.Debug.LogFormat("NavigationManager.StartLoadScene_Prepare(): Ready to play scene. id={0} streaming={1} version={2} current={3}", newScene.id, streaming, newScene.version, newScene.current);
            // The selection is updated before one of three paths is chosen: refresh in place for
            // the same scene, a direct load inside the current media scene, or a full Unity scene
            // change.
            DataContainer.instance.SetSelectedScene(newScene.id, streaming, startTime, autoPlay, overrideEndAction);

            // Same scene: the current media scene refreshes one frame later instead of being
            // reloaded.
            if (MediaSceneScriptBase.currentScene != null && oldScene != null && newScene.id == oldScene.id)
            {
                Timing.RunCoroutine(CurrentScene_RefreshCurrentScene());
                AppAnalytic.LogScene(newScene.name);
                return;
            }

            // The current media scene decides whether it can show newScene without a Unity scene
            // change.
            if (MediaSceneScriptBase.currentScene != null && MediaSceneScriptBase.currentScene.CanDirectLoad(newScene))
            {
                Timing.RunCoroutine(CurrentScene_LoadNewScene());
                AppAnalytic.LogScene(newScene.name);
                return;
            }
            // A customData entry NewViewParam equal to 3DTB forces sphere view with top-bottom
            // stereo, which also routes the scene to a stereo Unity scene below; this edits the
            // source object returned by GetMediaSource.
            if (newScene.customData != null && newScene.customData.ContainsKey("NewViewParam") && newScene.customData["NewViewParam"].Equals("3DTB"))
            {
                newMainSource.viewType = MediaViewType.sphere;
                newMainSource.stereoType = MediaStereoType.topBottom;
            }

            string unitySceneName = string.Empty;
            // Picks the Unity scene by source type and stereo layout. For example, a video with
            // topBottom stereo loads 31VideoStereoScene and an image with none loads 20ImageScene;
            // an unmatched type leaves the name empty and aborts.
            switch (newMainSource.sourceType)
            {
                case MediaSourceType.image:
                    if (newMainSource.stereoType == MediaStereoType.none)
                    {
                        unitySceneName = "20ImageScene";
                    }
                    else
                    {
                        unitySceneName = "21ImageStereoScene";
                    }
                    break;
                case MediaSourceType.video:
                    if (newMainSource.stereoType == MediaStereoType.none)
                    {
                        unitySceneName = "30VideoScene";
                    }
                    else
                    {
                        unitySceneName = "31VideoStereoScene";
                    }
                    break;
                case MediaSourceType.other:
                    unitySceneName = "40UnityNativeScene";
                    break;
            }

            if (string.IsNullOrEmpty(unitySceneName))
            {
                UnityEngine.Debug.LogErrorFormat("NavigationManager.StartLoadScene_Prepare(): no suitable scene? newMainSource.sourceType={0}", newMainSource.sourceType);
                return;
            }
            UnityEngine.Debug.LogFormat("NavigationManager.StartLoadScene_Prepare(): suitable scene found, unity scene name={0} newMainSource.sourceType={1}", unitySceneName, newMainSource.sourceType);

            // Evicts from the memory cache only the old scene's resources that the new scene does
            // not need (the old URL set minus the new one), then hands the set to RecycleHashSet.
            if (oldScene != null)
            {
                var oldScenetMsPack = DataContainer.instance.sceneDataManager.GetMediaSourceUrlSet(oldScene.requiredResourcesDict);
                if (oldScenetMsPack != null && oldScenetMsPack.Count > 0)
                {
                    oldScenetMsPack.ExceptWith(DataContainer.instance.sceneDataManager.GetMediaSourceUrlSet(newScene.requiredResourcesDict));
                    CacheManager.RemoveMemoryCache(oldScenetMsPack.Cast<object>());
                }

                MediaSourceUrlStruct.RecycleHashSet(oldScenetMsPack);
            }

            // With this option on, the whole memory cache is cleared on every full scene change.
            if (AppFeatureOption.DefaultBehaviourOptions.ALWAYS_CLEAR_CACHE)
            {
                GalvaRio.Network.CacheManager.ClearAllMemoryCache(true);
            }

            Timing.RunCoroutine(StartLoadScene_LoadCoroutine(oldScene, newScene, unitySceneName));

            AppAnalytic.LogScene(newScene.name);
        }

        private IEnumerator<float> CurrentScene_RefreshCurrentScene()
        {
            yield return Timing.WaitForOneFrame;
            MediaSceneScriptBase.currentScene.RefreshCurrentScene();
        }

        private IEnumerator<float> CurrentScene_LoadNewScene()
        {
            yield return Timing.WaitForOneFrame;
            MediaSceneScriptBase.currentScene.LoadNewScene();
        }

        /// <summary>
        /// Sets sceneIsLoading first so back presses are ignored until SceneLoaded, then waits for
        /// the current scene to close and saves the new scene's raised watched count. It rotates
        /// the user by the change in default orientation: old 90 and new 30 rotates by -60, and
        /// with no old scene the full new orientation is applied.
        /// </summary>
        IEnumerator<float> StartLoadScene_LoadCoroutine(SceneDataModel oldScene, SceneDataModel selectedScene, string unitySceneName)
        {
            sceneIsLoading = true;
            yield return Timing.WaitForOneFrame;

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(CloseCurrentScene()));

            selectedScene.AddWatchedCount();
            selectedScene.SaveData();
            float oldInit = 0;
            if (oldScene != null)
            {
                oldInit = oldScene.defaultOrientation;
            }
            UserRigManager.RotateUserHorizontal(selectedScene.defaultOrientation - oldInit);

            SceneManager.LoadScene(unitySceneName);
        }

        /// <summary>
        /// Pushes the scene being left together with the streaming flag it was shown with.
        /// </summary>
        void ProcessBackStack(int oldSceneId, bool oldSceneStreaming, int newSceneId)
        {
            SceneStackStatus oldStackStatus = new SceneStackStatus();
            oldStackStatus.sceneId = oldSceneId;
            oldStackStatus.isStreaming = oldSceneStreaming;
            backStack.Push(oldStackStatus);
        }

        // UI Events
        void BackClicked()
        {
            // The override takes priority over everything, including the loading guard, and this
            // press consumes it.
            if (BackOverrideAction != null)
            {
                BackOverrideAction.Invoke();
                BackOverrideAction = null;
                return;
            }
            if(sceneIsLoading)
            {
                return;
            }
            // When BackToLastScene does not handle the press, 03SplashSphere quits at once. With
            // the library enabled and not active, the press returns to the library. Otherwise the
            // first press shows the quit dialog and later presses quit only if the platform allows
            // multi-back exit.
            if (!BackToLastScene())
            {
                if (SceneManager.GetActiveScene().name.Equals("03SplashSphere"))
                {
                    BackClicked_ConfirmQuit(true);
                }
                else
                {
                    if(DataContainer.instance.enableProjectLibrary)
                    {
                        if (!SceneManager.GetActiveScene().name.Equals("05ProjectLibrary"))
                        {
                            Timing.RunCoroutine(BackToProjectLibrary());
                            return;
                        }
                    }
                    if (!exitDialogShowed)
                    {
                        UserHUDManager.instance.ShowSimpleDialog(PublisherPlatformService.publishApi.GetExitAppString(), true, BackClicked_ConfirmQuit);
                        exitDialogShowed = true;
                    }
                    else if (PublisherPlatformService.publishApi.MultiBackExitApp())
                    {
                        BackClicked_ConfirmQuit(true);
                    }
                }
            }
        }

        /// <summary>
        /// Callback for the quit dialog and for direct quits; the dialog flag is reset either way,
        /// so the next back press shows the dialog again.
        /// </summary>
        void BackClicked_ConfirmQuit(bool confirm)
        {
            exitDialogShowed = false;
            if (confirm)
            {
                UnityEngine.Debug.Log("NavigationManager.BackClicked_ConfirmQuit() Application will quit.");

                Application.Quit();
            }
            else
            {
                UnityEngine.Debug.Log("NavigationManager.BackClicked_ConfirmQuit() not confirm, quit won't be performed.");
            }
        }

        /// <summary>
        /// log back stack and lookup scene id
        /// </summary>
        /// <returns>if scene found.</returns>
        bool BackToLastScene()
        {
            if (backStack.Count > 0)
            {
                // The entry is popped only once its scene starts loading; entries are reloaded
                // without pushing, so going back never grows the history.
                UnityEngine.Debug.LogFormat("NavigationManager.BackToLastScene() backstack retrieve id={0}", backStack.Peek());
                var lastStackStatus = backStack.Peek();
                StartLoadScene(lastStackStatus.sceneId, lastStackStatus.isStreaming, 0, false);
                // StartLoadScene returns nothing, so success is detected by selectedSceneId having
                // changed to the entry's id.
                if (DataContainer.instance == null || DataContainer.instance.selectedSceneId != lastStackStatus.sceneId)
                {
                    // The entry stays. A back while the current scene still opens or closes is
                    // taken as handled, so it neither leaves for the library nor asks to quit.
                    return IsCurrentSceneInTransition();
                }
                backStack.Pop();
                return true;
            }
            // False means the history is empty, so BackClicked falls back to the library or the
            // quit flow.
            return false;
        }

        /// <summary>
        /// Cancelable coroutine, release models and scene.
        /// </summary>
        IEnumerator<float> BackToProjectLibrary()
        {
            // Stops early if the library scene is not in the build or is already active.
            if(!Application.CanStreamedLevelBeLoaded("05ProjectLibrary"))
            {
                yield break;
            }
            if (SceneManager.GetActiveScene().name.Equals("05ProjectLibrary"))
            {
                yield break;
            }

            // The media scene must finish closing before shared data is cleared, the user rotation
            // is reset and the library is loaded synchronously.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(CloseCurrentScene()));

            ClearData();

            UserRigManager.ResetUserRotation(true, false);

            SceneManager.LoadScene("05ProjectLibrary");
        }

        /// <summary>
        /// Same teardown as BackToProjectLibrary, but it also switches DataContainer to online mode
        /// and loads 10Prepare asynchronously.
        /// </summary>
        IEnumerator<float> RestartCurrentHub()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(CloseCurrentScene()));

            ClearData();

            UserRigManager.ResetUserRotation(true, false);

            DataContainer.instance.SwitchToOnlineMode();

            SceneManager.LoadSceneAsync("10Prepare");
        }

        /// <summary>
        /// Finishes at once when there is no current scene, or when it is neither open nor meant to
        /// be open. Otherwise it requests the close and checks every three frames until the scene
        /// is gone or fully closed.
        /// </summary>
        IEnumerator<float> CloseCurrentScene()
        {
            if (MediaSceneScriptBase.currentScene != null)
            {
                if (!MediaSceneScriptBase.currentScene.targetOpen && !MediaSceneScriptBase.currentScene.isOpened)
                {
                    yield break;
                }
                MediaSceneScriptBase.currentScene.CloseCurrentScene();

                while (MediaSceneScriptBase.currentScene != null && (MediaSceneScriptBase.currentScene.targetOpen || MediaSceneScriptBase.currentScene.isOpened))
                {
                    yield return Timing.WaitForOneFrame;
                    yield return Timing.WaitForOneFrame;
                    yield return Timing.WaitForOneFrame;
                }
            }
        }

        /// <summary>
        /// Resets session state in shared systems and empties the back history; runs on app exit
        /// and before library or hub reloads.
        /// </summary>
        void ClearData()
        {
            ObjectPoolSystem.ClearObjectPooling();
            AppLogicCenter.ClearAllValues();
            UserHUDManager.instance.ClearElements();
            CacheManager.ClearAllMemoryCache(true);
            FileDownloader.StopAllDownload();
            DataContainer.instance.RemoveSelectedScene();
            DataContainer.instance.ClearUserMessage();
			backStack.Clear();
        }
    }
}
