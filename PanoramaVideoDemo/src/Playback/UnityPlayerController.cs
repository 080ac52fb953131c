/*
 * Implements PlaybackControllerBase on Unity's VideoPlayer. Load, Play, Pause and seek requests
 * only enqueue an action. Each Update starts the next action as a coroutine, and none starts while
 * another holds isDoingAction, so operations run strictly in request order. Loading prepares the
 * video, computes its duration and raises the ready event; seeking turns milliseconds into a frame
 * and waits for the player to reach it. After a player error the queue runs no further actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace PanoramaVideoDemo.Playback
{
    [RequireComponent(typeof(VideoPlayer))]
    public class UnityPlayerController : PlaybackControllerBase
    {
        private VideoPlayer player;
        private AudioSource playerAudio;

        public float showTime;
        public float showFrame;
        public float showTotalFrame;
        public bool showIsPlaying;
        public bool showPrepared;

        /// <summary>
        /// Pending operations in request order. seekPosition holds the target ms for the next seek
        /// and is overwritten by each new seek request.
        /// </summary>
        private Queue<ActionQueueName> actionQueue;
        private bool isDoingAction;
        private int seekPosition;

        public override bool isPlaying {
            get
            {
                return player.isPlaying;
            }
        }

        public override bool isEnd
        {
            get
            {
                if (!isPlayReady)
                {
                    return false;
                }

                // Being within two frames of the last frame counts as the end; e.g. frame 298 of
                // 300 gives true.
                return player.frame + 2 >= (long)player.frameCount;
            }
        }

        public override bool isPlayReady
        {
            get
            {
                // Also false while any queued action is running.
                return (player.isPrepared && isDataReady && !isDoingAction);
            }
        }

        public override float currentPlayProgress
        {
            get
            {
                // Fraction of frames played; e.g. frame 150 of 300 gives 0.5.
                return 1.0f * player.frame / (long)player.frameCount;
            }
        }

        public override int currentTime
        {
            get
            {
                // Before the player is prepared, frame is -1 and frameRate 0: no time yet.
                if (!player.isPrepared)
                {
                    return 0;
                }

                // E.g. frame 90 at 30 fps gives 3000 ms.
                return (int)(player.frame / player.frameRate * 1000f);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            actionQueue = new Queue<ActionQueueName>();

            player = GetComponent<VideoPlayer>();
            playerAudio = player.GetComponent<AudioSource>();
            
            // The loop-point and error callbacks feed PlayerEnd and hasError.
            player.loopPointReached += PlayerEndEvent;
            player.errorReceived += PlayerError;
            // With skipOnDrop off, the player does not skip frames to keep up with real time.
            player.skipOnDrop = false;
            shouldPlaying = false;
            isDoingAction = false;
            
            
        }

        private void PlayerError(VideoPlayer source, string message)
        {
            hasError = true;
            errorMessage = message;
        }

        public override Texture GetCurrentTexture()
        {
            return player.texture;
        }

        /// <summary>
        /// 영상 Load, 영상 로드 시 모든 오디오 음소거 설정
        /// </summary>
        /// <param name="url"></param>
        /// <param name="autoPlay"></param>
        /// <param name="loop"></param>
        public override void Load(string url, bool autoPlay, bool loop)
        {
            base.Load(url, autoPlay, loop);
            actionQueue.Enqueue(ActionQueueName.load);
        }

        /// <summary>
        /// 재생
        /// </summary>
        /// <param name="position">Play position for ms</param>
        public override void Play(int position = -1)
        {
            // A non-negative position queues a seek before the play, so playback starts from
            // there.
            if (position >= 0)
                SeekTo(position);

            actionQueue.Enqueue(ActionQueueName.play);

            shouldPlaying = true;  //영상 Pasuse 상태는 강제로 실행되기도 하므로, Play의 경우 true는 공통적으로 실행
        }

        /// <summary>
        /// 정지
        /// </summary>
        public override void Pause()
        {
            actionQueue.Enqueue(ActionQueueName.pause);

            shouldPlaying = false;  //영상 Play 상태는 강제로 실행되기도 하므로, Pause의 경우 false는 공통적으로 실행
        }

        /// <summary>
        /// 특정 시점 이동
        /// </summary>
        /// <param name="position"></param>
        public override void SeekTo(int position)
        {
            seekPosition = position;
            actionQueue.Enqueue(ActionQueueName.seek);
        }

        /// <summary>
        /// 특정 시점 이동 (백분율)
        /// </summary>
        /// <param name="percent"></param>
        public override void SeekToPercent(float percent)
        {
            if (totalDuration == 0)
                return;

            // percent is a fraction of totalDuration; e.g. 0.5 of 10000 ms gives 5000 ms. Ignored
            // until loading has set a duration.
            seekPosition = (int)(percent * totalDuration);
            actionQueue.Enqueue(ActionQueueName.seek);
        }

        /// <summary>
        /// 소리 음소거, 0번 그룹에만 적용
        /// </summary>
        /// <param name="shouldMute"></param>
        public override void SetMute(bool shouldMute)
        {
            player.SetDirectAudioMute(0, shouldMute);
            playerAudio.mute = shouldMute;
        }

        /// <summary>
        /// 소리 크기 조절, 0번 그룹에만 적용
        /// </summary>
        /// <param name="percent"></param>
        public override void SetAudioVolume(float percent)
        {
            // percent runs 0–100 and becomes 0–1; e.g. 50 sets 0.5 on both direct track 0 and the
            // AudioSource.
            player.SetDirectAudioVolume(0, percent / 100);
            playerAudio.volume = percent/100;
        }

        private IEnumerator LoadAction()
        {
            // Set before the first yield, so UpdateAction already sees it when it dequeues this
            // action.
            isDoingAction = true;

            // Each setup step runs on its own frame.
            yield return null;
            playerAudio.enabled = false;

            yield return null;
            player.url = uri;

            yield return null;
            player.isLooping = isLoop;

            yield return null;
            player.Prepare();

            while (!player.isPrepared && !hasError)
            {
                yield return null;
            }

            // On error the coroutine ends with isDoingAction still true, and UpdateAction also
            // stops on hasError, so no later action runs.
            if (hasError)
            {
                yield break;
            }

            yield return null;
            // Duration in ms; e.g. 300 frames at 30 fps gives 10000.
            totalDuration = (int)(player.frameCount * 1.0f / player.frameRate * 1000);


            yield return null;
            isDataReady = true;
            playerAudio.enabled = true;
            OnPlayerReady();

            yield return null;
            // Play here only enqueues; the play runs after this coroutine clears isDoingAction.
            if (isAutoPlay)
            {
                Play();
            }

            isDoingAction = false;
        }

        private IEnumerator PlayAction()
        {
            isDoingAction = true;
            yield return null;


            player.Play();
            player.playbackSpeed = 1;
            OnPlay();

            yield return null;
            isDoingAction = false;
        }

        private IEnumerator PauseAction()
        {
            isDoingAction = true;
            yield return null;

            player.Pause();

            OnPause();

            yield return null;
            isDoingAction = false;
        }

        private IEnumerator SeekToAction()
        {
            isDoingAction = true;

            // Audio stays off for the whole seek and is turned back on after the target frame is
            // reached.
            playerAudio.enabled = false;
            yield return null;

            player.Play();
            yield return null;

            // Milliseconds to frame; e.g. 5000 ms in a 10000 ms, 300-frame video gives frame 150.
            long targetFrame = (long)(seekPosition / (player.frameCount / player.frameRate * 1000) * player.frameCount);
            player.frame = targetFrame;
            while (player.frame < targetFrame)
            {
                yield return null;
            }
            player.Pause();
            yield return null;

            // Resumes only if playback is wanted, so a seek made while paused stays paused.
            if (shouldPlaying)
            {
                player.Play();
            }
            playerAudio.enabled = true;

            // Raised after the target frame is reached; FBSpatialAudioFollowController seeks its
            // decoder on this event.
            OnSeek();

            isDoingAction = false;
        }

        private void PlayerEndEvent(VideoPlayer vp)
        {
            Debug.LogWarning($"UnityPlayerController PlayerEnd() called.");
            PlayerEnd();
        }

        /// <summary>
        /// Replaces the base behaviour: nothing restarts here, because a looping VideoPlayer loops
        /// by itself. For a non-looping video the wanted state is cleared and the end event raised.
        /// </summary>
        protected override void PlayerEnd()
        {
            if (!player.isLooping)              //just for loop되는 영상의 endEvent도 체크함
            {
                shouldPlaying = false;
                OnEnd();
            }
        }

        /// <summary>
        /// Runs the action queue, then copies the player state into the show* fields.
        /// </summary>
        protected override void Update()
        {
            UpdateAction();

            showTime = (float)player.time;
            showFrame = player.frame;
            showTotalFrame = player.frameCount;
            showIsPlaying = player.isPlaying;
            showPrepared = player.isPrepared;
        }

        private void UpdateAction()
        {
            if (isDoingAction || hasError)
            {
                return;
            }

            // Starts at most one action per frame and removes it from the queue right after
            // starting its coroutine.
            if (actionQueue.Count > 0)
            {
                switch (actionQueue.Peek())
                {
                    case ActionQueueName.load:
                        StartCoroutine(LoadAction());
                        break;
                    case ActionQueueName.play:
                        StartCoroutine(PlayAction());
                        break;
                    case ActionQueueName.pause:
                        StartCoroutine(PauseAction());
                        break;
                    case ActionQueueName.seek:
                        StartCoroutine(SeekToAction());
                        break;
                }
                actionQueue.Dequeue();
            }
        }
    }
}
