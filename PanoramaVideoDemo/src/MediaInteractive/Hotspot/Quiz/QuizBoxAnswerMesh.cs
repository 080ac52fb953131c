/*
 * Shows one quiz answer as a mesh that responds to ray input and, optionally, to a spoken keyword.
 * Ray hover tints the background, and a confirm or a matching spoken phrase invokes the callback
 * with the answer's index. In speech mode the collider stays disabled, and SetInteractable only
 * decides whether speech results are accepted.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz
{
    using GalvaRio.CustomInput;
    using GalvaRio.ProceduralMesh;
    using Service;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    ///     QuizBoxAnswerMesh: Script for showing Interactive Mesh based Answer in Quiz
    /// </summary>
    public class QuizBoxAnswerMesh : MonoBehaviour
    {
        /// <summary>
        /// The rounded quad mesh is rebuilt whenever its size changes.
        /// </summary>
        [SerializeField] private RoundCornerQuad answerBackgroundMesh;

        [SerializeField] private BoxCollider answerInputCollider;
        [SerializeField] private RayInputReaction answerInputReaction;

        [SerializeField] private TextMeshPro answerText;
        [SerializeField] private RendererController answerBackground;

        //--- Runtime ---
        private int index;
        private string answerString;
        private bool enableSpeechInput;
        private bool receiveVoiceCallBack;
        /// <summary>
        /// Holds only one callback at a time.
        /// </summary>
        private event System.Action<int> clickedEvent; 

        private void Awake()
        {
            // Awake runs once per instance, so an instance reused from the pool does not add these
            // listeners a second time.
            answerInputReaction.onConfirmEvent.AddListener(AnswerClicked);
            answerInputReaction.onRayInEvent.AddListener(RayIn);
            answerInputReaction.onRayOutEvent.AddListener(RayOut);
        }

        #region Hover_Handling

        private void RayIn()
        {
            answerBackground.SetNewColorTint(DefaultMediaAssetContainer.colorLightAccent);
        }

        private void RayOut()
        {
            answerBackground.SetNewColorTint(Color.white);
        }

        #endregion

        #region Setup_Answer_Content

        public void InitAnswer(string _answerStr, int _id, bool _enableSpeechInput, System.Action<int> clickedCallback)
        {
            answerString = _answerStr;
            answerText.text = _answerStr;
            index = _id;
            enableSpeechInput = _enableSpeechInput;
            // Replaces any earlier callback, so a reused instance calls only the latest one.
            clickedEvent = clickedCallback;
        }

        /// <summary>
        /// Registration uses the current answerString, so the keyword must be unregistered before
        /// InitAnswer changes the text.
        /// </summary>
        public void SpeechInput_SetUpKeyWord(bool shouldRegister)
        {
            if (shouldRegister)
            {
                SpeechRecognitionService.AddKeywordEvent(answerString, AnswerSaid);
            }
            else
            {
                SpeechRecognitionService.RemoveKeywordEvent(answerString, AnswerSaid);
            }
        }

        public void SetTextColor(Color newTextColor)
        {
            answerText.color = newTextColor;
        }

        public void SetBackgroundColor(Color imageNewColor)
        {
            answerBackground.SetColor(imageNewColor);
        }

        /// <summary>
        /// Gives the text rect the same size as the quad so that the text fits the background.
        /// </summary>
        public void SetBackgroundSize(Vector2 newSize)
        {
            answerBackgroundMesh.quadSize = newSize;
            answerBackgroundMesh.UpdateMesh();
            answerText.rectTransform.sizeDelta = newSize;
        }

        public void SetTextSize(float fontSize)
        {
            answerText.fontSize = fontSize;
        }

        #endregion

        #region Interactable

        /// <summary>
        /// In speech mode the collider is always disabled and the flag only accepts or ignores
        /// speech. Otherwise the flag turns the collider on or off and speech stays ignored.
        /// </summary>
        public void SetInteractable(bool enableInteract)
        {
            if (enableSpeechInput)
            {
                answerInputCollider.enabled = false;
                receiveVoiceCallBack = enableInteract;
            }
            else
            {
                answerInputCollider.enabled = enableInteract;
                if (receiveVoiceCallBack)
                {
                    receiveVoiceCallBack = false;
                }
            }
        }

        private void AnswerClicked()
        {
            clickedEvent?.Invoke(index);
        }

        private void AnswerSaid(string said)
        {
            // The spoken text must equal the answer string exactly, using the ordinal,
            // case-sensitive string Equals.
            if (receiveVoiceCallBack && said.Equals(answerString))
            {
                AnswerClicked();
            }
        }

        #endregion
    }
}
