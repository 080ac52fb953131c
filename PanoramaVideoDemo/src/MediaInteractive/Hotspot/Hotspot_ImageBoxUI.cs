/*
 * Image hotspot: on load it takes an image box from the pool, sizes and themes it, wires its close
 * request to OnFeatureClose and hands its RectTransform to the content switcher. An audio point is
 * added only when the model carries audio with a positive source id, and whether it exists decides
 * if audio is loaded and played later. The async step waits for the base class, then for the
 * resFullHD image stream, then for the audio if any. Unload returns the box and the audio point to
 * their pools after the base class has unloaded.
 */
using GalvaRio;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using System.Collections.Generic;
using UnityEngine;
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    
    public class Hotspot_ImageBoxUI : HotspotElementUIBase
    {
        [Header("Hotspot_ImageBoxUI")]
        [SerializeField] private ImageBoxUIView imageBoxUIPrefab;
        [SerializeField] private AudioPointController audioPointPrefab;
        
        private ImageBoxUIView imageBoxUI;
        private AudioPointController audioPoint;
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_ImageBox();
            // A null audioContent or a source id of 0 or less leaves audioPoint null, which every
            // later audio step checks.
            if (model.audioContent != null && model.audioContent.audioSourceId > 0)
            {
                Load_Step_Immediate_AudioPoint();
            }
        }
        
        protected void Load_Step_Immediate_ImageBox()
        {
            imageBoxUI = ObjectPoolSystem.RetrieveFromPooling<ImageBoxUIView>(imageBoxUIPrefab.gameObject, parentContainer, Vector3.zero, true);
            imageBoxUI.ResetValue();
            // Reset and moved to the local origin before use, since it comes from a pool.
            imageBoxUI.transform.localPosition = Vector3.zero;
            
            // 设置图片框的大小
            imageBoxUI.SetBoxSize(HotspotHelper.CalculateUISize(model.contentSize));
            // 设置关闭按钮的颜色主题
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                    imageBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    imageBoxUI.SetCloseButtonColor(Color.black);
                    break;
            }
            // The box's ResetValue drops this subscription, and Unload resets the box before it
            // goes back to the pool.
            imageBoxUI.CloseRequestEvent += OnFeatureClose;
            // 设置是否隐藏关闭按钮
            imageBoxUI.SetShowCloseButton(!model.hideCloseButton);

            if (contentSwitcher != null)
            {
                contentSwitcher.SetContentBox(imageBoxUI.GetComponent<RectTransform>());
            }
        }
        
        protected void Load_Step_Immediate_AudioPoint()
        {
            audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>(audioPointPrefab.gameObject, parentContainer, Vector3.zero, true);
            audioPoint.ResetValue();
            audioPoint.transform.localPosition = Vector3.zero;
        }
        
        protected override IEnumerator<float> Load_Step_Async()
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentImage()));
            // Audio loading starts only after the image has finished or failed.
            if (audioPoint != null)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentAudio()));
            }
        }
        
        private IEnumerator<float> Load_Step_Async_ContentImage()
        {
            bool contentImageLoaded = false;
            var contentSourceUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(model.imgSourceId, MediaQualityType.resFullHD);
            // Both callbacks raise the flag, so a failed download still lets loading go on; only
            // success applies the size from model.contentSize again, after the image has been set.
            imageBoxUI.StreamImageFromUrl(contentSourceUrl, contentSourceUrl.fileName,
                () =>
                {
                    contentImageLoaded = true;
                    imageBoxUI.SetBoxSize(HotspotHelper.CalculateUISize(model.contentSize));
                }, (eMsg) => 
                {
                    contentImageLoaded = true;
                }, MIManager.instance);
            // Blocks this step until one of the two callbacks has run.
            yield return Timing.WaitUntilDone(new WaitUntil(() => { return contentImageLoaded; }));
        }
        
        private IEnumerator<float> Load_Step_Async_ContentAudio()
        {
            audioPoint.LoadAudio(model.audioContent);
            yield return Timing.WaitUntilDone(new WaitUntil(audioPoint.IsAudioLoadFinished));
        }
        
        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            if (audioPoint != null)
            {
                // Audio follows the same show flag; hotspots without audio skip this.
                audioPoint.SwitchPlayAudio(show);
            }
        }

        public override void Unload()
        {
            // base.Unload runs first, then the box and the audio point are reset and pooled; each
            // helper nulls its field, so a second Unload skips them.
            base.Unload();
            Unload_ImageBox();
            Unload_AudioPoint();
        }
        
        protected void Unload_ImageBox()
        {
            if (imageBoxUI != null)
            {
                imageBoxUI.ResetValue();
                ObjectPoolSystem.AddToPooling(imageBoxUIPrefab.gameObject, imageBoxUI.gameObject);
                imageBoxUI = null;
            }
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
