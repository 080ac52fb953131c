/*
 * Abstract contract for a cursor drawn along a pointing ray. It covers enabling and disabling,
 * hover enter, stay and exit with the hit point on a RayInputReaction, press and release, and a
 * gaze-click delay whose completion is announced through gazeClickConfirmEvent by
 * ConfirmGazeClick. Only the auto-hide flag and that event are implemented here.
 */
using GalvaRio;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public abstract class RayCursorBase : MonoBehaviour
    {
        /// <summary>
        /// Stored only; subclasses decide what it does.
        /// </summary>
        protected bool autoHideCursor = false;

        public abstract void EnableCursor();
        public abstract void DisableCursor();
        public virtual void SetCursorAutoHide(bool shouldAutoHide) { autoHideCursor = shouldAutoHide; }

        protected virtual void SetCursorAlpha(float targetAlpha) { }

        public abstract void CursorApproaching();
        public abstract void CursorDistancing();
        public abstract void CursorEnter(
            RayInputReaction targetReaction, Vector3 intersectionPosition, bool isInteractive);
        public abstract void CursorStay(
            RayInputReaction targetReaction, Vector3 intersectionPosition, bool isInteractive);
        public abstract void CursorExit(RayInputReaction targetReaction);

        public abstract void CursorDown();
        public abstract void CursorUp();

        public event System.Action gazeClickConfirmEvent;
        public virtual void ConfirmGazeClick() { gazeClickConfirmEvent?.Invoke(); }
        public abstract void StartGazeClickDelay();
        public abstract void StartGazeClickDelay(int customDelayTimeMS);
        public abstract void StopGazeClickDelay();
    }
}
