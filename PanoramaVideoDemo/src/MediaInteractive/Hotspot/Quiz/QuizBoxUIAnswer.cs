/*
 * Runs one UI answer button that can be chosen either by a click or by saying its text. Awake
 * wires the button to AnswerClicked, and InitAnswer stores the text, the index and a single
 * callback. A click and a matching speech keyword both end in that callback with the stored index.
 * SetInteractable switches the collider, the button and the keyword registration together.
 * LoadImage fetches a sprite asynchronously to replace the flat background colour.
 */
using System;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz
{
    public class QuizBoxUIAnswer : MonoBehaviour
    {
        [SerializeField]
        private Button answerButton;
        [SerializeField]
        private BoxCollider answerButtonCollider;
        [SerializeField]
        private Text answerText;
        [SerializeField]
        private Image answerImage;
        private int index;
        private string answerString;
        private event Action<int> clickedEvent;
        
        private void Awake()
        {
            // Registered once in Awake, so calling InitAnswer again does not add more click
            // listeners.
            answerButton.onClick.AddListener(AnswerClicked);
        }

        public void InitAnswer(String _answerStr, int _id, Action<int> clickedCallback)
        {
            answerString = _answerStr;
            answerText.text = _answerStr;
            index = _id;
            // Replaces any earlier callback, so a reused instance calls only the latest one.
            clickedEvent = clickedCallback;
        }

        public void SetTextColor(Color newTextColor)
        {
            answerText.color = newTextColor;
        }

        public void SetImageColor(Color imageNewColor)
        {
            answerImage.color = imageNewColor;
        }

        public void SetTextSize(int fontSize)
        {
            answerText.fontSize = fontSize;
        }

        /// <summary>
        /// Keeps the collider, the Button and the speech keyword for answerString in step, so the
        /// answer cannot be picked by any means while it is disabled.
        /// </summary>
        public void SetInteractable(bool enableInteract)
        {
            answerButtonCollider.enabled = enableInteract;
            answerButton.interactable = enableInteract;
            if (enableInteract)
            {
                SpeechRecognitionService.AddKeywordEvent(answerString, AnswerSaid);
            }
            else
            {
                SpeechRecognitionService.RemoveKeywordEvent(answerString, AnswerSaid);
            }
        }

        public void SetAnswerSize_Collider(Vector2 newSize)
        {
            answerButtonCollider.size = newSize;
        }

        public void LoadImage(int sourceId)
        {
            // Uses the raw-quality main URL of the source; the sprite is applied only when the
            // cache manager calls back.
            MediaSourceUrlStruct targetMediaSourceUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(sourceId, MediaQualityType.raw);
            GalvaRio.Network.CacheManager.RetrieveUnityObjAsync<Sprite>(targetMediaSourceUrl, targetMediaSourceUrl.fileName,
                MIManager.instance, LoadImage_SetSprite, null);
        }
        
        private void LoadImage_SetSprite(Sprite spr)
        {
            answerImage.sprite = spr;
            // A white tint shows the sprite in its own colours, replacing any colour set through
            // SetImageColor; preserveAspect stops it from stretching.
            answerImage.color = Color.white;
            answerImage.preserveAspect = true;
        }
        
        private void Start()
        {
            
        }

        private void AnswerClicked()
        {
            clickedEvent?.Invoke(index);
        }

        private void AnswerSaid(string said)
        {
            // Needs exact, case-sensitive equality with the answer text before it counts as a
            // choice.
            if (said.Equals(answerString))
            {
                AnswerClicked();
            }
        }
    }    
}
