/*
 * Fading message view. The text is one static string shared by every instance: SetText sets it,
 * and a subclass's SetTextView copies it into the view. SetShow runs a per-frame fade through the
 * subclass's SetFade, and hiding deactivates the object once the fade reaches 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using MEC;
using UnityEngine;

namespace PanoramaVideoDemo.UserHUD.UserMessage
{
    public abstract class UserMessageController: MonoBehaviour
    {
        protected const float SPEED_FADE = 12;

        protected static string lineBreak = Environment.NewLine;
        protected static string currentText = string.Empty;

        protected CoroutineHandle fadeAnimHandle;
        protected float currentFadeValue;

        protected abstract void SetTextView();
        protected abstract void SetFade(float fadeValue);

        protected void Awake()
        {
            SetFade(0);
        }

        protected virtual void Start()
        {
        }

        public static void SetText(string text)
        {
            currentText = text;
        }

        /// <summary>
        /// A new call cancels any running fade, so the new fade starts from the current value.
        /// </summary>
        public void SetShow(bool showMessage)
        {
            if(fadeAnimHandle.IsValid)
            {
                Timing.KillCoroutines(fadeAnimHandle);
            }

            if(showMessage)
            {
                SetTextView();
            }
            this.gameObject.SetActive(true);

            fadeAnimHandle = Timing.RunCoroutine(SetShow_Coroutine(showMessage));
        }

        protected IEnumerator<float> SetShow_Coroutine(bool showMessage)
        {
            float targetFadeValue = showMessage? 1: 0;

            while(Mathf.Abs(targetFadeValue - currentFadeValue) > 0.03f)
            {
                // Mathf.Lerp clamps its factor to 1. At 60 frames per second the factor is about
                // 12 × 0.0167 ≈ 0.2, so each frame closes about a fifth of the gap: 0 → 0.2 → 0.36
                // → 0.49, stopping within 0.03 of the target.
                currentFadeValue = Mathf.Lerp(currentFadeValue, targetFadeValue, SPEED_FADE * Time.smoothDeltaTime);

                SetFade(currentFadeValue);
                yield return Timing.WaitForOneFrame;
            }
            currentFadeValue = targetFadeValue;
            SetFade(currentFadeValue);

            yield return Timing.WaitForOneFrame;

            if(targetFadeValue <= 0.01f)
                gameObject.SetActive(false);
        }
    }
}
