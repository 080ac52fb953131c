/*
 * Runs a quiz hotspot on a UI canvas, with an optional question background image. Setup sizes and
 * themes the quiz box, wires its close request, and takes an audio point from the pool. The async
 * load first fetches the question image, then the prompt audio, and waits for each. Showing the
 * content resets the answers and plays the prompt. Picking an answer locks the canvas, waits, then
 * shows the result. A wrong pick reopens the canvas, and a correct pick hides the content after
 * the result time and the audio have finished.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    using System;
    using System.Collections.Generic;
    using GalvaRio.Network;
    using GalvaRio.ObjectPool;
    using MediaInteractive.BasicElement;
    using Model;
    using MEC;
    using MediaInteractive.Hotspot.Quiz;
    using UnityEngine;

    /// <summary>
    ///     Hotspot_QuizBoxUI: Quiz box element that shows a question with selectable answers and feedback audio.
    ///     Main Element: UI, Multiple Response, Image Response
    /// </summary>
    public class Hotspot_QuizBoxUI : HotspotElementUIBase
    {
        [Header("Hotspot_QuizBoxUI")]
        [SerializeField]
        private QuizBoxUIView quizBoxUIPrefab;

        [SerializeField] private AudioPointController audioPointPrefab;
        private QuizBoxUIView quizBoxUI;
        private AudioPointController audioPoint;

        //--- Runtime ---
        private AudioContentModel usedContentModel;
        private HotspotData_Quiz quizModel;
        private bool answered { get; set; }
        private CoroutineHandle answerHandle;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            object target = additionalData["HotspotQuizModel"];
            quizModel = AppUtility.JObjectToObject<HotspotData_Quiz>(target);
            // Uses its own audio model and copies only the spatialize flag into it. The source id
            // is filled in each time the audio is loaded.
            usedContentModel = new AudioContentModel();
            usedContentModel.audioSpatialize = model.audioContent.audioSpatialize;
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_QuizBoxUI();
            Load_Step_Immediate_AudioPoint();
        }

        protected void Load_Step_Immediate_QuizBoxUI()
        {
            quizBoxUI = ObjectPoolSystem.RetrieveFromPooling<QuizBoxUIView>(quizBoxUIPrefab.gameObject, parentContainer);
            quizBoxUI.ResetValue();
            quizBoxUI.transform.localPosition = Vector3.zero;
            // The box size comes from the hotspot's contentSize.
            quizBoxUI.SetBoxSize(HotspotHelper.CalculateUISize(model.contentSize));

            // Only the Light and Dark themes set a close button colour. Any other theme keeps the
            // colour left by ResetValue.
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                    quizBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    quizBoxUI.SetCloseButtonColor(Color.black);
                    break;
            }

            quizBoxUI.CloseRequestEvent += OnFeatureClose;
            quizBoxUI.SetShowCloseButton(!model.hideCloseButton);
            // contentSwitcher can be null, in which case no content box is registered.
            if (contentSwitcher != null)
            {
                contentSwitcher.SetContentBox(quizBoxUI.GetComponent<RectTransform>());
            }

            // Both areas use a 16:9 shape, so a width of 16 gives a height of 9 before
            // CalculateUISize is applied.
            quizBoxUI.InitQuiz(quizModel, 
                HotspotHelper.CalculateUISize(new Vector2(quizModel.questionText.textFieldWidth, quizModel.questionText.textFieldWidth / 16f * 9)),
                HotspotHelper.CalculateUISize(new Vector2(quizModel.answerStyle.textFieldWidth, quizModel.answerStyle.textFieldWidth / 16f * 9)));
            quizBoxUI.OnUserAnsweredEvent += OnAnswered;
        }
        
        protected void Load_Step_Immediate_AudioPoint()
        {
            audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>(audioPointPrefab.gameObject, parentContainer);
            audioPoint.ResetValue();
            audioPoint.transform.localPosition = Vector3.zero;
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            //--- Wait super load finish ---
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));

            //--- Load quiz image ---
            if (quizModel.questionImageSourceId > 0)
            {
                // The image is fetched only when a source id above zero is set.
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_QuizImageContent()));
            }

            //--- Load audio ---
            if (model.audioContent.audioSourceId > 0)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(Load_Step_Async_ContentAudio()));
            }
        }

        private IEnumerator<float> Load_Step_Async_QuizImageContent()
        {
            bool contentLoaded = false;
            // Requests the raw-quality URL for the question image.
            var resUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(quizModel.questionImageSourceId, MediaQualityType.raw);

            // Both the success and failure callbacks set the flag, so a failed fetch still ends
            // the wait and leaves the background unchanged.
            CacheManager.RetrieveUnityObjAsync<Sprite>(resUrl, resUrl.fileName, MIManager.instance, targetSpr =>
            {
                quizBoxUI.SetQuestionBackground(targetSpr);
                contentLoaded = true;
            }, msg =>
            {
                contentLoaded = true;
            });

            // The load waits until one of the two callbacks has run.
            yield return Timing.WaitUntilDone(new WaitUntil(() => contentLoaded));
        }

        private IEnumerator<float> Load_Step_Async_ContentAudio()
        {
            usedContentModel.audioSourceId = model.audioContent.audioSourceId;
            audioPoint.LoadAudio(usedContentModel);

            // The audio step ends only once the audio point reports that loading has finished.
            yield return Timing.WaitUntilDone(new WaitUntil(audioPoint.IsAudioLoadFinished));
        }

        #region Activate_Content

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);

            if (show)
            {
                answered = false;
                quizBoxUI.ResetAllAnswer();
                // The prompt is loaded again and played on every show when it has a source id
                // above zero.
                if (model.audioContent.audioSourceId > 0)
                {
                    usedContentModel.audioSourceId = model.audioContent.audioSourceId;
                    audioPoint.LoadAudio(usedContentModel);
                    audioPoint.SwitchPlayAudio(true);
                }
            }
            else
            {
                // StopAllCoroutines covers only Unity coroutines; the MEC answer sequence is
                // stopped through its handle.
                StopAllCoroutines();
                Timing.KillCoroutines(answerHandle);
                audioPoint.SwitchPlayAudio(false);
            }
        }

        #endregion

        #region Answer

        private void OnAnswered(int index, bool isCorrect)
        {
            // There is no running check here, unlike the mesh quiz. Each pick starts a new
            // sequence, and the stored handle is replaced.
            answerHandle = Timing.RunCoroutine(OnAnswerClicked_Anim(index, isCorrect).CancelWith(gameObject));
            FireAnalyticEvent("Answer", index);
        }

        private IEnumerator<float> OnAnswerClicked_Anim(int index, bool isCorrect)
        {
            //--- 1. Change target Answer Color ---
            quizBoxUI.SetAnswerActive(index);
            // The picked answer stays disabled after a wrong result, because reopening the canvas
            // does not re-enable it.
            quizBoxUI.SetAnswerInteractable(index, false);
            audioPoint.SwitchPlayAudio(false);

            //--- 2. Lock canvas interaction ---
            quizBoxUI.SetCanvasInteractable(false);

            //--- 3. Wait with time stop interaction ---
            yield return Timing.WaitForSeconds((float)quizModel.resolveTimeMs / 1000);

            //--- 4. Show Result ---
            quizBoxUI.SetAnswerResult(index, isCorrect);
            // A correct pick disables every answer and the close button, which the closing step
            // needs.
            if (isCorrect)
            {
                answered = true;
                quizBoxUI.SetAllAnswerNoInteract();
                quizBoxUI.SetCloseButtonInteractable(false);
            }
            else
            {
                // A wrong pick unlocks the canvas so that the user can try again.
                quizBoxUI.SetCanvasInteractable(true);
            }

            // Waits one frame between showing the result and waiting to close.
            yield return Single.NegativeInfinity;

            //--- 5. Wait with show result and close ---
            if (isCorrect)
            {
                // Waits at least showResultTimeMs, then keeps waiting while any audio is still
                // playing before hiding.
                yield return Timing.WaitForSeconds((float)quizModel.showResultTimeMs / 1000);
                while (audioPoint.IsAudioPlaying())
                {
                    yield return Single.NegativeInfinity;
                }

                // Hides the content, which kills this sequence's handle and stops the audio.
                ActivateContent(false);
            }
        }

        #endregion

        public override void Unload()
        {
            base.Unload();
            Unload_QuizBoxUI();
            Unload_AudioPoint();
        }

        /// <summary>
        /// Resets the box before returning it to the pool, then clears the reference so that a
        /// repeat call does nothing.
        /// </summary>
        protected void Unload_QuizBoxUI()
        {
            if (quizBoxUI != null)
            {
                quizBoxUI.ResetValue();
                ObjectPoolSystem.AddToPooling(quizBoxUIPrefab.gameObject, quizBoxUI.gameObject);
                quizBoxUI = null;
            }
        }

        /// <summary>
        /// Resets the audio point and returns it to the pool in the same way.
        /// </summary>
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
