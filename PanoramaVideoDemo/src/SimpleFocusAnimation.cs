/*
 * Moves and scales this object between an unfocused and a focused pose, using the animation value
 * from SimpleSwitchAnimationBase. SetFocusOn and SetFocusOff switch the base animation on or off.
 * A context-menu helper captures the current local position as the unfocused position.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
    public class SimpleFocusAnimation : GalvaRio.ExComponent.SimpleSwitchAnimationBase
    {
        #region Inspector
        [SerializeField] private Vector3 unfocusPos;
        [SerializeField] private Vector3 focusPos;
        [SerializeField] private Vector3 unfocusScale = Vector3.one;
        [SerializeField] private float focusScaleMultiplier;
        #endregion Inspector

        #region External accessible data
        protected override float thresholdStatusOn { get { return 0; } }
        protected override float valueSpeed { get { return animValueSpeed; } }
        #endregion External accessible data

        #region Local Data
        private const float animValueSpeed = 8f;
        #endregion Local Data

        #region Public
        public void SetFocusOn()
        {
            // Switches on through the base class, with its second argument set to false.
            Switch(true, false);
        }

        public void SetFocusOff()
        {
            Switch(false, false);
        }
        #endregion Public

        #region Child Call
        protected override void UpdateValue(float value)
        {
            // A value of 0 gives unfocusPos and unfocusScale, and 1 gives focusPos. With
            // focusScaleMultiplier = 0.2, a value of 0.5 gives the midpoint position and 1.1 ×
            // unfocusScale. The value is not clamped here.
            Vector3 posDiff = unfocusPos + (focusPos - unfocusPos) * value;
            Vector3 scaleDiff = unfocusScale * (value * focusScaleMultiplier + 1);
            transform.localPosition = posDiff;
            transform.localScale = scaleDiff;
        }
        #endregion Child Call

        [ContextMenu("SetUnFocusPos")]
        private void Editor_SetUnfocusPos()
        {
            // Captures the current local position as the unfocused pose.
            unfocusPos = transform.localPosition;
        }
    }
}
