/*
 * Decides the highest video quality the device may use and stores it as the user's maxVideoType,
 * raising streamingQuality to match. On Start, an already stored value other than raw is kept.
 * Otherwise a platform shortcut is tried. If none applies, a coroutine plays each test clip in
 * turn. The first clip that plays to within 8 frames of its end, with no player error, no
 * "unsupported" log line and no long frame stall, sets the quality. If no clip passes, resHD is
 * used and an error code is kept. Other code can poll videoTestFinished, videoTestSuccess and the
 * static errorCode/errorMsg once the test ends.
 */
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.Video;

namespace PanoramaVideoDemo.ScenePrepare
{
    /// <summary>
    /// 動態探測能播放的最高影片品質，部分平台有其限制
    /// </summary>
    public class CheckVideoCompatScript : MonoBehaviour
    {
        //================================================================================
        #region variables

        [SerializeField] private VideoPlayer player;
        /// <summary>
        /// Needs at least four entries, which Awake maps in order to 4k, 3k, FullHD and HD; fewer
        /// throws in Awake, and null entries are skipped during the test.
        /// </summary>
        [SerializeField] private VideoClip[] testClips;

        [Header("Debug")]
        [SerializeField] private bool forceTestCompat = false;
        [SerializeField] private bool forceTestFail = false;
        [SerializeField] private bool debugDeviceQuality;
        [SerializeField] private MediaQualityType forceDeviceQualityType = MediaQualityType.resFullHD;
        [Header("EditorBehaviour")]
        [SerializeField] private bool forceEditorQuality = true;
        [SerializeField] private MediaQualityType forceEditorQualityType = MediaQualityType.resFullHD;

        /// <summary>
        /// Quality-to-clip map built in Awake and walked by VideoTestIEnum until the first clip
        /// that passes.
        /// </summary>
        private Dictionary<MediaQualityType, VideoClip> testVideoFileDict;

        //test status
        public bool videoTestFinished { get; private set; } = false;
        public bool videoTestSuccess { get; private set; } = false;
        private bool videoPlayErrorMark = false;

        //log max frame skips
        private int frameDropCount = 0;

        //error code
        public static int errorCode { get; private set; } = 0;
        /// <summary>
        /// Static, so these survive this object; Awake resets errorCode but leaves errorMsg from an
        /// earlier run.
        /// </summary>
        public static string errorMsg { get; private set; }

        #endregion

        //================================================================================
        #region unity

        private void Awake()
        {
            // Reset here because errorCode is static and may still hold a code from an earlier
            // test.
            errorCode = 0;
            videoTestFinished = false;
            videoTestSuccess = false;

            testVideoFileDict = new Dictionary<MediaQualityType, VideoClip>();
            testVideoFileDict.Add(MediaQualityType.res4k, testClips[0]);
            testVideoFileDict.Add(MediaQualityType.res3k, testClips[1]);
            testVideoFileDict.Add(MediaQualityType.resFullHD, testClips[2]);
            testVideoFileDict.Add(MediaQualityType.resHD, testClips[3]);

            videoPlayErrorMark = false;

            player.errorReceived += Player_ErrorReceived;
            player.loopPointReached += (VideoPlayer c0) =>
            {
            };
            player.frameDropped += Player_FrameDropped;
        }

        private void OnDestroy()
        {
            // Also unsubscribes if the object is destroyed while the test coroutine is still
            // running, before the coroutine removes the handler itself.
            Application.logMessageReceived -= AppLogMonitor;
        }


        private void Start()
        {
            if (forceTestCompat)
            {
                SetMaxVideoType(MediaQualityType.raw);
            }

            // raw marks "no cap decided yet"; any other stored value is accepted without testing.
            if (DataContainer.instance.userSettingData.maxVideoType == MediaQualityType.raw)
            {
                Debug.Log("UserSettingData.data.maxVideoType is not set. Try to decide media source type.");

                MediaQualityType mediaType = forceTestCompat ? MediaQualityType.raw : PreDecideCap();
                Debug.LogFormat("CheckVideoCompatScript detectFreeType= {0}", mediaType);

                if (mediaType == MediaQualityType.raw)
                {
                    // No shortcut applied, so the cap is found by actually playing the test clips.
                    StartCoroutine(VideoTestIEnum());
                }
                else
                {
                    SetMaxVideoType(mediaType);

                    videoTestFinished = true;
                    videoTestSuccess = true;
                }
            }
            else
            {
                videoTestFinished = true;
                videoTestSuccess = true;
            }
        }

        #endregion

        //================================================================================
        #region private methods

        /// <summary>
        /// 依該平台先天規格決定影片規格
        /// </summary>
        private MediaQualityType PreDecideCap()
        {
            // Checks run in priority order: debug override, then editor override, then the
            // high-quality VR flag, which returns res4k without testing; raw means the clip test
            // must decide.
            if (debugDeviceQuality)
            {
                return forceDeviceQualityType;
            }

            if (PlatformSpec.IsEditor() && forceEditorQuality)
            {
                return forceEditorQualityType;
            }

            if (VRSystemManager.isHighQuality)
            {
                return MediaQualityType.res4k;
            }

            return MediaQualityType.raw;
        }

        /// <summary>
        /// 依螢幕大小等條件修改最大影片格式
        /// </summary>
        private MediaQualityType PostDecideCap(MediaQualityType decideResult)
        {
            // Applies only on mobile when both screen sides are under 1300 pixels, e.g. 1280×720
            // passes while 1920×1080 fails on width. In that case results ordered below resFullHD
            // in the enum are moved to resFullHD.
            if (PlatformSpec.IsMobilePlatform() && Screen.width < 1300 && Screen.height < 1300)
            {
                if (decideResult < MediaQualityType.resFullHD)
                {
                    Debug.Log("CheckVideoCompatScript.PostDecideCap() Screen Resolution is around 720p, max video cap will set to 1080p.");
                    return MediaQualityType.resFullHD;
                }
                else
                {
                    return decideResult;
                }
            }

            return decideResult;
        }

        /// <summary>
        /// 設定當前影片解析度上限，因使用型態不同而有不同影響，需注意後續串流解析度的設定
        /// </summary>
        /// <param name="sourceType"></param>
        private void SetMaxVideoType(MediaQualityType sourceType)
        {
            DataContainer.instance.userSettingData.maxVideoType = sourceType;
            // Keeps streamingQuality from being ordered below the new cap, so a later streaming
            // setting stays at or above maxVideoType in enum order.
            if (DataContainer.instance.userSettingData.streamingQuality < DataContainer.instance.userSettingData.maxVideoType)
            {
                DataContainer.instance.userSettingData.streamingQuality = DataContainer.instance.userSettingData.maxVideoType;
            }
        }

        private void Player_ErrorReceived(VideoPlayer vp, string msg)
        {
            // 403 marks an error reported by the player itself; 402 in AppLogMonitor marks one
            // found only in the log.
            errorCode = 403;
            videoPlayErrorMark = true;
            Debug.LogError("CheckVideoCompatScript test error received, " + "\r\nerror: " + msg);
            errorMsg = msg;
        }

        /// <summary>
        /// 就算沒有播放也允許frame skip
        /// </summary>
        /// <param name="vp"></param>
        private void Player_FrameDropped(VideoPlayer vp)
        {
            // Only drops during playback are counted. The count is reset per clip and only appears
            // in log output; it does not decide pass or fail.
            if (vp.isPlaying)
            {
                Debug.LogWarningFormat("CheckVideoCompatScript test Frame Dropped, current frame={0}, current count={1}", vp.frame, frameDropCount);
                frameDropCount++;
            }
        }

        //Oculus Go no error at outside of player ErrorReceived
        private void AppLogMonitor(string logStr, string stackTrace, LogType type)
        {
            // Watches every app log line while the test runs, because some players report an
            // unsupported format only through the log. Any line containing "unsupported" fails the
            // current clip with code 402.
            if (logStr.Contains("unsupported"))
            {
                Debug.LogFormat("CheckVideoCompatScript.AppLogMonitor Log detected, type={0}", type);
                Debug.Log(logStr);

                errorCode = 402;
                videoPlayErrorMark = true;
            }
        }
        #endregion

        //================================================================================
        #region logic

        /// <summary>
        /// test each resolution/media type is able to play
        /// </summary>
        /// <returns></returns>
        private IEnumerator VideoTestIEnum()
        {
            // Keeps the device awake for the whole test; released at the end under the same caller
            // name.
            AppManager.SetPreventSleep(true, typeof(CheckVideoCompatScript).Name);
            yield return new WaitForSeconds(0.5f);

            Debug.LogFormat("CheckVideoCompatScript Test video compability starts! time={0:HH.mm.ss.fff}", System.DateTime.Now);
            Application.logMessageReceived += AppLogMonitor;

            foreach (KeyValuePair<MediaQualityType, VideoClip> kvp in testVideoFileDict)
            {
                Debug.LogFormat("CheckVideoCompatScript Check {0} compatibility, time={1:HH.mm.ss.fff}", kvp.Key, System.DateTime.Now);
                // Skips a clip whose quality is ordered below the device's memory-based limit from
                // GetMaxAvailableQuality.
                if (GetMaxAvailableQuality() > kvp.Key)
                {
                    Debug.LogError("CheckVideoCompatScript video max GetMaxAvailableQuality doesn't meet. Continue to next.");
                    continue;
                }

                if (kvp.Value == null)
                {
                    Debug.LogError("CheckVideoCompatScript video clip is null!!!!!");
                    continue;
                }

                player.source = VideoSource.VideoClip;
                yield return new WaitForSeconds(0.1f);


                //強制前一個設定被停止，否則prepare不會成功啟動且orwell會聽取speed的資料
                Debug.Log("CheckVideoCompatScript init next clip and Set Clip null");
                // Clearing the clip first and resetting the per-clip counters and error flag means
                // errors from the previous clip cannot fail this one.
                player.clip = null;
                frameDropCount = 0;
                videoPlayErrorMark = false;
                //等待撥放器播完threadTask清空後再設下個clip
                yield return new WaitForSeconds(0.1f);

                Debug.Log("CheckVideoCompatScript Set Clip");
                player.clip = kvp.Value;
                yield return null;
                yield return new WaitForSeconds(0.5f);
                bool testFinished = false;
                bool testStopped = false;

                Debug.Log("CheckVideoCompatScript ready to prepare");
                player.Prepare();
                // Waits until prepared, or leaves early if an error handler or the log monitor has
                // already flagged the clip.
                while (!player.isPrepared && !videoPlayErrorMark)
                {
                    yield return null;
                }

                yield return null;

                Debug.LogFormat("CheckVideoCompatScript ready to play, frameCount={0}, current errorMark={1}, resolution={2}",
                    player.frameCount, videoPlayErrorMark, player.clip.width);
                player.Play();

                yield return null;

                int lastFrame = 0;
                if (videoPlayErrorMark)
                {
                    testFinished = true;
                }

                int sameFrameCount = 0;
                while (!testFinished)
                {
                    if (testStopped)
                    {
                        testFinished = true;
                    }

                    // frameCount is unsigned and frame is signed, so the cast keeps the
                    // subtraction signed. Example: 300 frames with frame 293 gives 7, below 8, so
                    // the clip counts as played through. testStopped then allows one more pass
                    // before the loop ends.
                    if (((long)player.frameCount - player.frame) < 8)
                    {
                        testStopped = true;
                    }

                    // lastFrame starts at 0, so a player that never leaves frame 0 also counts as
                    // stuck.
                    if (player.frame == lastFrame)
                    {
                        //detect video performance issue
                        if (++sameFrameCount >= 140)
                        {
                            videoPlayErrorMark = true;
                            Debug.LogErrorFormat("CheckVideoCompatScript test Performance issue detected, frame stuck at={0}", lastFrame);
                        }
                    }
                    else
                    {
                        sameFrameCount = 0;
                    }

                    lastFrame = (int)player.frame;

                    if (videoPlayErrorMark)
                    {
                        testFinished = true;
                    }

                    // Debug switch: flags an error after the first pass, so the next pass ends the
                    // clip as failed.
                    if (forceTestFail)
                    {
                        videoPlayErrorMark = true;
                    }

                    yield return null;
                }

                Debug.LogFormat("CheckVideoCompatScript play finished. errorMark={0}", videoPlayErrorMark);
                yield return null;

                // A failed clip is stopped and given a short pause before the next, lower entry is
                // tried; the first success records its quality and ends the search.
                if (videoPlayErrorMark)
                {
                    yield return null;

                    player.Stop();
                    yield return null;
                    yield return new WaitForSeconds(0.2f);
                    continue;
                }
                else
                {
                    videoTestSuccess = true;

                    SetVideoQuality(kvp.Key);

                    break;
                }
            }

            yield return null;
            yield return null;

            // maxVideoType still raw means no clip passed. The test reports failure, keeps any
            // 402/403 code, and falls back to resHD so playback can still go ahead.
            if (DataContainer.instance.userSettingData.maxVideoType == MediaQualityType.raw)
            {
                videoTestSuccess = false;
                if (errorCode == 0)
                {
                    errorCode = AppErrorConstant.ERROR_PREPARE_VIDEO_TEST_FAIL;
                }

                Debug.LogError("CheckVideoCompatScript check video format error! can't decide which format is this. Will be using HD version.");
                SetVideoQuality(MediaQualityType.resHD);
            }

            videoTestFinished = true;
            AppManager.SetPreventSleep(false, typeof(CheckVideoCompatScript).Name);

            // Removed only after the test so later unrelated "unsupported" log lines do not touch
            // errorCode.
            Application.logMessageReceived -= AppLogMonitor;
        }

        private void SetVideoQuality(MediaQualityType result)
        {
            Debug.LogFormat("CheckVideoCompatScript.VideoTestSuccess() {0} compatibility test Finished, time={1:HH.mm.ss.fff}", result, System.DateTime.Now);

            //依平台別、解析度判定最大解析度。MaxType 是被使用到的地方，之後串流解析度最大值也會以此MaxType為依據
            result = PostDecideCap(result);
            Debug.LogFormat("CheckVideoCompatScript.VideoTestSuccess() Final Result: {0}, will use this.", result);

            SetMaxVideoType(result);
            // Releases the test clip once the result is stored.
            player.clip = null;
        }

        /// <summary>
        /// get max media quality by device spec
        /// 預設硬體對於HD影片播放並不是問題，目前已知會造成該狀況的只有Oculus Go
        /// </summary>
        /// <returns></returns>
        private MediaQualityType GetMaxAvailableQuality()
        {
            // SystemInfo.systemMemorySize is in megabytes. Example: an iPhone with 1024 MB gets
            // res3k and one with 512 MB gets resFullHD; above 1200 MB, and on every other
            // platform, the limit is raw.
            MediaQualityType limitType = MediaQualityType.raw;

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (SystemInfo.systemMemorySize <= 600)
                {
                    limitType = MediaQualityType.resFullHD;
                }
                else if (SystemInfo.systemMemorySize <= 1200)
                {
                    limitType = MediaQualityType.res3k;
                }
                else
                {
                    limitType = MediaQualityType.raw;
                }
            }
            else
            {
                limitType = MediaQualityType.raw;
            }

            return limitType;
        }
        #endregion
    }
}
