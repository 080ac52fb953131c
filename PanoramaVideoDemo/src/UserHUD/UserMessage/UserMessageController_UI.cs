/*
 * Canvas-based message view: the shared text goes into a UI Text, and the fade sets the
 * CanvasGroup alpha, which applies to everything under that group.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UserHUD.UserMessage
{
    public class UserMessageController_UI: UserMessageController
    {
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private Text textUI;

        protected override void SetTextView()
        {
            textUI.text = currentText;
        }

        protected override void SetFade(float fadeValue)
        {
            canvasGroup.alpha = fadeValue;
        }
    }
}
