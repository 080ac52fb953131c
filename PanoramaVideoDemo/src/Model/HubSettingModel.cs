/*
 * Per-hub options saved through SavableData under a fixed file name in Unity's persistent data
 * folder. CreateDefault builds a ready-to-use instance from AppFeatureOption defaults, and
 * ToString reports a few of the fields for logs.
 */
using Newtonsoft.Json;
using PanoramaVideoDemo.Model.UserData;
using PanoramaVideoDemo.Service;
using System.IO;
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    public class HubSettingModel : SavableData<HubSettingModel>
    {
        public string cardboardProfile;

        public bool debugMode;

        public bool disableStartAnimation;

        public int gazeClickDelayMS;

        public int appResetTimerMS;

        public float videoFastSkipTimeMS;

        //Serial port input
        public bool enableSerialInput;

        //Delete in catalog UI
        public bool showDelete;

        public bool showWatermark;

        public string dataPolicy;

        public string cookieNotice;

        public string imprint;

        public string analyticID;

        public UserSettingData defaultUserSettingData;

        public override string filePath
        {
            get
            {
                // The path is rebuilt on every read from persistentDataPath joined with
                // HubSetting.json, so it follows the running device's data folder.
                return Path.Combine(Application.persistentDataPath, "HubSetting.json");
            }
        }

        public static HubSettingModel CreateDefault()
        {
            // Text fields start as empty strings rather than null. enableSerialInput keeps its
            // false default because the initializer leaves it out.
            HubSettingModel hubSettingReturn = new HubSettingModel()
            {
                debugMode = false,
                disableStartAnimation = false,
                gazeClickDelayMS = AppFeatureOption.DefaultBehaviourOptions.DEFAULT_INPUT_GAZE_DELAYCLICK_MS,
                appResetTimerMS = AppFeatureOption.DefaultBehaviourOptions.DEFAULT_EXHIBITION_RESET_TIMER_MS,
                videoFastSkipTimeMS = AppFeatureOption.DefaultBehaviourOptions.DEFAULT_VIDEOHOTSPOT_SKIP_TIME_MS,
                showDelete = true,
                showWatermark = false,
                dataPolicy = string.Empty,
                cookieNotice = string.Empty,
                imprint = string.Empty,
                cardboardProfile = string.Empty,
                analyticID = string.Empty,
                defaultUserSettingData = new UserSettingData(),
            };
            // Runs after the initializer has created the nested object and fills it with that
            // object's own defaults.
            hubSettingReturn.defaultUserSettingData.SetToDefault();

            return hubSettingReturn;
        }

        public override string ToString()
        {
            // Shows only three fields; the others are left out of log output.
            return string.Format("disableStartAnimation={0}, showDelete={1}, gazeClickDelayMS={2}",
                disableStartAnimation, showDelete, gazeClickDelayMS);
        }
    }
}
