/*
 * Shows a text panel for a hotspot, with an optional title, a close button and an audio point, all
 * taken from the object pool. Load_Step_Immediate builds and lays out everything at once, because
 * the text needs no download. Load_Step_Async is left with only the audio to load. ActivateContent
 * switches the audio together with the content, and Unload returns each pooled piece.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GalvaRio;
using GalvaRio.ObjectPool;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_TextBoxMesh : HotspotElementMeshBase
    {
        [Header("Hotspot_TextBoxMesh")]
        [SerializeField] private BasicElement.TextBoxMeshPanel textBoxPrefab;
        [SerializeField] private BasicElement.InteractiveMeshButton closeButtonPrefab;
        [SerializeField] private BasicElement.AudioPointController audioPointPrefab;

        private BasicElement.TextBoxMeshPanel textBox;
        private BasicElement.InteractiveMeshButton closeButton;
        private BasicElement.AudioPointController audioPoint;

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            // The text box must exist and be sized first, because the close button's position is
            // computed from its height.
            Load_Step_Immediate_TextBox();

            if (model.hideCloseButton == false)
            {
                Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
                // Places the button a fixed gap below the box's bottom edge: for a box 2 high, y =
                // -1 - CLOSE_BUTTON_DELTA_Y. Its size here is a fixed 0.64 × 0.64.
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(closeButtonPrefab, immediateAttachPoint, new Vector3(0, -textBox.GetBoxSize().y * 0.5f - CLOSE_BUTTON_DELTA_Y, 0), new Vector2(0.64f, 0.64f));
                closeButton.interactiveConfirmedEvent += OnFeatureClose;

                contentSwitcher.AddLookAtUserTransform(closeButton.transform);
            }

            // Created only for a positive audio source id, and attached to parentContainer, not
            // the content area.
            if (model.audioContent != null && model.audioContent.audioSourceId > 0)
            {
                audioPoint = HotspotHelper.Load_Step_Immediate_AudioPoint(audioPointPrefab, parentContainer, true);
            }
        }

        protected void Load_Step_Immediate_TextBox()
        {
            Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
            textBox = ObjectPoolSystem.RetrieveFromPooling<BasicElement.TextBoxMeshPanel>(textBoxPrefab.gameObject, immediateAttachPoint, Vector3.zero, true);
            textBox.ResetValue();
            textBox.transform.localPosition = Vector3.zero;
            // An empty or null title turns the title area off. The title and the content are still
            // both passed to SetText.
            if (string.IsNullOrEmpty(model.textTitle) == true)
            {
                textBox.SetEnableTitle(false);
            }
            textBox.SetText(model.textTitle, model.textContent);
            textBox.SetBoxSize(HotspotHelper.CalculateMeshSize(model.contentSize));
            // Colours come from the shared default assets: a dark background with light title and
            // body text.
            textBox.SetBackgroundColor(DefaultMediaAssetContainer.colorDarkShade);
            textBox.SetTitleTextColor(DefaultMediaAssetContainer.colorLightShade);
            textBox.SetContentTextColor(DefaultMediaAssetContainer.colorLightShade);
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            if (audioPoint != null)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(HotspotHelper.Load_Step_Async_ContentAudio(audioPoint, model.audioContent)));
            }
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            // Unlike the image and video hotspots, there is no source check, so this always
            // forwards to the base and toggles any audio.
            base.ActivateContent(show, immediate);
            if (audioPoint != null)
            {
                audioPoint.SwitchPlayAudio(show);
            }
        }

        public override void Unload()
        {
            // Returns each existing element to its prefab's pool, then clears the fields so null
            // checks elsewhere see an unloaded state.
            base.Unload();

            if (textBox != null)
            {
                HotspotHelper.Unload_Universal(textBox, textBoxPrefab.gameObject, textBox.gameObject);
            }
            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, closeButtonPrefab.gameObject, closeButton.gameObject);
            }
            if (audioPoint != null)
            {
                HotspotHelper.Unload_Universal(audioPoint, audioPointPrefab.gameObject, audioPoint.gameObject);
            }

            textBox = null;
            closeButton = null;
            audioPoint = null;
        }
    }
}
