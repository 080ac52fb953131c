/*
 * Drives a head-gaze cursor. It places the cursor at the ray's hit distance, fades it in and out,
 * and runs a gaze-click countdown. Animator parameter changes go into a queue, and Update applies
 * one of them per frame, only while the countdown animator is active. Without an active animator,
 * the countdown falls back to a timed coroutine that confirms the click directly. Exit, press and
 * disable events stop the countdown by queuing hover off and stopping that coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using MEC;
using GalvaRio.CustomInput;


namespace PanoramaVideoDemo.UserRig.VRCamera
{
    public class EyeGazeRayCursor : RayCursorBase
    {
        /// <summary>
        /// Together with gazeFPS, this sets the default countdown length that Awake computes.
        /// </summary>
        [SerializeField] private int gazeTotalFrame = 80;
        [SerializeField] private int gazeFPS = 40;
        /// <summary>
        /// Recomputed in Awake; the initial 2 is replaced before any countdown can start.
        /// </summary>
        private int defaultGazeTimeMS = 2;
        /// <summary>
        /// Subtracted from the hit distance so the cursor sits just in front of the surface it
        /// touches.
        /// </summary>
        private const float HOVER_OBJECT_DISTANCE = 0.05f;
        private const string KEY_IS_HOVER_PARAM = "isHover";
        private const string KEY_SPEEDMULTI = "delaySpeedMultiplier";
        private const float fadeCursorAlpha = 0f;
        /// <summary>
        /// Used both as the scale per unit of distance and as the alpha tolerance that ends a fade.
        /// </summary>
        private const float defaultCursorEndScale = 0.04f;
        [SerializeField] private SpriteRenderer cursorIcon = null;
        [SerializeField] private Animator gazeClickCDAnimator = null;

        /// <summary>
        /// Pairs of parameter name and value; hover is encoded as a float, and any value above 0.1
        /// counts as true.
        /// </summary>
        private Queue<KeyValuePair<string, float>> animatorPropertySetterQueue;

        private CoroutineHandle fadingCoroutine;
        private Coroutine rawTimeDelay;


        /* static params */

        private static readonly int animatorHash_SpeedMulti = Animator.StringToHash(KEY_SPEEDMULTI);
        private static readonly int animatorHash_IsHover = Animator.StringToHash(KEY_IS_HOVER_PARAM);

        /* events */

        private void Awake()
        {
            // Raycast hit point management
            SetCursorDistance(5f);

            animatorPropertySetterQueue = new Queue<KeyValuePair<string, float>>();

            cursorIcon.enabled = AppFeatureOption.DefaultBehaviourOptions.ENABLE_CAMERA_GAZE_VISUALPOINT;
            // Integer division comes first: with 80 frames at 40 fps, 80/40 = 2, times 1000 gives
            // 2000 ms. With 60 frames, 60/40 truncates to 1 and the result is 1000 ms.
            defaultGazeTimeMS = gazeTotalFrame / gazeFPS * 1000;
        }

        void Update()
        {
            // Only one queued entry is handled per frame, so a speed entry followed by a hover
            // entry takes two frames to apply.
            if (animatorPropertySetterQueue.Count > 0)
            {
                // When the animator is inactive, its entries are dropped one per frame instead of
                // kept until later.
                if (gazeClickCDAnimator != null && gazeClickCDAnimator.isActiveAndEnabled) // 跳转的场景未结束
                {
                    var property = animatorPropertySetterQueue.Dequeue();
                    switch (property.Key)
                    {
                        case KEY_SPEEDMULTI:
                            gazeClickCDAnimator.SetFloat(animatorHash_SpeedMulti, property.Value);
                            break;

                        case KEY_IS_HOVER_PARAM:
                            gazeClickCDAnimator.SetBool(animatorHash_IsHover, property.Value > 0.1f);
                            break;
                    }
                }
                else
                {
                    animatorPropertySetterQueue.Dequeue(); // 跳转场景后，SpriteRenderer是新的，但动画还在
                }
            }
        }

        /* overrides */

        public override void CursorApproaching()
        {
            SetCursorAlpha(1f);
        }

        public override void CursorDistancing()
        {
            if (autoHideCursor)
            {
                SetCursorAlpha(fadeCursorAlpha);
            }
        }

        public override void DisableCursor()
        {
            StopGazeClickDelay();
            gameObject.SetActive(false);
        }

        public override void EnableCursor()
        {
            gameObject.SetActive(true);

            // Alpha前面的设置无法取得想要的结果，这里重置
            if (autoHideCursor)
            {
                SetCursorAlpha(0f);
            }
        }

        public override void SetCursorAutoHide(bool shouldAutoHide)
        {
            base.SetCursorAutoHide(shouldAutoHide);

            // Alpha前面的设置无法取得想要的结果，这里重置
            if (autoHideCursor)
            {
                SetCursorAlpha(0f);
            }
        }

        public override void StartGazeClickDelay()
        {
            StartGazeClickDelay(DataContainer.instance.gazeClickDelayMS);
        }

        public override void StartGazeClickDelay(int customDelayTimeMS)
        {
            // Any delay under 500 ms, including zero or a negative value, falls back to the
            // computed default.
            if (customDelayTimeMS < 500)
            {
                customDelayTimeMS = defaultGazeTimeMS;
            }

            if (gazeClickCDAnimator != null && gazeClickCDAnimator.isActiveAndEnabled)
            {
                if (customDelayTimeMS != defaultGazeTimeMS)
                {
                    // The speed is scaled so the animation lasts the requested time. With a 2000
                    // ms default and a 1000 ms request, the multiplier is 2 and the animation
                    // plays twice as fast.
                    float speedMultiplier = (1f * defaultGazeTimeMS) / customDelayTimeMS;
                    animatorPropertySetterQueue.Enqueue(new KeyValuePair<string, float>(KEY_SPEEDMULTI, speedMultiplier));
                }
                else
                {
                    animatorPropertySetterQueue.Enqueue(new KeyValuePair<string, float>(KEY_SPEEDMULTI, 1f));
                }
                // The speed entry is queued before hover, so the new speed is set before the hover
                // flag starts the animation.
                animatorPropertySetterQueue.Enqueue(new KeyValuePair<string, float>(KEY_IS_HOVER_PARAM, 1f));
            }
            else
            {
                // Without an active animator, waits the raw time and confirms directly;
                // StopGazeClickDelay ends this wait.
                rawTimeDelay = StartCoroutine(StartGazeClickDelay_RawTime(customDelayTimeMS));
            }
        }

        private IEnumerator StartGazeClickDelay_RawTime(int customDelayTimeMS)
        {
            // Converts milliseconds to seconds; 1500 ms waits 1.5 s before confirming.
            yield return new WaitForSeconds(customDelayTimeMS / 1000f);
            ConfirmGazeClick();
        }

        public override void StopGazeClickDelay()
        {
            // The null-conditional covers calls made before Awake has created the queue.
            animatorPropertySetterQueue?.Enqueue(new KeyValuePair<string, float>(KEY_IS_HOVER_PARAM, 0f));
            if (rawTimeDelay != null)
            {
                StopCoroutine(rawTimeDelay);
            }
        }

        /* override event listener */

        public override void CursorDown()
        {
            StopGazeClickDelay();
        }

        public override void CursorEnter(RayInputReaction targetReaction, Vector3 intersectionPosition, bool isInteractive)
        {
            // Do nothing
        }

        public override void CursorExit(RayInputReaction targetReaction)
        {
            StopGazeClickDelay();
            // With no target, the cursor returns to the same 5-unit resting distance that Awake
            // sets.
            SetCursorDistance(5f);
        }

        public override void CursorStay(RayInputReaction targetReaction, Vector3 intersectionPosition, bool isInteractive) // NOTE: Pointer system
        {
            // The distance is measured from the rig's user center rather than from this cursor's
            // own parent.
            float distanceToCamera = Vector3.Distance(UserRigManager.GetUserCenterPosition(), intersectionPosition); // 现在的“光标触碰点距离”是光标到RIG镜头之间的距离
            SetCursorDistance(distanceToCamera);
        }

        public override void CursorUp()
        {
            // Do nothing
        }

        /* internal changes */
        /// <summary>
        /// Smoothly alpha animation
        /// </summary>
        /// <param name="targetAlpha">0(transparent) ~ 1(opaque)</param>
        protected override void SetCursorAlpha(float targetAlpha)
        {
            // Stops any fade still running so two fades never write the alpha at once.
            if (fadingCoroutine.IsValid)
            {
                Timing.KillCoroutines(fadingCoroutine);
            }

            // CancelWith ties the MEC coroutine to this GameObject, so the fade stops when the
            // object is deactivated or destroyed.
            fadingCoroutine = Timing.RunCoroutine(SetCursorAlpha_Coroutine(targetAlpha).CancelWith(gameObject));
        }

        IEnumerator<float> SetCursorAlpha_Coroutine(float targetAlpha)
        {
            Color currentColor = cursorIcon.color;
            // Each frame moves alpha 10% of the way to the target. From 1 toward 0, it passes 0.9,
            // 0.81 and so on, and stops once it is within 0.04, then snaps to the exact target.
            while (Mathf.Abs(currentColor.a - targetAlpha) > defaultCursorEndScale)
            {
                currentColor.a = Mathf.Lerp(currentColor.a, targetAlpha, 0.1f);
                cursorIcon.color = currentColor;
                // In MEC, yielding negative infinity waits a single frame.
                yield return float.NegativeInfinity;
            }
            currentColor.a = targetAlpha;
            cursorIcon.color = currentColor;
        }

        private void SetCursorDistance(float distance)
        {
            // At the 5-unit rest distance, the cursor sits at 4.95 with scale 0.04 × 4.95 = 0.198.
            // Scaling with distance keeps its apparent size constant.
            distance -= HOVER_OBJECT_DISTANCE;
            transform.localPosition = new Vector3(0f, 0f, distance);
            transform.localScale = Vector3.one * defaultCursorEndScale * distance;
        }

    }
}
