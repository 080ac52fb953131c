/*
 * Screen-space counterpart of the mesh quiz. It fills a Text and Image question area and a grid of
 * QuizBoxUIAnswer buttons from a quiz model, shuffling the answer order when asked. The
 * GridLayoutGroup positions the buttons; this view only sets the cell size and copies it to each
 * collider. Clicks come back through OnAnswered, which reads correctness from the display-order
 * answerList and raises OnUserAnsweredEvent. Every answer style uses an image source when its id
 * is positive and a flat colour otherwise. closeButton and the base reset come from BaseBoxUIView.
 */
using System;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.Network;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz
{
    public class QuizBoxUIView : BaseBoxUIView
    {
        #region Variables
        [Header("Hotspot Quiz UI")]
        [SerializeField]
        private Text questionText;
        [SerializeField]
        private Image questionTextBackground;
        [SerializeField]
        private RectTransform questionContainer;
        [SerializeField]
        private GridLayoutGroup answerGridLayoutGroup;
        [SerializeField] 
        private List<QuizBoxUIAnswer> answerScripts;
        [SerializeField]
        private CanvasGroup answerCanvasGroup;

        /// <summary>
        /// Rebuilt by each InitQuiz and null until the first one, so OnAnswered and the style
        /// setters need InitQuiz to have run.
        /// </summary>
        private List<HotspotData_Quiz.AnswerContent> answerList;
        private List<String> answerTextList;
        
        public HotspotData_Quiz quizModel { get; private set; }
        #endregion

        public event Action<int, bool> OnUserAnsweredEvent;

        /// <summary>
        /// Besides dropping subscribers, it re-enables the answer group and clears the question
        /// sprite, so a recycled box does not show the previous quiz's image.
        /// </summary>
        public override void ResetValue()
        {
            base.ResetValue();
            OnUserAnsweredEvent = null;

            answerCanvasGroup.interactable = true;
            questionTextBackground.sprite = null;
        }
        
        public void InitQuiz(HotspotData_Quiz hotspotQuizModel, Vector2 questionSize, Vector2 answerCellSize)
        {
            this.quizModel = hotspotQuizModel;
            this.questionText.text = quizModel.questionText.text;
            this.questionText.color = quizModel.questionText.textColor;
            // The model's text size is used as it is, unlike the mesh view, which divides it by
            // 20.
            this.questionText.fontSize = quizModel.questionText.textSize;
            this.questionContainer.sizeDelta = questionSize;
            // Only a tint; SetQuestionBackground later replaces it with white when a sprite is
            // assigned.
            this.questionTextBackground.color = quizModel.questionText.textBackgroundColor;
            
            // The grid lays out the buttons, so no positions are computed here.
            this.answerGridLayoutGroup.cellSize = answerCellSize;

            int answerIndex = 0;
            // A separate list, so shuffling leaves the model's order untouched.
            answerList = new List<HotspotData_Quiz.AnswerContent>(quizModel.answers);
            answerTextList = new List<string>(quizModel.answers.Count);
            if (hotspotQuizModel.shuffleAnswers)
            {
                answerList.RandomizeList();
            }
            foreach (HotspotData_Quiz.AnswerContent answer in answerList)
            {
                answerScripts[answerIndex].gameObject.SetActive(true);
                // Each button receives its display index, and OnAnswered maps it back through
                // answerList.
                answerScripts[answerIndex].InitAnswer(answer.text, answerIndex, OnAnswered);
                SetAnswerStyle(answerScripts[answerIndex], QuizAnswerStyle.idle);
                answerScripts[answerIndex].SetTextColor(quizModel.answerStyle.textColor);
                answerScripts[answerIndex].SetTextSize(quizModel.answerStyle.textSize);
                // The collider matches the cell so the clickable area equals the visible cell; the
                // Vector2 turns into a Vector3 with z = 0.
                answerScripts[answerIndex].SetAnswerSize_Collider(answerGridLayoutGroup.cellSize);
                answerTextList.Add(answer.text);
                answerIndex++;
            }

            // Hides buttons that a previous quiz with more answers left active.
            for (int i = answerIndex; i < answerScripts.Count; i++)
            {
                answerScripts[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Along with every answer, it re-enables the answer canvas group and the close button.
        /// </summary>
        public void ResetAllAnswer()
        {
            SetCanvasInteractable(true);
            SetCloseButtonInteractable(true);
            foreach (QuizBoxUIAnswer answerScript in answerScripts)
            {
                SetAnswerStyle(answerScript, QuizAnswerStyle.idle);
                // Re-enabling also re-adds each answer's speech keyword through
                // QuizBoxUIAnswer.SetInteractable.
                answerScript.SetInteractable(true);
            }
        }

        /// <summary>
        /// Gates every button in the group at once, leaving each button's own interactable flag
        /// unchanged.
        /// </summary>
        public void SetCanvasInteractable(bool shouldInteractable)
        {
            answerCanvasGroup.interactable = shouldInteractable;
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
            foreach (QuizBoxUIAnswer answer in answerScripts)
            {
                answer.SetInteractable(false);
            }
        }

        public void SetQuestionBackground(Sprite targetSpr)
        {
            questionTextBackground.sprite = targetSpr;
            // A white tint shows the sprite in its own colours instead of the background colour
            // set by InitQuiz.
            questionTextBackground.color = Color.white;
            questionTextBackground.preserveAspect = true;
        }

        public void SetCloseButtonInteractable(bool closeable)
        {
            closeButton.interactable = closeable;
        }
        
        /// <summary>
        /// For each style, a positive image id starts an asynchronous image load and a zero or
        /// negative id sets the flat colour straight away; with a load, the button keeps its
        /// current look until the sprite arrives.
        /// </summary>
        private void SetAnswerStyle(QuizBoxUIAnswer answerObj, QuizAnswerStyle newStyle)
        {
            switch (newStyle)
            {
                case QuizAnswerStyle.idle:
                    if (quizModel.answerStyle.defaultImageSourceId > 0)
                    {
                        answerObj.LoadImage(quizModel.answerStyle.defaultImageSourceId);
                    }
                    else
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.textBackgroundColor);
                    }
                    break;
                case QuizAnswerStyle.active:
                    if (quizModel.answerStyle.activeImageSourceId > 0)
                    {
                        answerObj.LoadImage(quizModel.answerStyle.activeImageSourceId);
                    }
                    else
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.activeBackgroundColor);
                    }
                    break;
                case QuizAnswerStyle.right:
                    if (quizModel.answerStyle.rightImageSourceId > 0)
                    {
                        answerObj.LoadImage(quizModel.answerStyle.rightImageSourceId);
                    }
                    else
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.rightBackgroundColor);
                    }
                    break;
                case QuizAnswerStyle.wrong:
                    if (quizModel.answerStyle.wrongImageSourceId > 0)
                    {
                        answerObj.LoadImage(quizModel.answerStyle.wrongImageSourceId);
                    }
                    else
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.wrongBackgroundColor);
                    }
                    break;
            }
        }

        private void OnAnswered(int index)
        {
            // Correctness is looked up by display index, so shuffling does not mix up the result.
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
