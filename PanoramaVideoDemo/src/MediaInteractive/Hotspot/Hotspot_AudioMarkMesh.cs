/*
 * Audio-marker hotspot. It loads an audio point from the pool, plays or stops the audio when
 * activated, and while audio plays it scales the trigger icon with the audio strength. Without an
 * audio source id, the icon is not clickable and activation does nothing.
 */
using UnityEngine;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.BasicElement;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_AudioMarkMesh : HotspotElementMeshBase
    {
        /// <summary>
        /// Not read in this class; the lower scale bound comes from the Mapping call in Update.
        /// </summary>
        private const float minScale = 1f;
        private const float maxScale = 1.5f;

        [Header("Hotspot_AudioMarkMesh")]
        [SerializeField] private AudioPointController audioPointPrefab = null;
        private AudioPointController audioPoint = null;
        private float currentScale;
        private float targetScale;

        /// <summary>
        /// Resets both scales to 1 whenever a new model is applied, so a reused element does not
        /// start enlarged.
        /// </summary>
        protected override void SetExtraHotspotData(HotspotData _model)
        {
            base.SetExtraHotspotData(_model);
            currentScale = 1f;
            targetScale = 1f;
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            // Strength checking is turned on because Update reads the audio strength to drive the
            // icon scale.
            audioPoint = HotspotHelper.Load_Step_Immediate_AudioPoint(audioPointPrefab, parentContainer, true);
            // A missing audio model or a source id of 0 counts as no audio.
            if (model.audioContent == null || model.audioContent.audioSourceId == 0)
            {
                triggerIcon.SetClickable(false);
            }
        }

        protected override System.Collections.Generic.IEnumerator<float> Load_Step_Async()
        {
            // The base loading finishes before the audio load starts, and the step ends only once
            // the audio has loaded.
            yield return MEC.Timing.WaitUntilDone(MEC.Timing.RunCoroutine(base.Load_Step_Async()));
            yield return MEC.Timing.WaitUntilDone(MEC.Timing.RunCoroutine(HotspotHelper.Load_Step_Async_ContentAudio(audioPoint, model.audioContent)));
        }

        /// <summary>
        /// While audio is playing, a non-instant trigger stops it. With the instant trigger, extra
        /// triggers are ignored.
        /// </summary>
        protected override void OnFeatureTrigger()
        {
            // Tapping again while audio plays closes the content unless the trigger is instant; in
            // that case, repeat triggers are ignored.
            if(audioPoint.IsAudioPlaying())
            {
                if (model.markerTrigger != HotspotTriggerType.instant)
                {
                    base.OnFeatureClose();
                }
            }
            else
            {
                base.OnFeatureTrigger();
            }
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            // Returns before the base runs, so a hotspot without audio never becomes the current
            // hotspot and never pauses video.
            if (model.audioContent == null || model.audioContent.audioSourceId == 0) return;

            base.ActivateContent(show, immediate);

            // Starts or stops the audio to match the new state.
            if(audioPoint != null)
                audioPoint.SwitchPlayAudio(show);
        }

        void Update()
        {
            if(audioPoint != null && audioPoint.IsAudioPlaying())
            {
                // The audio strength goes through Mapping with the range 0 to 4 and the range 1 to
                // maxScale. The icon then eases toward that scale, using LABEL_DELTA_Y as the
                // blend factor each frame.
                targetScale = audioPoint.GetAudioStrength().Mapping(0, 4, 1, maxScale);
                currentScale = Mathf.Lerp(currentScale, targetScale, LABEL_DELTA_Y);
                triggerIcon.SetScale(currentScale);
            }
        }

        /// <summary>
        /// The audio point goes back to the pool and the reference is cleared, so a later Update or
        /// trigger does not reach the pooled object.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            if (audioPoint != null)
            {
                HotspotHelper.Unload_Universal(audioPoint, audioPointPrefab.gameObject, audioPoint.gameObject);
            }
            audioPoint = null;
        }
    }
}
