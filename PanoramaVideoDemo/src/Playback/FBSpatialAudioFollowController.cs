/*
 * Keeps a spatial-audio decoder playing in step with a video PlaybackControllerBase. Initialize
 * opens the audio file; with a video controller it switches the decoder to an external clock and
 * mirrors the controller's play, pause, end and seek events. Without one, the decoder runs on its
 * own audio clock. After a short startup delay the decoder starts. Every LateUpdate then pulls the
 * decoder clock back when it drifts, makes the listener rotation follow the active camera, and
 * refreshes the test fields.
 */
using System.Collections;
using System.Collections.Generic;
using TBE;
using UnityEngine;

namespace PanoramaVideoDemo.Playback
{
    /// <summary>
    /// FB Spatial Audio 재생을 동영상 Playback에 추적시키는 컨트롤러
    /// </summary>
    public class FBSpatialAudioFollowController : MonoBehaviour
    {
        /// <summary>
        /// Drift limits in ms (80 and 700) and the minimum seconds between routine corrections (5).
        /// </summary>
        const float syncInterval = 5.0f;
        const int minDeltaDiff = 80;
        const int maxDeltaDiff = 700;

        [SerializeField]
        protected SpatDecoderFile fbSpatialPlayer;
        string filePath;
        PlaybackControllerBase originPlayer;
        float lastSync;
        /// <summary>
        /// Used only on Android (see useOffset): milliseconds added to the video time before
        /// comparing or syncing.
        /// </summary>
        int externalSyncTimeOffset = 280;
        bool useOffset = Application.platform == RuntimePlatform.Android;

        /************************************************
        /* test code
        /************************************************/
        [Header("Test")]
        public bool showDebugTextUI = false;
        public PlayState test_DecoderPlayState;
        public int test_VideoPlayTimeMs;
        public int test_PlaytimeMS;
        public int test_SyncTimeOffset;
        public float test_lastSync;

        private void Awake()
        {
            lastSync = 0;
        }

        public void Initialize(string tbeFilePath, PlaybackControllerBase externalTimer)
        {
            originPlayer = externalTimer;
            filePath = tbeFilePath;

            bool openRes = fbSpatialPlayer.open(filePath, ChannelMap.USE_CC);
            Debug.LogFormat("FBSpatialAudioFollowController.Initialize() open file status={0},\r\n filepath={1}",openRes, filePath);

            if (originPlayer != null)
            {
                fbSpatialPlayer.syncMode = SyncMode.EXTERNAL;
                originPlayer.onPlayEvent += OriginPlayer_onPlayEvent;
                originPlayer.onPauseEvent += OriginPlayer_onPauseEvent;
                originPlayer.onEndEvent += OriginPlayer_onEndEvent;
                originPlayer.onSeekEvent += OriginPlayer_onSeekEvent;
            }
            else
            {
                fbSpatialPlayer.syncMode = SyncMode.AUDIO;
            }

            StartCoroutine(Play_Delay());
        }

        private int GetOriginalPlayerTimeMs()
        {
            if(originPlayer == null)
            {
                // Without a video controller the decoder's own time is returned, so Update_Sync
                // sees zero drift and never corrects.
                return (int)fbSpatialPlayer.getElapsedTimeInMs();
            }

            // E.g. a video at 10000 ms is treated as 10280 ms on Android.
            return (useOffset) 
                ? originPlayer.currentTime + externalSyncTimeOffset
                : originPlayer.currentTime;
        }

        private void OriginPlayer_onSeekEvent()
        {
            fbSpatialPlayer.seekToMs(GetOriginalPlayerTimeMs());
        }

        private void OriginPlayer_onEndEvent()
        {
            fbSpatialPlayer.stop();
        }

        private void OriginPlayer_onPauseEvent()
        {
            fbSpatialPlayer.pause();
        }

        private void OriginPlayer_onPlayEvent()
        {
            fbSpatialPlayer.play();
        }

        /// <summary>
        /// Waits two frames before playing, then until the decoder reports PLAY, then one more
        /// frame before the first sync.
        /// </summary>
        IEnumerator Play_Delay()
        {
            yield return null;
            yield return null;
            fbSpatialPlayer.play();
            yield return null;
            yield return new WaitUntil(() => { return fbSpatialPlayer.getPlayState() == PlayState.PLAY; });

            yield return null;
            Update_Sync();
        }

        private void EventCallback(TBE.Event e)
        {
            Debug.LogFormat("FBSpatialAudioFollowController.EventCallback, event={0}", e);
        }

        void Start()
        {
            fbSpatialPlayer.events.newEvent += EventCallback;
        }

        void LateUpdate()
        {
            Update_Sync();
            Update_Rotation();

            Update_TestValue();
        }

        void Update_Sync()
        {
            // Absolute drift between video time and decoder time, in ms.
            var deltaDiffMs = Mathf.Abs(GetOriginalPlayerTimeMs() - (int)fbSpatialPlayer.getElapsedTimeInMs());
            if (deltaDiffMs < minDeltaDiff)                                        //deltaDiffMs가 낮추면 같은 timeMs에서 노이즈가 계속 발생
                return;
            // Drift under 700 ms is corrected at most once every 5 s, while larger drift is
            // corrected at once. E.g. 300 ms of drift 2 s after the last sync is skipped, but at 6
            // s it is applied. lastSync starts at 0, so routine corrections begin only 5 s after
            // the scene loads.
            if (((Time.timeSinceLevelLoad - lastSync) < syncInterval) &&
                (deltaDiffMs < maxDeltaDiff))
                return;

            // Only in external-clock mode while the decoder plays; lastSync advances only when a
            // correction is actually sent.
            if (originPlayer != null && fbSpatialPlayer.getPlayState() == PlayState.PLAY)
            {
                fbSpatialPlayer.setExternalClockInMs(GetOriginalPlayerTimeMs());
                lastSync = Time.timeSinceLevelLoad;
            }
        }

        void Update_Rotation()
        {
            if(originPlayer != null && fbSpatialPlayer.getPlayState() == PlayState.PLAY)
            {
                // Copies the active camera's rotation into the audio engine's listener, only while
                // the decoder plays against a video.
                var quaternion = UserRigManager.GetActiveCameraQuaternion();
                var tbQuat = new TBQuat(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
                
                AudioEngineManager.Instance.nativeEngine.setListenerRotation(tbQuat);
            }

        }

        /// <summary>
        /// Mirrors decoder and video state into the public test fields for inspection.
        /// </summary>
        void Update_TestValue()
        {
            if (originPlayer != null)
            {
                test_VideoPlayTimeMs = originPlayer.currentTime;
            }

            test_DecoderPlayState = fbSpatialPlayer.getPlayState();
            test_PlaytimeMS = (int)fbSpatialPlayer.getElapsedTimeInMs();
            test_SyncTimeOffset = externalSyncTimeOffset;
            test_lastSync = this.lastSync;
        }


        private void OnDestroy()
        {
            if (originPlayer != null)
            {
                originPlayer.onPlayEvent -= OriginPlayer_onPlayEvent;
                originPlayer.onPauseEvent -= OriginPlayer_onPauseEvent;
                originPlayer.onEndEvent -= OriginPlayer_onEndEvent;
                originPlayer.onSeekEvent -= OriginPlayer_onSeekEvent;
            }

            if(fbSpatialPlayer != null)
            {
                fbSpatialPlayer.stop();
            }
            
            if(AudioEngineManager.Instance != null && AudioEngineManager.Instance.nativeEngine != null)
            {
                // Resets the listener rotation to a default-constructed TBQuat.
                AudioEngineManager.Instance.nativeEngine.setListenerRotation(new TBQuat());
            }
        }

        public void SetVolume(float targetVol)
        {
            if(fbSpatialPlayer != null)
            {
                // Forwarded straight to the decoder's volume; ignored when no decoder is assigned.
                fbSpatialPlayer.volume = targetVol;
            }
        }
    }
}
