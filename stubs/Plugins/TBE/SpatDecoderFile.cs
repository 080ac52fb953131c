// Stand-in for the TBE spatial audio engine (FB360 Audio): a decoder that opens a file and keeps a play clock, and an engine that records the listener rotation; no sound is made.
using System;
using System.IO;
using UnityEngine;

namespace TBE
{
    public enum ChannelMap { TBE_8_2, TBE_8, USE_CC }

    public enum SyncMode { AUDIO, EXTERNAL }

    public enum PlayState { INVALID, PLAY, PAUSE, STOP }

    public enum Event { DECODER_INIT, END_OF_STREAM, LOOPED, ERROR_BUFFER_UNDERRUN }

    public struct TBQuat
    {
        public float x, y, z, w;

        public TBQuat(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public class AudioEngine
    {
        public TBQuat listenerRotation;

        public void setListenerRotation(TBQuat rotation)
        {
            listenerRotation = rotation;
        }
    }

    public class AudioEngineManager : MonoBehaviour
    {
        public static AudioEngineManager Instance { get; private set; }

        [NonSerialized] public AudioEngine nativeEngine;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                nativeEngine = new AudioEngine();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }

    public class DecoderEvents
    {
        public event Action<Event> newEvent;

        internal void Raise(Event e)
        {
            newEvent?.Invoke(e);
        }
    }

    // The clock runs with game time while playing; in EXTERNAL mode setExternalClockInMs moves it to the external player's time.
    public class SpatDecoderFile : MonoBehaviour
    {
        public SyncMode syncMode = SyncMode.AUDIO;
        /// <summary>
        /// The value is stored only, since nothing here reads it.
        /// </summary>
        public float volume = 1f;
        [NonSerialized] public DecoderEvents events = new DecoderEvents();
        [NonSerialized] private PlayState playState = PlayState.INVALID;
        [NonSerialized] private double elapsedMs;

        public bool open(string path, ChannelMap channelMap)
        {
            stop();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                playState = PlayState.INVALID;
                return false;
            }
            playState = PlayState.STOP;
            events.Raise(Event.DECODER_INIT);
            return true;
        }

        public void play()
        {
            if (playState != PlayState.INVALID)
                playState = PlayState.PLAY;
        }

        public void pause()
        {
            if (playState == PlayState.PLAY)
                playState = PlayState.PAUSE;
        }

        public void stop()
        {
            if (playState != PlayState.INVALID)
                playState = PlayState.STOP;
            elapsedMs = 0;
        }

        public void seekToMs(float ms)
        {
            elapsedMs = Math.Max(0, ms);
        }

        public void setExternalClockInMs(double ms)
        {
            if (syncMode == SyncMode.EXTERNAL)
                elapsedMs = Math.Max(0, ms);
        }

        public float getElapsedTimeInMs() => (float)elapsedMs;

        public PlayState getPlayState() => playState;

        /// <summary>
        /// Only the clock moves here; no audio is decoded. END_OF_STREAM, LOOPED and
        /// ERROR_BUFFER_UNDERRUN are never raised, and playback never stops by itself at the end of
        /// a file, unlike the real decoder.
        /// </summary>
        private void Update()
        {
            if (playState == PlayState.PLAY)
                elapsedMs += Time.deltaTime * 1000.0;
        }
    }
}
