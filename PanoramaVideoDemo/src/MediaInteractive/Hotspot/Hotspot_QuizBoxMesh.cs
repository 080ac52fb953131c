/*
 * Runs a quiz hotspot built from 3D meshes, with spoken answers as an option. Setup reads the quiz
 * data, then builds the quiz box, an optional close button and an audio point, and loads the
 * prompt audio. Showing the content resets the answers, starts speech setup and plays the prompt.
 * Picking an answer runs one timed coroutine at a time: it locks input, waits, plays that answer's
 * audio and shows the result. A wrong pick reopens only the answers not yet tried. A correct pick
 * hides the content once the result time and the audio have both finished.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    using System;
    using System.Collections.Generic;
    using GalvaRio.ObjectPool;
    using MediaInteractive.BasicElement;
    using Model;
    using MEC;
    using MediaInteractive.Hotspot.Quiz;
    using Service;
    using UnityEngine;

    /// <summary>
    ///     Hotspot_QuizBoxMesh: Quiz box element that shows a question with selectable answers and feedback audio.
    ///     Main Element: Mesh, Multiple Response, Speech Response
    /// </summary>
    public class Hotspot_QuizBoxMesh : HotspotElementMeshBase
    {
        [Header("Hotspot_QuizBoxMesh")]
        [SerializeField]
        private QuizBoxMeshView quizBoxPrefab;

        [SerializeField] private InteractiveMeshButton closeButtonPrefab;
        [SerializeField] private AudioPointController audioPointPrefab;

        //--- Runtime ---
        private QuizBoxMeshView quizBox;
        private AudioPointController audioPoint;
        private MEC.CoroutineHandle answerCoroutine;
        private AudioContentModel usedAudioContentModel;
        private InteractiveMeshButton closeButton;
        private HotspotData_Quiz quizModel;
        private bool answered { get; set; }

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            // The Dictionary indexer throws if the key is absent, so the additional data must
            // always carry this entry.
            object target = additionalData["HotspotQuizModel"];
            quizModel = AppUtility.JObjectToObject<HotspotData_Quiz>(target);
            // The audio starts as the hotspot's prompt audio, and PlayAudio replaces it with each
            // answer's feedback audio.
            usedAudioContentModel = model.audioContent;
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            Load_Step_Immediate_QuizBoxMesh();
            Load_Step_Immediate_CloseButton();
            // The audio point goes under parentContainer even when a contentArea exists.
            audioPoint = HotspotHelper.Load_Step_Immediate_AudioPoint(audioPointPrefab, parentContainer);
        }

        protected void Load_Step_Immediate_QuizBoxMesh()
        {
            // The box goes under contentArea when one is set, and under parentContainer otherwise.
            var targetParent = contentArea == null ? parentContainer : contentArea;
            quizBox = ObjectPoolSystem.RetrieveFromPooling<QuizBoxMeshView>(quizBoxPrefab.gameObject, targetParent);
            quizBox.ResetValue();
            quizBox.transform.localPosition = Vector3.zero;
            // Each height is the width times 9/16, so a width of 320 gives a 320 by 180 area
            // before CalculateMeshSize is applied.
            quizBox.InitQuiz(quizModel, 
                HotspotHelper.CalculateMeshSize(new Vector2(quizModel.questionText.textFieldWidth, quizModel.questionText.textFieldWidth / 16f * 9)),
                HotspotHelper.CalculateMeshSize(new Vector2(quizModel.answerStyle.textFieldWidth, quizModel.answerStyle.textFieldWidth / 16f * 9)));
            quizBox.OnUserAnsweredEvent += OnAnswered;
        }

        protected void Load_Step_Immediate_CloseButton()
        {
            if (!model.hideCloseButton)
            {
                var targetParent = contentArea == null ? parentContainer : contentArea;
                closeButton = HotspotHelper.Load_Step_Immediate_CloseButton(closeButtonPrefab, targetParent, Vector3.zero, CLOSE_BUTTON_SIZE);
                closeButton.interactiveConfirmedEvent += OnFeatureClose;
                ResetCloseButtonPosition();
                // Registers the button with contentSwitcher so that it turns to face the user
                // along with the content.
                contentSwitcher.AddLookAtUserTransform(closeButton.transform);
            }
        }

        protected override IEnumerator<float> Load_Step_Async()
        {
            //--- Wait super load finish ---
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(base.Load_Step_Async()));
            // Waits one more frame after the base load before loading this element's audio.
            yield return Single.NegativeInfinity;

            //--- Load audio ---
            if (model.audioContent.audioSourceId > 0)
            {
                // The audio is loaded only when a source id above zero is set.
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(HotspotHelper.Load_Step_Async_ContentAudio(audioPoint, model.audioContent)));
            }
        }

        #region Activate_Content

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);

            if (show)
            {
                if (quizModel.speechRecognition)
                {
                    // Starts the service set-up and the polling coroutine together. The polling
                    // coroutine turns speech on only after the service reports that it is ready.
                    Timing.RunCoroutine(SpeechRecognitionService.InstantiateVoiceRecognition(quizModel.speechLanguage));
                    Timing.RunCoroutine(ActivateContent_SetupSpeech());
                }

                // Every show begins a fresh attempt, so earlier wrong picks are forgotten and
                // every answer is reset.
                answered = false;
                choseAnswer.Clear();
                quizBox.ResetAllAnswers();
                if (closeButton != null)
                {
                    closeButton.SetInteractable(true);
                }

                // PlayAudio does nothing when the prompt has no audio source id.
                PlayAudio(model.audioContent);
            }
            else
            {
                // A running answer sequence is stopped first, so it cannot re-enable answers or
                // play audio after the content is hidden.
                if (answerCoroutine.IsValid)
                {
                    Timing.KillCoroutines(answerCoroutine);
                }

                if (quizModel.speechRecognition)
                {
                    quizBox.SetUpSpeechRecog(false);
                }

                quizBox.SetAllAnswerNoInteract();
                audioPoint.SwitchPlayAudio(false);
            }
        }

        private IEnumerator<float> ActivateContent_SetupSpeech()
        {
            int count = 0;
            while (!SpeechRecognitionService.VoiceRecogInited())
            {
                // Waits two frames per check. The loop gives up on the 121st check, about 242
                // frames, and then leaves speech off.
                yield return Single.NegativeInfinity;
                yield return Single.NegativeInfinity;
                if (++count > 120)
                {
                    yield break;
                }
            }

            Debug.LogFormat("Hotspot_QuizBoxMesh.ActivateContent(): speechRecognition enabled. language={0}", quizModel.speechLanguage);
            quizBox.SetUpSpeechRecog(true);
        }

        private void PlayAudio(AudioContentModel newAudioContent)
        {
            // A null model or a source id of zero or less leaves the current audio and its
            // playback as they are.
            if (newAudioContent != null && newAudioContent.audioSourceId > 0)
            {
                usedAudioContentModel = newAudioContent;
                audioPoint.LoadAudio(usedAudioContentModel);
                audioPoint.SwitchPlayAudio(true);
            }
        }

        #endregion
        
        #region Button_Switcher

        private void ResetCloseButtonPosition()
        {
            // Uses the answer area height, width times 9/16, as the distance from the centre to
            // the box's lower edge.
            var bottomPosY = HotspotHelper.CalculateMeshSize(quizModel.answerStyle.textFieldWidth / 16f * 9);
            if (closeButton != null)
            {
                // Keeps the button's top edge 0.24 below that edge. For example, with bottomPosY
                // 1.0 the button centre sits at -1.24 minus half its height.
                closeButton.transform.localPosition = new Vector3(0, -bottomPosY - 0.24f - CLOSE_BUTTON_SIZE.y / 2, 0);
            }
        }

        #endregion

        #region Answer

        private void OnAnswered(int index, bool isCorrect)
        {
            // A second pick while a sequence is running is dropped entirely, with no analytics
            // event.
            if (Timing.IsRunning(answerCoroutine))
            {
                return;
            }

            // The coroutine is tied to this GameObject through CancelWith, so it ends with the
            // object.
            answerCoroutine = Timing.RunCoroutine(OnAnswerClicked_Anim(index, isCorrect).CancelWith(gameObject));
            // The analytics event fires at the moment of the pick, before the result is shown.
            FireAnalyticEvent("Answer", index);
        }

        private IEnumerator<float> OnAnswerClicked_Anim(int index, bool isCorrect)
        {
            //--- 1. Change target Answer Color ---
            quizBox.SetAnswerActive(index);
            // The picked answer stays disabled, so it cannot be picked again in this attempt.
            quizBox.SetAnswerInteractable(index, false);
            audioPoint.SwitchPlayAudio(false);

            //--- 2. Lock close button ---
            if (closeButton != null)
            {
                // The close button stays locked through the resolve wait and is unlocked again
                // only after a wrong answer.
                closeButton.SetInteractable(false);
            }

            // Records the pick, then waits resolveTimeMs in seconds (1500 ms gives 1.5 s) before
            // giving feedback.
            choseAnswer.Add(index);

            //--- 3. Wait with time stop interaction ---
            yield return Timing.WaitForSeconds((float)quizModel.resolveTimeMs / 1000);

            //--- 4. Play resolve audio ---
            PlayAudio(quizBox.GetAnswerAudioContentModel(index));

            //--- 5. Show Result ---
            quizBox.SetAnswerResult(index, isCorrect);
            // A correct pick ends input for every answer. A wrong pick unlocks the close button
            // and the answers that have not been tried.
            if (isCorrect)
            {
                answered = true;
                quizBox.SetAllAnswerNoInteract();
            }
            else
            {
                if (closeButton != null)
                {
                    closeButton.SetInteractable(true);
                }

                // For example, with 4 answers and wrong picks 1 and 3, only answers 0 and 2 become
                // selectable again.
                for (int i = 0; i < quizModel.answers.Count; i++)
                {
                    if (!choseAnswer.Contains(i))
                    {
                        quizBox.SetAnswerInteractable(i, true);
                    }
                }
            }

            // Waits one frame between showing the result and waiting to close.
            yield return Single.NegativeInfinity;

            //--- 6. Wait with show result and close ---
            if (isCorrect)
            {
                // Waits at least showResultTimeMs, then keeps waiting while the feedback audio
                // plays.
                yield return Timing.WaitForSeconds((float)quizModel.showResultTimeMs / 1000);
                while (audioPoint.IsAudioPlaying())
                {
                    yield return Single.NegativeInfinity;
                }

                // Hides the content, which disables every answer, turns speech off if it was on
                // and stops the audio.
                ActivateContent(false);
            }
        }

        #endregion

        /// <summary>
        /// Returns each built part to its pool, then clears the references so that the next load
        /// builds new ones.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            if (closeButton != null)
            {
                HotspotHelper.Unload_Universal(closeButton, closeButtonPrefab.gameObject, closeButton.gameObject);
            }

            if (audioPoint != null)
            {
                HotspotHelper.Unload_Universal(audioPoint, audioPointPrefab.gameObject, audioPoint.gameObject);
            }

            if (quizBox != null)
            {
                HotspotHelper.Unload_Universal(quizBox, quizBoxPrefab.gameObject, quizBox.gameObject);
            }

            quizBox = null;
            closeButton = null;
            audioPoint = null;
        }

        /// <summary>
        /// Holds the indexes picked in the current attempt. It is cleared on every show and decides
        /// which answers reopen after a wrong pick.
        /// </summary>
        private List<int> choseAnswer = new List<int>();
    }
}
