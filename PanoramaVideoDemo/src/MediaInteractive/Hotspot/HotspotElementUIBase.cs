using System.Collections.Generic;
using GalvaRio.CustomInput;
using GalvaRio.Network;
using MEC;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    /// <summary>
    /// Base for hotspots drawn on a world-space canvas: a Button marker with a collider and a
    /// RayInputReaction, its icon streamed at thumb quality and a label below it. The content box
    /// of a subclass is animated by contentSwitcher.
    /// </summary>
    public abstract class HotspotElementUIBase : HotspotElementBase
    {
        [Header("HotspotElementUIBase")]
        [SerializeField] protected HotspotOnOffAnimation contentSwitcher;
        [SerializeField] protected Button triggerIcon;
        [SerializeField] private StreamerUIRawImage triggerIconStreamer;
        [SerializeField] private Text triggerLabel;

        private RayInputReaction m_TriggerInputReaction;

        /// <summary>
        /// Looked up on first use, since an element is loaded while inactive and may not have run
        /// Awake yet.
        /// </summary>
        private RayInputReaction triggerInputReaction
        {
            get
            {
                if (m_TriggerInputReaction == null)
                    m_TriggerInputReaction = triggerIcon.GetComponent<RayInputReaction>();
                return m_TriggerInputReaction;
            }
        }

        /// <summary>
        /// Wired once: the ray confirms (or, for an instant trigger, enters) the icon, which clicks
        /// the Button while it is interactable, and the click triggers the feature.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            triggerInputReaction.onConfirmEvent.AddListener(OnTriggerConfirm);
            triggerInputReaction.onRayInEvent.AddListener(OnTriggerRayIn);
            triggerIcon.onClick.AddListener(OnFeatureTrigger);
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            // The marker size is kept in mesh units; a mesh size of 0.5 is 100 on the canvas.
            Vector2 iconSize = HotspotHelper.CalculateUISize((Vector2)initialSize * 10f);
            RectTransform iconRect = (RectTransform)triggerIcon.transform;
            iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, iconSize.x);
            iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, iconSize.y);
            triggerInputReaction.gazeDelayClickConfirm = model.markerTrigger != HotspotTriggerType.instant;

            triggerLabel.text = model.label;
            switch (model.labelShow)
            {
                case HotspotLabelShowType.show:
                    EnableLabel();
                    break;
                case HotspotLabelShowType.notShow:
                    DisableLabel();
                    break;
                case HotspotLabelShowType.onHover:
                    // Removed again in Unload, so a reload does not add them twice.
                    DisableLabel();
                    triggerInputReaction.onRayInEvent.AddListener(EnableLabel);
                    triggerInputReaction.onRayOutEvent.AddListener(DisableLabel);
                    break;
            }
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_LoadTriggerImage()));
        }

        /// <summary>
        /// A failed load also ends the wait; the icon then keeps its empty look.
        /// </summary>
        protected IEnumerator<float> Load_Step_Async_LoadTriggerImage()
        {
            if (DataContainer.instance.sceneDataManager != null)
            {
                var markerIconUrlStruct = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(
                    model.markerIconSourceId, MediaQualityType.thumb);
                if (!string.IsNullOrEmpty(markerIconUrlStruct.url))
                {
                    bool triggerIconLoaded = false;
                    triggerIconStreamer.SetContext(MIManager.instance);
                    triggerIconStreamer.StartRetrieveImage(markerIconUrlStruct, markerIconUrlStruct.fileName,
                        () => { triggerIconLoaded = true; },
                        (errorStr) => { triggerIconLoaded = true; });
                    yield return Timing.WaitUntilDone(new WaitUntil(() => triggerIconLoaded));
                }
            }
        }

        protected override void SetShow_Impl(bool show)
        {
            base.SetShow_Impl(show);
            if (initCalled == false) return;
            triggerIcon.interactable = show;
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            if (contentSwitcher != null)
            {
                contentSwitcher.Switch(show, immediate);
            }
        }

        public override void Unload()
        {
            base.Unload();
            triggerInputReaction.onRayInEvent.RemoveListener(EnableLabel);
            triggerInputReaction.onRayOutEvent.RemoveListener(DisableLabel);
            triggerIconStreamer.ClearContent();
            triggerLabel.text = string.Empty;
        }

        private void OnTriggerConfirm()
        {
            if (model.markerTrigger != HotspotTriggerType.instant && triggerIcon.IsInteractable())
                triggerIcon.onClick.Invoke();
        }

        private void OnTriggerRayIn()
        {
            if (model.markerTrigger == HotspotTriggerType.instant && triggerIcon.IsInteractable())
                triggerIcon.onClick.Invoke();
        }

        private void EnableLabel()
        {
            triggerLabel.gameObject.SetActive(true);
        }

        private void DisableLabel()
        {
            triggerLabel.gameObject.SetActive(false);
        }
    }
}
