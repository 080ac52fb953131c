/*
 * Audio marker hotspot: a pooled audio point under parentContainer loads the model's audio after
 * the base async load, and its playback is switched together with the content. While the audio
 * plays, Update eases the trigger icon's scale toward a size derived from the audio strength.
 * Triggering depends on playback, so a repeated instant trigger on a playing marker neither
 * restarts nor stops it.
 */
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;
using UnityEngine.UI;
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    
    public class Hotspot_AudioMarkUI : HotspotElementUIBase
    {
        private const float minScale = 1f;
        
        private const float maxScale = 1.5f;
        [Header("Hotspot_AudioMarkUI")]
        [SerializeField]
        private AudioPointController audioPointPrefab;
        
        private AudioPointController audioPoint;
        
        /// <summary>
        /// Scale the icon eases toward in Update; reset to minScale whenever hotspot data is set.
        /// </summary>
        private float targetScale;
        
        protected override void SetExtraHotspotData(HotspotData _model)
        {
            base.SetExtraHotspotData(_model);
            targetScale = minScale;
        }
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_AudioPoint();
        }
        
        protected void Load_Step_Immediate_AudioPoint()
        {
            audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>(audioPointPrefab.gameObject, parentContainer, Vector3.zero, true);
            audioPoint.ResetValue();
            audioPoint.transform.localPosition = Vector3.zero;
            // Only this hotspot asks its audio point for strength checking; Update reads
            // GetAudioStrength from it.
            audioPoint.SetCheckStrength(true);
        }
        
        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentAudio()));
        }
        
        private IEnumerator<float> Load_Step_Async_ContentAudio()
        {
            audioPoint.LoadAudio(model.audioContent);
            // The load step ends only when the audio point reports its audio as loaded.
            yield return Timing.WaitUntilDone(new WaitUntil(audioPoint.IsAudioLoadFinished));
        }

        /// <summary>
        /// 基类的事件触发模式是特点状态。
        /// Audio Mark则区分了两种触发模式：instant和confirm。
        /// instant模式具有confirm特性：播放结束（脱离注视区）后才能再次触发，不会立即重复触发。
        /// <para>可以在子类恰当实现其关闭和打开功能</para>
        /// </summary>
        protected override void OnFeatureTrigger()
        {
            // 只有音频正在播放，才会触发instant模式的关闭功能
            if (audioPoint.IsAudioPlaying())
            {
                // While audio plays, a non-instant trigger closes the feature; an instant trigger
                // is ignored, leaving playback running.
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
            base.ActivateContent(show, immediate);
            
            // 动态坐标点增强效果修复了展示区域位置产生变化的Bug
            triggerIcon.transform.localScale = Vector3.one;
            
            // Update only rescales while audio is playing, so the reset above is what brings the
            // icon back to its normal size after a pulse.
            if (audioPoint != null)
            {
                audioPoint.SwitchPlayAudio(show);
            }
        }
        
        private void Update()
        {
            // 只有当显示而且没播放结束的时候，才需要更新数字值
            if (audioPoint != null && audioPoint.IsAudioPlaying())
            {
                // Strength 0..4 is mapped onto 1..1.5, e.g. strength 2 gives 1.25; the icon then
                // moves 30% of the way each frame, so from 1.0 it reaches 1.075 on the first
                // frame.
                targetScale = audioPoint.GetAudioStrength().Mapping(0f, 4f, minScale, maxScale);
                float newScale = Mathf.Lerp(triggerIcon.transform.localScale.x, targetScale, 0.3f);
                triggerIcon.transform.localScale = Vector3.one * newScale;
            }
        }

        public override void Unload()
        {
            base.Unload();
            // The audio point is reset and pooled after base.Unload has run, and the field is
            // nulled so a second Unload skips it.
            Unload_AudioPoint();
        }
        
        protected void Unload_AudioPoint()
        {
            if (audioPoint != null)
            {
                audioPoint.ResetValue();
                ObjectPoolSystem.AddToPooling(audioPointPrefab.gameObject, audioPoint.gameObject);
                audioPoint = null;
            }
        }
    }
}
