/*
 * Text hotspot: on load a pooled text box gets the model's title and body, its size and a light or
 * dark color theme, and its close request is wired to OnFeatureClose before its RectTransform is
 * handed to the content switcher. An audio point is created only when the model has audio with a
 * positive source id. The async step waits for the base class and then for that audio; the text
 * itself needs no download. Showing and hiding the content also switches the audio, and Unload
 * pools the box and the audio point after the base class.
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
    
    public class Hotspot_TextBoxUI : HotspotElementUIBase
    {
        [Header("Hotspot_TextBoxUI")]
        [SerializeField] private TextBoxUIView textBoxUIPrefab;
        [SerializeField] private AudioPointController audioPointPrefab;
        
        private TextBoxUIView textBoxUI;
        private AudioPointController audioPoint;
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_TextBox();
            // A null audioContent or a source id of 0 or less leaves audioPoint null, which the
            // async load, ActivateContent and Unload all check.
            if (model.audioContent != null && model.audioContent.audioSourceId > 0)
            {
                Load_Step_Immediate_AudioPoint();
            }
        }

        protected void Load_Step_Immediate_TextBox()
        {
            textBoxUI = ObjectPoolSystem.RetrieveFromPooling<TextBoxUIView>(textBoxUIPrefab.gameObject, parentContainer, Vector3.zero, true);
            textBoxUI.ResetValue();
            textBoxUI.transform.localPosition = Vector3.zero;
            // A null or empty title switches the title off; the SetText call below still passes
            // it.
            if (string.IsNullOrEmpty(model.textTitle))
            {
                textBoxUI.SetEnableTitle(false);
            }
            textBoxUI.SetText(model.textTitle, model.textContent);
            
            // 设置文本的大小
            textBoxUI.SetBoxSize(HotspotHelper.CalculateUISize(model.contentSize));
            // 设置文本的颜色主题
            switch (model.colorTheme)
            {
                // 浅色背景、深色文字
                case HotspotColorTheme.Light:
                    // Both themes keep the background at alpha 0.95, and the close button takes
                    // the same color as the background.
                    textBoxUI.SetBackgroundColor(new Color(1f, 1f, 1f, 0.95f));
                    textBoxUI.SetTitleTextColor(Color.black);
                    textBoxUI.SetContentTextColor(Color.black);
                    textBoxUI.SetCloseButtonColor(Color.white);
                    break;
                // 深色背景、浅色文字
                case HotspotColorTheme.Dark:
                    // Any theme other than Light and Dark leaves the colors as they are after
                    // ResetValue.
                    textBoxUI.SetBackgroundColor(new Color(0f, 0f, 0f, 0.95f));
                    textBoxUI.SetTitleTextColor(Color.white);
                    textBoxUI.SetContentTextColor(Color.white);
                    textBoxUI.SetCloseButtonColor(Color.black);
                    break;
            }
            // A close request from the box goes through OnFeatureClose, the same path the image
            // hotspot uses.
            textBoxUI.CloseRequestEvent += OnFeatureClose;
            // 设置是否隐藏关闭按钮
            textBoxUI.SetShowCloseButton(!model.hideCloseButton);

            if (contentSwitcher != null)
            {
                contentSwitcher.SetContentBox(textBoxUI.GetComponent<RectTransform>());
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
            // Audio loading is the only extra async work; it waits until the audio point reports
            // its load finished.
            if (audioPoint != null)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentAudio()));
            }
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
                audioPoint.SwitchPlayAudio(show);
            }
        }

        public override void Unload()
        {
            base.Unload();
            // Each unload helper resets its view before pooling and nulls the field, so a repeated
            // Unload skips them.
            Unload_TextBox();
            Unload_AudioPoint();
        }
        
        protected void Unload_TextBox()
        {
            if (textBoxUI != null)
            {
                textBoxUI.ResetValue();
                ObjectPoolSystem.AddToPooling(textBoxUIPrefab.gameObject, textBoxUI.gameObject);
                textBoxUI = null;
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
