/*
 * Abstract time source for playback: duration, readiness, error state and current time, plus Play
 * from an optional position, Pause, and a per-frame Update that each subclass must implement.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
    public abstract class TimeRef : MonoBehaviour
    {
        public int totalDuration { get; protected set; }
        public bool isDataReady { get; protected set; }
        public abstract bool isPlayReady { get; }

        public bool hasError { get; protected set; }
        public string errorMessage { get; protected set; }

        public abstract int currentTime { get; }

        public abstract void Play(int position = -1);

        public abstract void Pause();

        protected abstract void Update();
    }

}
