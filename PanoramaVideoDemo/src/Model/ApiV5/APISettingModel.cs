/*
 * Holds settings parsed from API JSON and turns them into a HubSettingModel. Newtonsoft fills the
 * public fields. CreateHubSettingModel then copies them onto a default hub setting, and a few
 * values go into its default user setting data.
 */
using System.ComponentModel;
using PanoramaVideoDemo.Service;
using Newtonsoft.Json;

namespace PanoramaVideoDemo.Model.ApiV5
{
    public class APISettingModel
    {
        public string cardboardProfile;
        public bool enableAnalytics;
        public int gazeTime;
        /// <summary>
        /// With Populate, a JSON document that leaves out resetTimer gets the default exhibition
        /// reset constant instead of zero. A value the JSON does supply is kept as sent.
        /// </summary>
        [DefaultValue(AppFeatureOption.DefaultBehaviourOptions.DEFAULT_EXHIBITION_RESET_TIMER_MS),
            JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public int resetTimer;
        public float skipTime;
        public bool enableSerialInput;
        public bool enableWatermark;
        public string googleAnalyticsID;
        public bool optionAutoDownload;
        public bool optionShowDelete;
        public bool optionDefaultStereoView;
        public bool enableController;
        public bool enableStreaming;

        public bool disableStartAnimation;

        public int startScene;

        public string showProjectLibraryButton;

        public string dataPolicyString;
        public string cookieNoticeString;
        public string imprintString;

        /// <summary>
        /// Starts from HubSettingModel.CreateDefault, so any hub field not set below keeps its
        /// default. debugMode is always forced off whatever the API sent. Numeric values such as
        /// resetTimer, gazeTime and skipTime are copied without any unit conversion.
        /// </summary>
        public HubSettingModel CreateHubSettingModel()
        {
            var settings = HubSettingModel.CreateDefault();
            settings.cardboardProfile = cardboardProfile;
            settings.debugMode = false;
            settings.disableStartAnimation = disableStartAnimation;
            settings.appResetTimerMS = resetTimer;
            settings.showDelete = optionShowDelete;
            settings.gazeClickDelayMS = gazeTime;
            settings.videoFastSkipTimeMS = skipTime;
            settings.enableSerialInput = enableSerialInput;
            settings.showWatermark = enableWatermark;
            // legal texts
            settings.dataPolicy = dataPolicyString;
            settings.cookieNotice = cookieNoticeString;
            settings.imprint = imprintString;
            // analytics
            settings.analyticID = googleAnalyticsID;
            
            // These flags seed the per-user defaults rather than hub-wide options. They are only
            // initial states the user settings start from.
            settings.defaultUserSettingData.enableController = enableController;
            settings.defaultUserSettingData.enableAnalytic = enableAnalytics;
            settings.defaultUserSettingData.enableStreaming = enableStreaming;
            settings.defaultUserSettingData.enableDownloadAllMediaAtStart = optionAutoDownload;
            settings.defaultUserSettingData.vrModeEnableAtStart = optionDefaultStereoView;
            
            // NOTE: temporarily only this much is supported
            settings.defaultUserSettingData.streamingQuality = MediaQualityType.resFullHD;

            return settings;
        }
    }
}
