/*
 * Plays a video inside a hotspot box, with an optional control strip (backward, play/pause,
 * forward) and a close button, all drawn from the object pool. SetExtraHotspotData resolves the
 * video URL from the content model. Load_Step_Immediate builds the box, the strip panel and the
 * close button, stacking them downward from the box's bottom edge. One frame later,
 * Load_Step_Async fills the strip with buttons. SetShow_Impl loads or unloads the video with
 * visibility, and ActivateContent starts or stops playback. The box's status event keeps the
 * play/pause icon in step with the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GalvaRio;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_VideoBoxMesh : HotspotElementMeshBase
    {
        [Header("Hotspot_VideoBoxMesh")]
        [SerializeField] private BasicElement.VideoBoxMeshPanel videoBoxMeshPrefab;
        [SerializeField] private BasicElement.ControlSlideBehaviour controlSlidePanelPrefab;
        [SerializeField] private BasicElement.InteractiveMeshButton controlSlideButtonPrefab;
        [SerializeField] private BasicElement.InteractiveMeshButton closeButtonPrefab;

        /// <summary>
        /// Strip sizes in the box's local units: the strip height, the square button size, the
        /// horizontal padding on each side of a button, and the gap between the box and the strip.
        /// </summary>
        protected readonly static float CONTROL_SLIDER_HEIGHT = 0.64f;
        protected readonly static float CONTROL_SLIDER_ITEM_WIDTH = 0.48f;
        protected readonly static float CONTROL_SLIDER_ITEM_PADDING = 0.08f;
        protected readonly static float CONTROL_SLIDER_TB_PADDING = 0.16f;

        private Transform videoParent;
        private BasicElement.VideoBoxMeshPanel videoBox;
        private BasicElement.InteractiveMeshButton closeButton;
        private BasicElement.ControlSlideBehaviour controlSlidePanel;
        private BasicElement.InteractiveMeshButton fastForwardButton;
        private BasicElement.InteractiveMeshButton fastBackwardButton;
        private BasicElement.InteractiveMeshButton playPauseButton;
        private Texture2D playTexture;
        private Texture2D pauseTexture;

        private VideoContentModel videoContent;
        private MediaSourceUrlStruct videoKey;

        /// <summary>
        /// A positive videoFastSkipTimeMS in the hub settings wins. A missing setting, zero or a
        /// negative value falls back to the app default.
        /// </summary>
        private float fastSkipTimeMS
        {
            get
            {
                if (DataContainer.instance.hubSetting != null && DataContainer.instance.hubSetting.videoFastSkipTimeMS > 0f)
                {
                    return DataContainer.instance.hubSetting.videoFastSkipTimeMS;
                }
                
                return AppFeatureOption.DefaultBehaviourOptions.DEFAULT_VIDEOHOTSPOT_SKIP_TIME_MS;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Chosen once in Awake; every pooled element in this class is parented here.
            videoParent = contentArea == null ? parentContainer : contentArea;
        }

        protected override void SetExtraHotspotData(HotspotData _model)
        {
            // The quality is computed from the _model argument, so it does not depend on what
            // base.SetExtraHotspotData stores. A square of contentSize per side and the initial
            // distance select it.
            var targetQuality = Service.MediaQualityHelperService.GetTargetQuality_Hotspot(HotspotType.videoBox, new Vector2(_model.contentSize, _model.contentSize), initialDistance);

            base.SetExtraHotspotData(_model);
            // A missing videoContent becomes an empty model, so later reads such as showControl
            // and audioSpatialize do not hit null.
            videoContent = _model.videoContent ?? new VideoContentModel();
            videoKey = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(videoContent.videoSourceId, targetQuality);
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_VideoBox();
            // The order matters: the slider and close button positions read the video box's size,
            // and the close button also moves down when the slider is present.
            Load_Step_Immediate_ControlSlider();
            Load_Step_Immediate_CloseButton();
            // With no video source the trigger cannot be clicked; ActivateContent makes the same
            // check and returns.
            if (model.videoContent == null || model.videoContent.videoSourceId == 0)
            {
                triggerIcon.SetClickable(false);
            }
        }

        protected void Load_Step_Immediate_VideoBox()
        {
            videoBox = ObjectPoolSystem.RetrieveFromPooling<BasicElement.VideoBoxMeshPanel>(videoBoxMeshPrefab.gameObject, videoParent, Vector3.zero, true);
            videoBox.ResetValue();
            videoBox.transform.localPosition = Vector3.zero;
            videoBox.SetBoxSize(HotspotHelper.CalculateMeshSize(model.contentSize));
            videoBox.SetVideoKey(videoKey);
            videoBox.SetSpatialize(videoContent.audioSpatialize);
            // Any play-state change from the player refreshes the play/pause icon.
            videoBox.videoPlayStatusChangedEvent += RefreshVideoStatus;
            if (model.closeAfterPlay == true)
            {
                // Only with closeAfterPlay does the end of the video close the hotspot.
                videoBox.videoPlayFinishedEvent += VideoPlayFinished;
            }
        }

        protected void Load_Step_Immediate_ControlSlider()
        {
            if (videoContent.showControl == true)
            {
                // The strip's centre sits below the box: for a box 2 high, y = -1 - 0.16 - 0.32 =
                // -1.48, so its bottom edge is at -1.80.
                float posY = -videoBox.GetBoxSize().y * 0.5f - CONTROL_SLIDER_TB_PADDING - CONTROL_SLIDER_HEIGHT * 0.5f;
                controlSlidePanel = ObjectPoolSystem.RetrieveFromPooling<BasicElement.ControlSlideBehaviour>(controlSlidePanelPrefab.gameObject,
                    videoParent, new Vector3(0, posY, 0), true);
                controlSlidePanel.SetPanelColor(DefaultMediaAssetContainer.colorDarkShade);
                controlSlidePanel.SetPanelHeight(CONTROL_SLIDER_HEIGHT);
                contentSwitcher.AddLookAtUserTransform(controlSlidePanel.transform);

                // The two icons are fetched only when controls are shown, since only then does a
                // play/pause button exist to use them.
                playTexture = DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play);
                pauseTexture = DefaultMediaAssetContainer.GetTextureByCommand(CommandType.pause);
            }
        }

        protected void Load_Step_Immediate_CloseButton()
        {
            if (model.hideCloseButton == false)
            {
                float cbPosY = -videoBox.GetBoxSize().y * 0.5f - CLOSE_BUTTON_DELTA_Y;
                if (videoContent.showControl == true)
                {
                    // With controls, the button drops by 0.16 + 0.64 = 0.80. For a box 2 high it
                    // lands at -1.80 - CLOSE_BUTTON_DELTA_Y, the same gap below the strip's bottom
                    // that it would otherwise have below the box.
                    cbPosY += (-CONTROL_SLIDER_TB_PADDING - CONTROL_SLIDER_HEIGHT);
                }
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(closeButtonPrefab, videoParent, new Vector3(0, cbPosY, 0), CLOSE_BUTTON_SIZE);
                closeButton.interactiveConfirmedEvent += OnFeatureClose;
                contentSwitcher.AddLookAtUserTransform(closeButton.transform);
            }
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            if (videoContent.showControl == true)
            {
                // In MEC this yields for one frame before the buttons are created and added to the
                // strip.
                yield return float.NegativeInfinity;
                Load_Step_Async_ControlButton();
            }
        }

        protected void Load_Step_Async_ControlButton()
        {
            // The three buttons share one prefab and size and differ only in texture and handler.
            playPauseButton = ObjectPoolSystem.RetrieveFromPooling<BasicElement.InteractiveMeshButton>(controlSlideButtonPrefab.gameObject, controlSlidePanel.transform, Vector3.zero, true);
            playPauseButton.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.playPause));
            playPauseButton.SetSize(new Vector2(CONTROL_SLIDER_ITEM_WIDTH, CONTROL_SLIDER_ITEM_WIDTH));
            playPauseButton.interactiveConfirmedEvent += VideoPlayPause;

            fastForwardButton = ObjectPoolSystem.RetrieveFromPooling<BasicElement.InteractiveMeshButton>(controlSlideButtonPrefab.gameObject, controlSlidePanel.transform, Vector3.zero, true);
            fastForwardButton.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.fastForward));
            fastForwardButton.SetSize(new Vector2(CONTROL_SLIDER_ITEM_WIDTH, CONTROL_SLIDER_ITEM_WIDTH));
            fastForwardButton.interactiveConfirmedEvent += VideoForward;

            fastBackwardButton = ObjectPoolSystem.RetrieveFromPooling<BasicElement.InteractiveMeshButton>(controlSlideButtonPrefab.gameObject, controlSlidePanel.transform, Vector3.zero, true);
            fastBackwardButton.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.fastBackward));
            fastBackwardButton.SetSize(new Vector2(CONTROL_SLIDER_ITEM_WIDTH, CONTROL_SLIDER_ITEM_WIDTH));
            fastBackwardButton.interactiveConfirmedEvent += VideoBackward;

            // They are added to the strip as backward, play/pause, forward, which is not the order
            // in which they were created.
            controlSlidePanel.AddElement(fastBackwardButton.gameObject, CONTROL_SLIDER_ITEM_WIDTH, CONTROL_SLIDER_ITEM_PADDING, CONTROL_SLIDER_ITEM_PADDING);
            controlSlidePanel.AddElement(playPauseButton.gameObject, CONTROL_SLIDER_ITEM_WIDTH, CONTROL_SLIDER_ITEM_PADDING, CONTROL_SLIDER_ITEM_PADDING);
            controlSlidePanel.AddElement(fastForwardButton.gameObject, CONTROL_SLIDER_ITEM_WIDTH, CONTROL_SLIDER_ITEM_PADDING, CONTROL_SLIDER_ITEM_PADDING);
            // Sets the play/pause icon once to match the current state, since any status events
            // before this point found no button.
            RefreshVideoStatus();
        }

        protected override void SetShow_Impl(bool show)
        {
            // Returns before videoBox is touched while initCalled is false, which skips
            // base.SetShow_Impl as well.
            if (initCalled == false)
            {
                return;
            }
            if (show == true)
            {
                // The video is loaded when shown and unloaded when hidden; base visibility is
                // applied after that.
                videoBox.LoadVideo();
            }
            else
            {
                videoBox.UnloadVideo();
            }

            base.SetShow_Impl(show);
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            if (model.videoContent == null || model.videoContent.videoSourceId == 0)
            {
                return;
            }
            base.ActivateContent(show, immediate);
            // The volume is reapplied on every activation, before playback is started or stopped.
            videoBox.SetVolume(videoContent.videoVolumePercent);
            videoBox.SetPlayVideo(show);
        }

        private void VideoForward()
        {
            // Backward uses the same call with a negated time.
            videoBox.SetForward(fastSkipTimeMS);
            RefreshVideoStatus();
        }
        private void VideoBackward()
        {
            videoBox.SetForward(-fastSkipTimeMS);
            RefreshVideoStatus();
        }
        private void VideoPlayPause()
        {
            // Toggles from the player's current state; the icon is then refreshed right away
            // rather than only through the status event.
            videoBox.SetPlayVideo(!videoBox.isPlaying);
            RefreshVideoStatus();
        }

        private void VideoPlayFinished()
        {
            // Closing goes through ActivateContent, so playback is stopped as part of
            // deactivation.
            ActivateContent(false);
        }

        private void RefreshVideoStatus()
        {
            if (playPauseButton != null)
            {
                // The icon shows the action available: pause while playing, play while stopped. It
                // does nothing until the async step has created the button.
                playPauseButton.SetTexture(videoBox.isPlaying == true ? pauseTexture : playTexture);
            }
        }

        public override void Unload()
        {
            // All three strip buttons go back to the shared button prefab's pool, and the panel
            // goes back to its own pool. Clearing the fields afterwards makes RefreshVideoStatus
            // and a repeated Unload skip them.
            base.Unload();

            if (videoBox != null)
            {
                HotspotHelper.Unload_Universal(videoBox, videoBoxMeshPrefab.gameObject, videoBox.gameObject);
            }
            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, closeButtonPrefab.gameObject, closeButton.gameObject);
            }
            if (fastForwardButton != null)
            {
                HotspotHelper.Unload_Universal(fastForwardButton, controlSlideButtonPrefab.gameObject, fastForwardButton.gameObject);
            }
            if (fastBackwardButton != null)
            {
                HotspotHelper.Unload_Universal(fastBackwardButton, controlSlideButtonPrefab.gameObject, fastBackwardButton.gameObject);
            }
            if (playPauseButton != null)
            {
                HotspotHelper.Unload_Universal(playPauseButton, controlSlideButtonPrefab.gameObject, playPauseButton.gameObject);
            }
            if (controlSlidePanel != null)
            {
                HotspotHelper.Unload_Universal(controlSlidePanel, controlSlidePanelPrefab.gameObject, controlSlidePanel.gameObject);
            }

            videoBox = null;
            closeButton = null;
            fastForwardButton = null;
            fastBackwardButton = null;
            playPauseButton = null;
            controlSlidePanel = null;
        }
    }
}
