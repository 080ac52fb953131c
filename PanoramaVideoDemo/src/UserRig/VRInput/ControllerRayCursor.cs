/*
 * Drives the sprite at the end of a controller ray. Its alpha fades up to fully visible when the
 * cursor approaches something. While auto hide is on, it fades back to fadeCursorAlpha when the
 * cursor moves away or the cursor is enabled. Every alpha change goes through SetCursorAlpha,
 * which replaces any fade still running, so only one coroutine writes the sprite colour at a time.
 * SetCursorDistance moves the cursor along its local Z and scales it by its distance from the user
 * centre.
 */
using GalvaRio;
using GalvaRio.CustomInput;
using MEC;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PanoramaVideoDemo.UserRig.VRInput
{
    public class ControllerRayCursor : RayCursorDefault
    {
        /// <summary>
        /// Alpha used whenever auto hide fades the cursor out; zero leaves the sprite fully
        /// transparent.
        /// </summary>
        private const float fadeCursorAlpha = 0;

        private SpriteRenderer rayEndSpriteRenderer;
        private CoroutineHandle fadingCoroutine;
        protected override void Awake()
        {
            base.Awake();

            // Cached once because every frame of a fade writes this renderer's colour.
            rayEndSpriteRenderer = rayEndCursor.GetComponent<SpriteRenderer>();
        }

        public override void EnableCursor()
        {
            base.EnableCursor();
            if (autoHideCursor)
            {
                SetCursorAlpha(fadeCursorAlpha);
            }
        }

        public override void SetCursorAutoHide(bool shouldAutoHide)
        {
            base.SetCursorAutoHide(shouldAutoHide);
            if (autoHideCursor)
            {
                SetCursorAlpha(fadeCursorAlpha);
            }
        }

        public override void CursorApproaching()
        {
            SetCursorAlpha(1);
        }

        public override void CursorDistancing()
        {
            if (autoHideCursor)
            {
                SetCursorAlpha(fadeCursorAlpha);
            }
        }

        protected override void SetCursorAlpha(float targetAlpha)
        {
            // Killing the previous fade first stops two coroutines from pulling the same alpha
            // toward different targets; CancelWith ties the new fade to this GameObject.
            if (fadingCoroutine.IsValid)
            {
                Timing.KillCoroutines(fadingCoroutine);
            }
            fadingCoroutine = Timing.RunCoroutine(SetCursorAlpha_Coroutine(targetAlpha).CancelWith(gameObject));
        }

        IEnumerator<float> SetCursorAlpha_Coroutine(float targetAlpha)
        {
            var currentColor = rayEndSpriteRenderer.color;
            // Each frame closes 10% of the remaining gap. Fading from 1 to 0 goes 0.9, 0.81, ...
            // and drops below 0.04 after 31 frames, then snaps to the exact target.
            while (Mathf.Abs(currentColor.a - targetAlpha) > 0.04f)
            {
                currentColor.a = Mathf.Lerp(currentColor.a, targetAlpha, 0.1f);
                rayEndSpriteRenderer.color = currentColor;
                yield return Timing.WaitForOneFrame;
            }

            currentColor.a = targetAlpha;
            rayEndSpriteRenderer.color = currentColor;
        }

        protected override void SetCursorDistance(float distance)
        {
            distance -= 0.05f; // push forward, closer to user's eye
            rayEndCursor.localPosition = rayEndCursor.localPosition.SetOneValue(MethodExtend.CoordinateAxis.Z, distance);
            var curDis = Vector3.Distance(rayEndCursor.position, UserRigManager.GetUserCenterPosition());

            // Scale grows linearly with world distance to the user centre, so a farther cursor
            // keeps the same apparent size. For example, 2 units away with defaultCursorEndScale
            // 0.01 gives a uniform scale of 0.02.
            rayEndCursor.localScale = curDis * defaultCursorEndScale * Vector3.one;
        }
    }
}
