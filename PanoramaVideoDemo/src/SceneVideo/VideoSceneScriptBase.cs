/*
 * Base for scenes that play a video onto a panorama mesh through a shared playback controller.
 * Scene info gives the start position, the auto-play flag and a local path or streaming URL.
 * LoadSceneMedia loads the player and starts two coroutines: one seeks and reports errors, holding
 * loadingCount raised until it is done. The other routes audio through a spatial audio object when
 * a separate audio source exists. Once loading finishes, the mesh is sized from the first decoded
 * video texture. Reaching the end of the video ends the scene, and closing silences all audio
 * first.
 */
using GalvaRio;
using GalvaRio.Network;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using RenderHeads.Media.AVProVideo;
using System.Collections.Generic;
using TBE;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace PanoramaVideoDemo.SceneVideo
{
    /// <summary>
    /// 影片播放器專用腳本。負責初始化影片並將影片輸出套用於目標layer或圖片物件渲染元件上
    /// 播放器固定放於System layer，播放結果以工具方式送到畫面上渲染
    /// 目前已知，MediaPlayer.OutputMaterial.renderer.material不能直接更改，若要使用renderer.material的功能，需先將該元件串到player上
    /// </summary>
    public abstract class VideoSceneScriptBase : MediaSceneScriptBase
    {
        [Header("VideoSceneScriptBase")]
        [SerializeField] protected PlaybackControllerBase player;
        [SerializeField] protected ApplyToMesh meshApplier;

        /// <summary>
        /// Field of view in degrees, x across and y down. It stays (0,0) unless the media source
        /// has view parameters.
        /// </summary>
        protected Vector2 viewAngle = new Vector2();
        protected int startPos;
        protected bool autoPlay;
        protected FBSpatialAudioFollowController fbAudioFollower;

        //================================================================================
        #region static

        /// <summary>
        /// get player of current video player scene. return null if current scene isn't with player.
        /// </summary>
        /// <returns></returns>
        public static PlaybackControllerBase GetCurrentPlayer()
        {
            // currentScene is the active scene shared by all scene scripts; scenes without a video
            // player give null.
            if (currentScene != null && currentScene is VideoSceneScriptBase)
            {
                return (currentScene as VideoSceneScriptBase).player;
            }

            return null;
        }

        #endregion

        //================================================================================
        #region variables

        protected override bool shouldFilePathWithPrefix { get { return false; } }

        /// <summary>
        /// Local file path for downloaded media, or the streaming URL when isMediaStreaming is set.
        /// </summary>
        protected string videoPath
        {
            get
            {
                if (!isMediaStreaming)
                {
                    return mediaFileLocalPath;
                }
                else
                {
                    return mediaFileUrl.url;
                }
            }
        }

        protected override TimeRef timeRef { get { return player; } }

        #endregion

        //================================================================================
        #region unity

        protected override void Awake()
        {
            base.Awake();
            // Subscribed once per object, so the video ending ends the scene through OnSceneEnd.
            player.onEndEvent += VideoPlaysToEnd;
        }

        #endregion

        //================================================================================
        #region overrides

        protected override void LoadMediaMesh()
        {
            base.LoadMediaMesh();
            meshApplier.MeshRenderer = meshController.GetMainRenderer();

            if (usedMediaSource.viewParameter != null && usedMediaSource.viewParameter.Count > 0)
            {
                string xKey = MediaViewTypeParameter.xAngle.ToString();
                string yKey = MediaViewTypeParameter.yAngle.ToString();

                // Defaults of 360 by 180 cover a full sphere. float.TryParse writes 0 when the
                // text does not parse, so a malformed value gives 0, not the default. Example:
                // only xAngle "180" gives (180, 180).
                float x = 360f;
                if (usedMediaSource.viewParameter.ContainsKey(xKey))
                {
                    float.TryParse(usedMediaSource.viewParameter[xKey], out x);
                }
                float y = 180f;
                if (usedMediaSource.viewParameter.ContainsKey(yKey))
                {
                    float.TryParse(usedMediaSource.viewParameter[yKey], out y);
                }

                viewAngle = new Vector2(x, y);
            }
        }

        protected override void RefreshMediaInfo()
        {
            base.RefreshMediaInfo();

            // In single-scene debug these come from CreateTestEnvironment instead of the shared
            // data container.
            if (!singleSceneDebug)
            {
                startPos = DataContainer.instance.selectedSceneStartPosition;
                autoPlay = DataContainer.instance.selectedSceneAutoPlay;
            }

            if (usedScene != null)
            {
                Debug.LogFormat("VideoSceneScriptBase RefreshMediaInfo, video={0}\r\nSeekPos={1} loop={2} autoPlay={3}", videoPath, startPos, usedScene.loop, autoPlay);
            }
            else
            {
                Debug.LogError("VideoSceneScriptBase usedmedia is null?! Nothing will be loaded");
            }

            // An empty path is reported at once through ErrorCallback; loading still goes on
            // afterwards.
            if (string.IsNullOrEmpty(videoPath))
            {
                ErrorCallback.Invoke(AppErrorConstant.ERROR_SCENE_VIDEO_FILEPATH, LocalizeReader.GetString("Error_Video_NotPlayable"), string.Format("VideoSceneScriptBase media file format wrong! sceneid={0} path={1} \r\n url={2}",
                    usedScene?.id ?? -1, videoPath, mediaFileUrl));
            }
        }

        protected override void CreateTestEnvironment()
        {
            // Without test data the whole test setup, including the base one, is skipped.
            if (sceneTestData == null)
            {
                return;
            }

            base.CreateTestEnvironment();

            startPos = sceneTestData.startPosMS;
            autoPlay = sceneTestData.autoPlay;
        }

        /// <summary>
        /// 播出資料重整。戰棋所有內容ready時會被呼叫
        /// </summary>
        protected override void RefreshCurrentMedia()
        {
            base.RefreshCurrentMedia();

            // startPos is passed so a refresh restarts from the scene's start position, not from
            // where playback stood.
            if (autoPlay)
            {
                player.Play(startPos);
            }
        }

        protected override void LoadSceneMedia()
        {
            if (usedScene != null)
            {
                player.Load(videoPath, false, usedScene.loop);
                player.SetAudioVolume(usedScene.audioVolume);

                // Both coroutines are bound to the player's GameObject, so destroying it stops
                // them.
                Timing.RunCoroutine(LoadMainMedia_Async().CancelWith(player.gameObject));
            }

            Timing.RunCoroutine(CreateTBEAudioObject().CancelWith(player.gameObject));
        }

        protected IEnumerator<float> LoadMainMedia_Async()
        {
            loadingCount += 1;

            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;

            // Either outcome ends the wait; an error skips the seek and is reported below.
            yield return Timing.WaitUntilDone(new WaitUntil(() => player.isPlayReady || player.hasError));

            if (!player.hasError)
            {
                // A start position of 5 or less plays from the beginning with no seek; after a
                // seek the wait repeats until the player is ready again.
                if (startPos > 5)
                {
                    player.SeekTo(startPos);
                }

                yield return Timing.WaitUntilDone(new WaitUntil(() =>
                {
                    return player.isPlayReady || player.hasError;
                }));
            }

            yield return Timing.WaitForOneFrame;

            if (player.hasError)
            {
                string errorMsg = string.Empty;
                // An empty URL is reported as missing media, anything else as an unplayable video.
                if (string.IsNullOrWhiteSpace(mediaFileUrl.url))
                {
                    errorMsg = LocalizeReader.GetString("Error_Media_Not_Exist");
                }
                else
                {
                    errorMsg = LocalizeReader.GetString("Error_Video_NotPlayable");
                }

                ErrorCallback.Invoke(AppErrorConstant.ERROR_SCENE_VIDEO_PLAYEROBJ, errorMsg,
                    string.Format("VideoSceneScriptBase Error on player! sceneid={0} media file path={1}\r\n error={2}", usedScene.id, videoPath, player.errorMessage));
            }

            //加載主素材完成
            yield return Timing.WaitForOneFrame;
            // Lowered only after the seek and error report, so the scene is not treated as loaded
            // while the seek is still running.
            loadingCount -= 1;
        }

        protected override void LoadMediaInteraction_InitManager()
        {
            // Interactive elements are timed from the video player's clock.
            mediaInteractiveManager.CreateProcessor(MIProcessorType.simpleTimer, player);
        }

        /// <summary>
        /// 讀取音訊物件
        /// </summary>
        /// <returns></returns>
        protected IEnumerator<float> CreateTBEAudioObject()
        {
            // With a separate audio source and local playback, the video's own audio is muted and
            // the spatial engine plays the audio file instead. Streaming always uses the video's
            // own audio.
            if (usedScene.mediaAudioSourceId != 0 && !isMediaStreaming)
            {
                player.SetMute(true);

                // The engine prefab is created only when no instance exists yet. The audio group
                // is created once per scene script and later just turned back on.
                if (AudioEngineManager.Instance == null)
                {
                    AsyncOperationHandle<GameObject> operation = Addressables.InstantiateAsync("Assets/Core/MediaPlayer/FB360Audio/FBSpatialAudioEngine.prefab");
                    while (!operation.IsDone)
                    {
                        yield return Timing.WaitForOneFrame;
                        yield return Timing.WaitForOneFrame;
                    }
                }

                if (fbAudioFollower == null)
                {
                    AsyncOperationHandle<GameObject> operation = Addressables.InstantiateAsync("Assets/Core/MediaPlayer/FB360Audio/FBSpatialAudioGroup.prefab");
                    while (!operation.IsDone)
                    {
                        yield return Timing.WaitForOneFrame;
                        yield return Timing.WaitForOneFrame;
                    }

                    fbAudioFollower = operation.Result.GetComponent<FBSpatialAudioFollowController>();
                }
                else
                {
                    fbAudioFollower.gameObject.SetActive(true);
                }

                // The audio file is always taken at raw quality and synced to the player.
                string mediaAudioPath = DataContainer.instance.sceneDataManager.GetMediaSourceMainFilePath(usedScene.mediaAudioSourceId, MediaQualityType.raw, false);
                fbAudioFollower.Initialize(mediaAudioPath, player);

                yield return Timing.WaitForOneFrame;

                yield return Timing.WaitUntilDone(new WaitUntil(() => player.isPlayReady));
            }
            else
            {
                player.SetMute(false);

                if (fbAudioFollower != null)
                {
                    fbAudioFollower.gameObject.SetActive(false);
                }

                yield return Timing.WaitForOneFrame;

                yield return Timing.WaitUntilDone(new WaitUntil(() => player.isPlayReady));
            }
        }

        protected override bool IsLoadFinished()
        {
            // A player error also counts as finished, so a failed video does not block scene
            // loading forever.
            return base.IsLoadFinished() && (player.isPlayReady || player.hasError);
        }

        protected void VideoPlaysToEnd()
        {
            OnSceneEnd();
        }

        /// <summary>
        /// 資料重整程序的額外動作，部分子類別需要對畫面大小進行額外調整
        /// 語系或素材下載完成之後，都會重新呼叫此函式
        /// </summary>
        protected override IEnumerator<float> LoadSceneFinish_Extra()
        {
            if (!player.hasError)
            {
                //播放器為預設關，主素材載入後再開
                Debug.LogFormat("VideoSceneScriptBase.LoadSceneFinish_Extra(): Ready to play video! sceneid={0} duration={1}\r\n filepath={2}",
                    usedScene.id, player.totalDuration, videoPath);

                if (autoPlay)
                {
                    player.Play();
                }

                yield return Timing.WaitForOneFrame;

                // Without autoPlay this waits until some other caller starts playback.
                yield return Timing.WaitUntilDone(new WaitUntil(() => player.isPlaying));

                yield return Timing.WaitForOneFrame;

                // The texture can still be null for a few frames after playback starts, so its
                // size is polled before the mesh is sized from its width and height and viewAngle.
                while (player.GetCurrentTexture() == null)
                {
                    yield return Timing.WaitForOneFrame;
                }

                meshController.SetMediaMeshParameter(new Vector3(player.GetCurrentTexture().width, player.GetCurrentTexture().height), viewAngle);
            }
            else
            {
                // On a player error the mesh is hidden and interactive elements are removed
                // instead.
                meshController.SetMediaOpen(false);
                mediaInteractiveManager.ClearMIElements();
            }
        }

        public override void CloseCurrentScene(bool immediate = false)
        {
            // Video and spatial audio are silenced before the base close, so no sound carries into
            // any close transition.
            player.SetAudioVolume(0);
            player.SetMute(true);

            if (fbAudioFollower != null)
            {
                fbAudioFollower.SetVolume(0);
            }
            base.CloseCurrentScene(immediate);
        }

        #endregion
    }
}
