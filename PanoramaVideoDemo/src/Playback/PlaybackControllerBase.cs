/*
 * Abstract base for video playback controllers, built on TimeRef. It stores the load parameters
 * and declares the state queries and operations that subclasses implement. Its events are raised
 * through protected On* helpers. Awake can register for app focus changes and four scene commands
 * (toggle, play, pause, continue), and OnDestroy removes the same registrations. On losing focus
 * it records the position and whether playback was wanted, then pauses; on regaining focus it
 * seeks back and resumes if needed.
 */
using PanoramaVideoDemo.Model;
using System;
using UnityEngine;

namespace PanoramaVideoDemo.Playback
{
    public abstract class PlaybackControllerBase : TimeRef
    {
        #region Variables
        public string uri
        {
            get; protected set;
        }

        public bool isLoop
        {
            get; protected set;
        }

        public bool isAutoPlay
        {
            get; protected set;
        }
        /// <summary>
        /// Last focus state seen by VideoFocusChanged; it starts true, so a first focused
        /// notification is ignored.
        /// </summary>
        protected bool previousFocus;

        public abstract bool isPlaying { get; }

        public abstract bool isEnd { get; }

        public abstract float currentPlayProgress { get; }

        /// <summary>
        /// shouldPlaying is the wanted playback state, which can run ahead of the player while
        /// queued actions are pending. wasVideoPlaying and wasVideoPosition keep the state saved
        /// when focus is lost.
        /// </summary>
        protected bool shouldPlaying;
        protected bool wasVideoPlaying;
        protected float wasVideoPosition;

        public abstract void SeekTo(int position);

        public abstract void SeekToPercent(float percent);

        public abstract void SetAudioVolume(float percent);

        public abstract void SetMute(bool shouldMute);

        public abstract Texture GetCurrentTexture();
        #endregion

        #region Methods
        /// <summary>
        /// Only stores the parameters; subclasses do the actual loading.
        /// </summary>
        public virtual void Load(string url, bool autoPlay, bool loop)
        {
            uri = url;
            isAutoPlay = autoPlay;
            isLoop = loop;
        }

        public virtual void SetStereoContent(bool isStereo, MediaStereoType sType)
        {
        }

        public virtual void SetAudioOutputDevice(string deviceName)
        {
        }

        /// <summary>
        /// Raises the end event, then restarts playback when isLoop is set.
        /// </summary>
        protected virtual void PlayerEnd()
        {
            OnEnd();

            if (isLoop)
            {
                Play();
            }
        }

        public void SwitchPlayPause()
        {
            // Toggles the wanted state first, then issues the matching call; e.g. going from false
            // to true calls Play.
            shouldPlaying = !shouldPlaying;

            if (shouldPlaying)
            {
                Play();
            }
            else
            {
                Pause();
            }
        }

        protected void CommandReceive_PlayPauseSwitch(SceneCommandParameterModel cmdParamModel)
        {
            SwitchPlayPause();
        }

        protected void CommandReceive_Play(SceneCommandParameterModel cmdParamModel)
        {
            Play();
        }
        protected void CommandReceive_PlayContinue(SceneCommandParameterModel cmdParamModel)
        {
            // Resumes only if playback has not reached the end.
            if(!this.isEnd)
                Play();
        }
        protected void CommandReceive_Pause(SceneCommandParameterModel cmdParamModel)
        {
            Pause();
        }
        #endregion Methods

        #region Life Cycle
        /************************************************
         * Event
        /***********************************************/
        public event Action onPlayerReadyEvent;

        public event Action onPlayEvent;

        public event Action onPauseEvent;

        public event Action onSeekEvent;

        public event Action onEndEvent;

        public event Action onStalledEvent;

        public event Action onUnstalledEvent;

        /// <summary>
        /// Fixed command between execute from scriptableObject and here.
        /// </summary>
        [Header("PlaybackControllerBase")]
        [SerializeField]
        private bool registerAppCommand = true;
        
        /************************************************
        /* Life Cycle
        /************************************************/
        protected virtual void Awake()
        {
            isLoop = false;
            // isDataReady, hasError and totalDuration come from TimeRef and are reset here before
            // any load.
            isDataReady = false;
            hasError = false;
            previousFocus = true;

            totalDuration = 0;
            // With registerAppCommand off, no focus or command hooks are added here or removed in
            // OnDestroy.
            if (registerAppCommand)
            {
                AppManager.onAppFocusEvent += VideoFocusChanged;

                CommandExecuter.AddCommand(CommandType.playPause, CommandReceive_PlayPauseSwitch);

                CommandExecuter.AddCommand(CommandType.play, CommandReceive_Play);
                CommandExecuter.AddCommand(CommandType.pause, CommandReceive_Pause);
                CommandExecuter.AddCommand(CommandType.playContinue, CommandReceive_PlayContinue);
            }
        }
        private void OnDestroy()
        {
            if (registerAppCommand)
            {
                AppManager.onAppFocusEvent -= VideoFocusChanged;
                
                CommandExecuter.RemoveCommand(CommandType.playPause, CommandReceive_PlayPauseSwitch);
                
                CommandExecuter.RemoveCommand(CommandType.play, CommandReceive_Play);
                CommandExecuter.RemoveCommand(CommandType.pause, CommandReceive_Pause);
                CommandExecuter.RemoveCommand(CommandType.playContinue, CommandReceive_PlayContinue);
            }
        }
        #endregion Life Cycle
        protected virtual void VideoFocusChanged(bool isFocused)
        {
            // Repeated notifications of the same focus state are ignored.
            if (previousFocus == isFocused)
                return;

            if (!isFocused)
            {
                // Saved in the unit of currentTime and restored later through SeekTo.
                wasVideoPosition = this.currentTime;

                // Uses the wanted state rather than isPlaying, so a play request still pending
                // counts as playing.
                if (shouldPlaying)
                {
                    wasVideoPlaying = true;
                    Pause();
                }
                else
                {
                    wasVideoPlaying = false;
                }
            }
            else
            {
                // Seeks even when the video was paused, restoring the position saved when focus
                // was lost.
                SeekTo((int)wasVideoPosition);
                if (wasVideoPlaying)
                    Play();
            }

            previousFocus = isFocused;

            Debug.LogFormat($"PlaybackControllerBase.VideoFocusChanged(): Call, isFocused={isFocused} wasVideoPlaying={wasVideoPlaying}");
        }

        /// <summary>
        /// Each On* helper invokes its event only when it has subscribers.
        /// </summary>
        protected void OnPlayerReady()
        {
            if (onPlayerReadyEvent != null)
            {
                onPlayerReadyEvent();
            }
        }

        protected void OnPlay()
        {
            if (onPlayEvent != null)
            {
                onPlayEvent();
            }
        }

        protected void OnPause()
        {
            if (onPauseEvent != null)
            {
                onPauseEvent();
            }
        }

        protected void OnSeek()
        {
            if (onSeekEvent != null)
            {
                onSeekEvent();
            }
        }

        protected void OnEnd()
        {
            if (onEndEvent != null)
            {
                onEndEvent();
            }
        }

        protected void OnStalled()
        {
            if (onStalledEvent != null)
            {
                onStalledEvent();
            }
        }

        protected void OnUnstalled()
        {
            if (onUnstalledEvent != null)
            {
                onUnstalledEvent();
            }
        }

        /// <summary>
        /// Kinds of deferred operation a subclass can queue and run one at a time.
        /// </summary>
        protected enum ActionQueueName
        {
            load,
            play,
            pause,
            seek
        }
    }
}
