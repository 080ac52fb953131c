/*
 * Collects the attributes of every hotspot kind (text, media, quiz, menu, settings and 3D model)
 * in one JSON-filled object. OnDeserialized derives startTimeMS from the seconds value. Three
 * factory methods each read their own subset to build quiz data, menu data or settings panel data.
 */
using PanoramaVideoDemo.UI;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.Hotspot;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiSceneHotspotAttributeModel
    {
        public string colorTheme { get; set; }
        public bool pauseVideo { get; set; }
        public int targetMediaId { get; set; }
        /// <summary>
        /// Seconds; OnDeserialized converts it to startTimeMS.
        /// </summary>
        public float startTime { get; set; }
        
        [JsonIgnore]
        public int startTimeMS { get; set; }

        //for text
        public string title { get; set; }
        public string content { get; set; }

        //for audio video
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int audioUrl { get; set; }

        /// <summary>
        /// An integer id; a JSON null is skipped, so the value stays 0 instead of failing to
        /// convert to int.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int videoUrl { get; set; }

        //for image
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int imgUrl { get; set; }

        //===========================
        public bool audioLoop { get; set; }
        /// <summary>
        /// Populate with DefaultValue(100) makes a missing volume read as 100, not 0.
        /// </summary>
        [DefaultValue(100)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int volume { get; set; }
        public int sizeValue { get; set; }

        public bool dontSpatialize { get; set; }
        public bool closeAfterPlay { get; set; }
        public bool showControls { get; set; }

        //useWebView
        public string url { get; set; }

        public string hotspotBackgroundColor { get; set; }

        ////useQuestion
        public string questionBackgroundColor { get; set; }

        public string questionText { get; set; }
        public int questionTextSize { get; set; }
        public int questionBoxSize { get; set; }

        public string questionTextColor { get; set; }

        public string answerBackgroundDefaultColor { get; set; }
        public string answerBackgroundActiveColor { get; set; }
        public string answerBackgroundRightColor { get; set; }
        public string answerBackgroundWrongColor { get; set; }
        public string layout { get; set; }

        public int answerTextSize { get; set; }

        public string answerTextColor { get; set; }

        public int answerBoxSize { get; set; }

        public int resolveTime { get; set; }

        public int showResultTime { get; set; }

        public bool shuffleAnswers { get; set; }

        public bool speechrecognition { get; set; }
        public string speechLanguage { get; set; }

        public ApiHotspotModel_QuizAnswer[] answers { get; set; }

        public ApiHotspotModel_QuizSceneMediaLink mediaLinkRight { get; set; }
        public ApiHotspotModel_QuizSceneMediaLink mediaLinkWrong { get; set; }

        //menu
        public ApiSceneHotspotMenuElementModel[] elements { get; set; }
        public string template { get; set; }
        public bool randomOrder { get; set; }
        public bool hideItemsAfterPlay { get; set; }
        public int maxItems { get; set; }
        public int endActionOverride { get; set; }

        //settings
        public bool showController { get; set; }
        public bool showDownloadAll { get; set; }
        public bool showGoogleAnalytic { get; set; }
        public bool showStreaming { get; set; }
        public bool showDataPolicy { get; set; }
        public bool showCookieNotice { get; set; }
        public bool showImprint { get; set; }

        //3d model
        public string customType { get; set; }
        public int threeDModelContentId { get; set; }
        public float scaleFactor { get; set; }
        public string meshRotation { get; set; }
        public string meshPosition { get; set; }

        /// <summary>
        /// Runs after Newtonsoft has filled the properties.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // The cast truncates: 1.25 s gives 1250, and fractions of a millisecond are cut off.
            startTimeMS = (int)(startTime * 1000f);
        }

        /// <summary>
        /// Copies the quiz fields into a HotspotData_Quiz, parsing each color string with
        /// GalvaRioUtility.ParseHtmlString. The resolve and result times are passed through as
        /// milliseconds. Only answer text and correctness are copied; answer audio, volume and the
        /// right/wrong media links are not read here. answers must be non-null.
        /// </summary>
        public HotspotData_Quiz CreateQuizHotspotData()
        {
            var hotspotModel = new HotspotData_Quiz();

            hotspotModel.speechRecognition = this.speechrecognition;
            hotspotModel.speechLanguage = this.speechLanguage;
            // Layout is fixed to horizontal; the layout string is not read.
            hotspotModel.layout = PanoramaVideoDemo.UI.UILayoutMode.Horizontal;
            hotspotModel.resolveTimeMs = this.resolveTime;
            hotspotModel.showResultTimeMs = this.showResultTime;

            hotspotModel.shuffleAnswers = this.shuffleAnswers;

            hotspotModel.questionText.text = this.questionText;
            hotspotModel.questionText.textColor = GalvaRioUtility.ParseHtmlString(this.questionTextColor);
            hotspotModel.questionText.textFieldWidth = this.questionBoxSize;
            hotspotModel.questionText.textSize = this.questionTextSize;
            hotspotModel.questionText.textBackgroundColor = GalvaRioUtility.ParseHtmlString(this.questionBackgroundColor);

            hotspotModel.answerStyle.textColor = GalvaRioUtility.ParseHtmlString(this.answerTextColor);
            hotspotModel.answerStyle.textSize = this.answerTextSize;
            hotspotModel.answerStyle.textFieldWidth = this.answerBoxSize;
            hotspotModel.answerStyle.activeBackgroundColor = GalvaRioUtility.ParseHtmlString(this.answerBackgroundActiveColor);
            hotspotModel.answerStyle.textBackgroundColor = GalvaRioUtility.ParseHtmlString(this.answerBackgroundDefaultColor);
            hotspotModel.answerStyle.rightBackgroundColor = GalvaRioUtility.ParseHtmlString(this.answerBackgroundRightColor);
            hotspotModel.answerStyle.wrongBackgroundColor = GalvaRioUtility.ParseHtmlString(this.answerBackgroundWrongColor);

            // Answers keep their API order; shuffleAnswers is only passed on.
            for (int i = 0; i < answers.Length; i++)
            {
                var answer = new HotspotData_Quiz.AnswerContent();
                answer.text = answers[i].text;
                answer.isCorrect = answers[i].correct;
                hotspotModel.answers.Add(answer);
            }
            return hotspotModel;
        }

        /// <summary>
        /// One menu item per API element, in order. endActionOverride goes through the jump-action
        /// conversion, so 0 gives no command, -1 back, and any other value a forward jump.
        /// </summary>
        public SceneMenuDataModel CreateMenuDataModel()
        {
            var menuElements = new MenuElementItemDataModel[elements.Length];
            for (int i = 0; i < menuElements.Length; i++)
            {
                menuElements[i] = elements[i].CreateMenuElement();
            }
            return new SceneMenuDataModel(menuElements, template, randomOrder, maxItems, hideItemsAfterPlay, ApiModelUtility.ApiSceneJumpActionIntToCmdModel(endActionOverride));
        }

        /// <summary>
        /// Each show flag maps one to one onto the settings panel's option or button flag.
        /// </summary>
        public SettingPanelDataModel CreateSettingPanelData()
        {
            return new SettingPanelDataModel() {
                showOptionEnableController = showController,
                showOptionEnableDownloadAll = showDownloadAll,
                showOptionEnableAnalytic = showGoogleAnalytic,
                showOptionEnableStreaming = showStreaming,
                showButtonDataPolicy = showDataPolicy,
                showButtonCookieNotice = showCookieNotice,
                showButtonImprint = showImprint,
            };
        }
    }
}
