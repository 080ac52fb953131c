/*
 * Builds a 3D quiz panel. InitQuiz copies the question's text, colours and size onto a
 * rounded-quad background and a TextMeshPro label. It then lays out the answer meshes in one
 * horizontal row centred on the origin, shuffled first when the model asks for it. Each answer
 * mesh calls back into OnAnswered, which looks up that display index in answerList and raises
 * OnUserAnsweredEvent with the index and whether the answer is correct. Callers then change how
 * each answer looks by display index, and ResetValue drops subscribers and list contents so the
 * object can be recycled.
 */
using System;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ObjectPool;
using GalvaRio.ProceduralMesh;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz
{
    public class QuizBoxMeshView : MonoBehaviour, IRecyclableGameObject
    {
        #region Setting Control
        /// <summary>
        /// Gap in world units between the question panel and the answer row, and also between
        /// neighbouring answer cells.
        /// </summary>
        public const float DISTANCE_EDGE = 0.24f;
        #endregion
        
        #region Variables
        /// <summary>
        /// Answers in display order, after any shuffle; every index passed to callbacks, style
        /// setters and GetAnswerAudioContentModel refers to this order, not the model's.
        /// </summary>
        private List<HotspotData_Quiz.AnswerContent> answerList = new List<HotspotData_Quiz.AnswerContent>(4);
        private List<String> answerTextList = new List<string>(4);
        
        [Header("Hotspot Quiz Mesh")]
        [SerializeField]
        private TextMeshPro questionText;
        [SerializeField]
        private RendererController questionBackgroundRenderer;
        [SerializeField]
        private RoundCornerQuad questionBackgroundPanel;
        
        [SerializeField]
        private GameObject microphoneIndicator;
        [SerializeField]
        private List<QuizBoxAnswerMesh> answerScripts;

        /// <summary>
        /// Set by InitQuiz; SetAnswerStyle reads answerStyle from it, so no style method may run
        /// before InitQuiz.
        /// </summary>
        public HotspotData_Quiz quizModel { get; private set; }
        #endregion
        
        /// <summary>
        /// Raised with the display index of the chosen answer and that answer's isCorrect flag.
        /// </summary>
        public event Action<int, bool> OnUserAnsweredEvent;

        /// <summary>
        /// Clearing the event stops a pooled instance from calling handlers left over from its
        /// previous use; the answer meshes themselves are not touched here.
        /// </summary>
        public void ResetValue()
        {
            OnUserAnsweredEvent = null;
            answerList.Clear();
            answerTextList.Clear();
        }
        
        public void InitQuiz(HotspotData_Quiz hotspotQuizModel, Vector2 questionBoxSize, Vector2 answerCellSize)
        {
            this.quizModel = hotspotQuizModel;
            
            this.questionBackgroundPanel.gameObject.SetActive(true);
            this.questionText.text = quizModel.questionText.text;
            this.questionText.color = quizModel.questionText.textColor;
            // The model's size is divided by 20 to get the TextMeshPro size, so 40 becomes 2; the
            // 1f factor forces float division, so 30 gives 1.5 rather than 1.
            this.questionText.fontSize = 1f * quizModel.questionText.textSize / 20;
            questionBackgroundPanel.quadSize = questionBoxSize;
            questionBackgroundPanel.UpdateMesh();
            questionText.rectTransform.sizeDelta = questionBoxSize;
            // Puts the panel centre half its height plus DISTANCE_EDGE above the origin, leaving
            // its bottom edge DISTANCE_EDGE above; a height of 1 gives y = 0.74.
            questionBackgroundPanel.transform.localPosition =
                new Vector3(0f, questionBoxSize.y / 2 + DISTANCE_EDGE);
            // The panel is switched on above and hidden here only for empty or null text, so a
            // reused instance that hid it last time shows it again.
            if (String.IsNullOrEmpty(quizModel.questionText.text))
            {
                this.questionBackgroundPanel.gameObject.SetActive(false);
            }
            questionBackgroundRenderer.SetColor(quizModel.questionText.textBackgroundColor);
            
            microphoneIndicator.SetActive(quizModel.speechRecognition);
            
            answerList.Clear();
            // answerList is its own list, so any reordering below leaves the order of
            // quizModel.answers untouched.
            answerList.AddRange(quizModel.answers);
            answerTextList.Clear();
            if (hotspotQuizModel.shuffleAnswers)
            {
                answerList.RandomizeList();
            }

            int answerIndex = 0;
            // Distance between neighbouring cell centres: one cell width plus the gap.
            float margin = answerCellSize.x + DISTANCE_EDGE;
            float count = answerList.Count;
            // Centres the row on x = 0: with 4 answers the offset is -1.5, giving x = -1.5, -0.5,
            // 0.5 and 1.5 times margin; with one answer it is 0.
            float centerOffset = (-0.5f) * (count - 1);
            // Each answer is indexed straight into answerScripts, so the model must not have more
            // answers than there are answer meshes.
            foreach (HotspotData_Quiz.AnswerContent answer in answerList)
            {
                answerScripts[answerIndex].gameObject.SetActive(true);
                // y is minus half the cell height, so the top edge of every cell lies on the
                // origin line, below the question panel.
                answerScripts[answerIndex].transform.localPosition =
                    new Vector3((centerOffset + answerIndex) * margin, (-1f) * answerCellSize.y / 2);
                // The display index is passed in, and OnAnswered maps it back to the shuffled
                // answer.
                answerScripts[answerIndex].InitAnswer(answer.text, answerIndex, quizModel.speechRecognition, OnAnswered);
                SetAnswerStyle(answerScripts[answerIndex], QuizAnswerStyle.idle);
                answerScripts[answerIndex].SetTextColor(quizModel.answerStyle.textColor);
                answerScripts[answerIndex].SetTextSize(1f * quizModel.answerStyle.textSize / 20);
                answerScripts[answerIndex].SetBackgroundSize(answerCellSize);
                answerTextList.Add(answer.text);
                answerIndex++;
            }

            // Hides meshes that a previous quiz with more answers left active.
            for (int i = answerIndex; i < answerScripts.Count; i++)
            {
                answerScripts[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Walks every answer mesh, hidden ones included, back to the idle colour and makes it
        /// interactable.
        /// </summary>
        public void ResetAllAnswers()
        {
            foreach (QuizBoxAnswerMesh answerScript in answerScripts)
            {
                SetAnswerStyle(answerScript, QuizAnswerStyle.idle);
                answerScript.SetInteractable(true);
            }
        }
        
        /// <summary>
        /// Only active meshes register or drop their keywords, so slots hidden by InitQuiz stay out
        /// of speech input.
        /// </summary>
        public void SetUpSpeechRecog(bool shouldRegister)
        {
            foreach (QuizBoxAnswerMesh answerBtn in answerScripts)
            {
                if (answerBtn.gameObject.activeSelf)
                {
                    answerBtn.SpeechInput_SetUpKeyWord(shouldRegister);
                }
            }
        }
        
        /// <summary>
        /// Only the background colour changes; each style picks one colour from
        /// quizModel.answerStyle.
        /// </summary>
        private void SetAnswerStyle(QuizBoxAnswerMesh answerObj, QuizAnswerStyle newStyle)
        {
            switch (newStyle)
            {
                case QuizAnswerStyle.idle:
                    answerObj.SetBackgroundColor(quizModel.answerStyle.textBackgroundColor);
                    break;
                case QuizAnswerStyle.active:
                    answerObj.SetBackgroundColor(quizModel.answerStyle.activeBackgroundColor);
                    break;
                case QuizAnswerStyle.right:
                    answerObj.SetBackgroundColor(quizModel.answerStyle.rightBackgroundColor);
                    break;
                case QuizAnswerStyle.wrong:
                    answerObj.SetBackgroundColor(quizModel.answerStyle.wrongBackgroundColor);
                    break;
            }
        }
        
        public void SetAnswerActive(int index)
        {
            SetAnswerStyle(answerScripts[index], QuizAnswerStyle.active);
        }

        public void SetAnswerResult(int index, bool isCorrect)
        {
            if (isCorrect)
            {
                SetAnswerStyle(answerScripts[index], QuizAnswerStyle.right);
            }
            else
            {
                SetAnswerStyle(answerScripts[index], QuizAnswerStyle.wrong);
            }
        }

        public void SetAnswerInteractable(int index, bool interactable)
        {
            answerScripts[index].SetInteractable(interactable);
        }

        public void SetAllAnswerNoInteract()
        {
            foreach (QuizBoxAnswerMesh answer in answerScripts)
            {
                answer.SetInteractable(false);
            }
        }

        public AudioContentModel GetAnswerAudioContentModel(int index)
        {
            return answerList[index].audioContent;
        }

        /// <summary>
        /// Correctness is read through the display-order list, so a shuffled layout still reports
        /// the right answer.
        /// </summary>
        private void OnAnswered(int index)
        {
            OnUserAnsweredEvent?.Invoke(index, answerList[index].isCorrect);
        }

        private enum QuizAnswerStyle
        {
            idle,
            active,
            right,
            wrong
        }
    }
}
