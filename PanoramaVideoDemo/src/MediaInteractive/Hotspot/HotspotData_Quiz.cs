/*
 * Data model for a quiz hotspot: the question text and image, timing and shuffle options, speech
 * recognition settings, one shared style for all answers, and the list of answers. The nested
 * AnswerStyle and AnswerContent types describe how the answers look and which ones are correct.
 */
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class HotspotData_Quiz
    {
        /// <summary>
        /// Creates the question text, answer style and answer list up front, so they start non-null
        /// and an empty list means a quiz with no answers.
        /// </summary>
        public HotspotData_Quiz()
        {
            this.questionText = new TextContentModel();
            this.answerStyle = new AnswerStyle();
            this.answers = new List<AnswerContent>();
        }

        // Question
        public UILayoutMode layout { get; set; }
        public int resolveTimeMs { get; set; }
        public int showResultTimeMs { get; set; }
        public bool shuffleAnswers { get; set; }
        public bool speechRecognition { get; set; }
        public string speechLanguage { get; set; }
        public TextContentModel questionText { get; set; }
        public int questionImageSourceId { get; set; }

        // Answer
        public AnswerStyle answerStyle { get; set; }
        public List<AnswerContent> answers { get; set; }

        #region Answer
        /// <summary>
        /// Extends the text style with a background colour and an image id for each answer state:
        /// default, active, right and wrong.
        /// </summary>
        public class AnswerStyle : TextContentModel
        {
            public Color activeBackgroundColor { get; set; }
            public Color rightBackgroundColor { get; set; }
            public Color wrongBackgroundColor { get; set; }

            public int defaultImageSourceId { get; set; }
            public int activeImageSourceId { get; set; }
            public int rightImageSourceId { get; set; }
            public int wrongImageSourceId { get; set; }
        }

        public class AnswerContent
        {
            public string text { get; set; }
            /// <summary>
            /// More than one answer can be marked correct; nothing here limits how many.
            /// </summary>
            public bool isCorrect { get; set; }
            public AudioContentModel audioContent { get; set; }
        }
        #endregion
    }
}
