/*
 * Slides a RectTransform along its local Z by deltaPos when focused, building on the switch
 * animation in SimpleSwitchAnimationBase. SetFocusOn and SetFocusOff call Switch, and UpdateValue
 * maps a value of 0 to the rest position and 1 to the focused one.
 */
using GalvaRio.ExComponent;
using GalvaRio;
using System.Collections;
using UnityEngine;
using static GalvaRio.MethodExtend;

namespace PanoramaVideoDemo.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SimpleFocusableUIAnimation : SimpleSwitchAnimationBase
    {
        [SerializeField] private float deltaPos;

        private RectTransform rectTransform;

        private Vector3 originPos;
        private Vector3 focusedPos;

        private bool ready = false;

        protected override float thresholdStatusOn { get => 0f; }
        protected override float valueSpeed { get => 8f; }

        protected override void Awake()
        {
            base.Awake();

            rectTransform = GetComponent<RectTransform>();

            ready = false;
        }

        protected override void Start()
        {
            base.Start();

            StartCoroutine(DelayStart());
        }

        /// <summary>
        /// Waits one frame before capturing localPosition, so the rest pose is read after the first
        /// frame's changes. Until ready is set, UpdateValue ignores any values.
        /// </summary>
        private IEnumerator DelayStart()
        {
            yield return null;

            originPos = rectTransform.localPosition;
            // The focused position moves toward negative local Z, e.g. deltaPos 10 at z 0 gives z
            // -10, and a value of 0.5 then places the item at z -5.
            focusedPos = originPos.SetOneValue(CoordinateAxis.Z, originPos.z - deltaPos);

            ready = true;
        }

        public void SetFocusOn() => this.Switch(true, false);
        public void SetFocusOff() => this.Switch(false, false);

        protected override void UpdateValue(float value)
        {
            if (!ready)
                return;

            rectTransform.localPosition = originPos + (focusedPos - originPos) * value;
        }
    }
}
