/*
 * Mesh-based message view: the text goes into a TextMesh, and fading sets the background and text
 * alpha. The rounded background quad is resized to the text bounds one frame after a text change,
 * and boundSet tracks whether that resize has happened.
 */
using System.Collections;
using System.Collections.Generic;
using GalvaRio.ProceduralMesh;
using MEC;
using UnityEngine;

namespace PanoramaVideoDemo.UserHUD.UserMessage
{
    public class UserMessageController_Mesh: UserMessageController
    {
        [SerializeField]
        private RendererController backgroundMesh;
        [SerializeField]
        private RoundCornerQuad backgroundQuad;

        [SerializeField]
        private TextMesh textMesh;
        [SerializeField]
        private MeshRenderer textMeshRenderer;

        private bool boundSet = false;

        protected override void Start()
        {
            backgroundMesh.SetColor(DefaultMediaAssetContainer.colorDarkShade);
        }

        protected override void SetTextView()
        {
            textMesh.text = currentText;
            // New text marks the background size as stale, so the next OnEnable or SetFade
            // schedules SetBound again.
            boundSet = false;
        }

        private void OnEnable()
        {
            if(!boundSet)
            {
                Timing.RunCoroutine(SetBoundDelay().CancelWith(this.gameObject));
            }
        }

        protected override void SetFade(float fadeValue)
        {
            if(this.gameObject.activeInHierarchy && !boundSet)
            {
                Timing.RunCoroutine(SetBoundDelay().CancelWith(this.gameObject));
            }

            backgroundMesh.SetAlphaOverride(fadeValue);
            textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, fadeValue);
        }

        protected IEnumerator<float> SetBoundDelay()
        {
            // Waits one frame before reading the text renderer's bounds.
            yield return Timing.WaitForOneFrame;
            SetBound();
        }

        [ContextMenu("Test_SetBound")]
        private void SetBound()
        {
            Vector2 textBoundSize = textMeshRenderer.bounds.size;
            // Bounds are taken in X and Y, and the quad adds twice the corner size: for example,
            // text 1.2 by 0.3 with corners of 0.05 gives 1.3 by 0.4.
            backgroundQuad.quadSize = textBoundSize + backgroundQuad.cornerSize * 2;
            backgroundQuad.UpdateMesh();

            boundSet = true;
        }
    }
}
