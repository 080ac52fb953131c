/*
 * Displays an image panel for a hotspot, optionally with a close button and an audio point, all
 * taken from the object pool. Load_Step_Immediate places the box at a size derived from
 * contentSize. Load_Step_Async then streams the image, resizes the box to the texture and loads
 * any audio. ActivateContent turns the audio on and off together with the content, and Unload
 * returns every pooled piece. An imgSourceId of 0 is checked at each of these stages, so such a
 * hotspot only shows an unclickable trigger.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.Events;
using GalvaRio;
using GalvaRio.ObjectPool;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_ImageBoxMesh : HotspotElementMeshBase
    {
        [Header("Hotspot_ImageBoxMesh")]
        [SerializeField] private BasicElement.ImageBoxMeshSimple imageBoxPrefab;  
        [SerializeField] private BasicElement.InteractiveMeshButton closeButtonPrefab;
        [SerializeField] private BasicElement.AudioPointController audioPointPrefab;

        private BasicElement.ImageBoxMeshSimple imageBox;
        private BasicElement.InteractiveMeshButton closeButton;
        private BasicElement.AudioPointController audioPoint;

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            // With no image source, only the trigger is left unclickable and nothing else is
            // built; Load_Step_Async and ActivateContent return early on the same check.
            if (model.imgSourceId == 0)
            {
                triggerIcon.SetClickable(false);
                return;                
            }

            Load_Step_Immediate_ImageBox();
            Load_Step_Immediate_CloseButton();

            // The audio point is only created when the audio source id is positive. It attaches to
            // parentContainer rather than the content area, and its presence is what later makes
            // the async step load audio.
            if (model.audioContent != null && model.audioContent.audioSourceId > 0)
            {
                audioPoint = HotspotHelper.Load_Step_Immediate_AudioPoint(audioPointPrefab, parentContainer, true);
            }
        }

        protected void Load_Step_Immediate_ImageBox()
        {
            // Children go under contentArea when one exists, otherwise under parentContainer.
            Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
            imageBox = ObjectPoolSystem.RetrieveFromPooling<BasicElement.ImageBoxMeshSimple>(imageBoxPrefab.gameObject, immediateAttachPoint, Vector3.zero, true);
            // Pooled instances may carry state from an earlier use, so they are reset and
            // re-centred before sizing.
            imageBox.ResetValue();
            imageBox.transform.localPosition = Vector3.zero;
            // This first size comes only from contentSize; it is replaced once the texture
            // arrives.
            imageBox.SetSize(HotspotHelper.CalculateMeshSize(model.contentSize));
        }
        
        protected void Load_Step_Immediate_CloseButton()
        {
            if (model.hideCloseButton == false)
            {
                Transform immediateAttachPoint = contentArea == null ? parentContainer : contentArea;
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(closeButtonPrefab, immediateAttachPoint, Vector3.zero, CLOSE_BUTTON_SIZE);
                closeButton.interactiveConfirmedEvent += OnFeatureClose;
                // Positioned against the box's provisional size here, then placed again after the
                // image loads.
                ResetCloseButtonPosition();
                contentSwitcher.AddLookAtUserTransform(closeButton.transform);
            }
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            if (model.imgSourceId == 0)
            {
                yield break;
            }
            // The image is awaited before the audio so the two load one after the other.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentImage()));
            if (audioPoint != null)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(HotspotHelper.Load_Step_Async_ContentAudio(audioPoint, model.audioContent)));
            }
        }

        private IEnumerator<float> Load_Step_Async_ContentImage()
        {            
            bool contentImageLoaded = false;
            // The quality is chosen for a square of contentSize on each side at the hotspot's
            // initial distance.
            var targetQuality = Service.MediaQualityHelperService.GetTargetQuality_Hotspot(HotspotType.imageBox, new Vector2(model.contentSize, model.contentSize), initialDistance);
            var key = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(model.imgSourceId, targetQuality);
            if (imageBox != null)
            {
                imageBox.StreamImageFromUrl(key, key.fileName, 
                    delegate 
                    {
                        contentImageLoaded = true; 
                    },
                    delegate(string eMsg)
                    {
                        // The failure callback also sets the flag, so a failed download still lets
                        // the coroutine finish instead of waiting forever.
                        contentImageLoaded = true;
                    },
                    MIManager.instance);
            }
            yield return Timing.WaitUntilDone(new WaitUntil(() => contentImageLoaded));
            if (imageBox != null)
            {
                // Sizing to the texture can change the box height, which is why the close button
                // is moved again right after.
                imageBox.SetSizeForTexture(false);
                ResetCloseButtonPosition();
            }
            yield break;
        }

        private void ResetCloseButtonPosition()
        {
            if (model.hideCloseButton == false)
            {
                // Puts the button a fixed gap below the box's bottom edge: for a box 1.5 high, y =
                // -0.75 - CLOSE_BUTTON_DELTA_Y.
                closeButton.transform.localPosition = new Vector3(0, -imageBox.GetSize().y * 0.5f - CLOSE_BUTTON_DELTA_Y, 0);
            }
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            if (model.imgSourceId == 0)
            {
                return;
            }
            base.ActivateContent(show, immediate);
            if (audioPoint != null)
            {
                // Audio follows the content: it plays when shown and stops when hidden.
                audioPoint.SwitchPlayAudio(show);
            }
        }

        public override void Unload()
        {
            // Each element goes back to the pool of the prefab it came from, and the fields are
            // cleared so a later load starts fresh.
            base.Unload();

            if (imageBox != null)
            {
                HotspotHelper.Unload_Universal(imageBox, imageBoxPrefab.gameObject, imageBox.gameObject);
            }
            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, closeButtonPrefab.gameObject, closeButton.gameObject);
            }
            if (audioPoint != null)
            {
                HotspotHelper.Unload_Universal(audioPoint, audioPointPrefab.gameObject, audioPoint.gameObject);
            }

            imageBox = null;
            closeButton = null;
            audioPoint = null;
        }
    }
}
