/*
 * Request and response models for device registration. CreateRequestModel fills a request from the
 * shared device info. The response holds a device code, display texts, settings and a list of
 * hubs. Each hub converts into a HubInfoModel, whose app setting is built from the hub's nested
 * API setting.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class RegistryRequestModel
    {
        public string deviceCode { set; get; }
        public string platform { set; get; }
        public string hardware { set; get; }
        public string appVersion { set; get; }

        /// <summary>
        /// A null device code becomes an empty string, so the request never carries null. Platform,
        /// hardware and version are read from DataContainer.instance.appDeviceInfo at call time.
        /// </summary>
        public static RegistryRequestModel CreateRequestModel(string _deviceCode = "")
        {
            if (_deviceCode == null)
            {
                _deviceCode = string.Empty;
            }

            var _appDeviceInfo = DataContainer.instance.appDeviceInfo;

            var model = new RegistryRequestModel()
            {
                deviceCode = _deviceCode,
                platform = _appDeviceInfo.GetUserReadablePlatform(),
                hardware = _appDeviceInfo.GetFullString(),
                appVersion = _appDeviceInfo.appVersion,
            };

            return model;
        }
    }

    public class RegistryResponseModel
    {
        public string deviceCode { set; get; }

        // multi hub related text
        public string multiHubText1 { set; get; }
        public string multiHubText2 { set; get; }
        public string multiHubPlaceholderText { set; get; }

        // no text specified
        public APISettingModel settings { set; get; }
        public RegistryHubModel[] hubs { set; get; }
    }

    public class RegistryHubModel
    {
        public string hubName { set; get; }
        public string iconUrl { set; get; }
        public RegistryHubSetting apiSetting { set; get; }

        /// <summary>
        /// Dereferences apiSetting directly, so a hub entry without it cannot be converted.
        /// </summary>
        public HubInfoModel CreateHubInfoModel()
        {
            // convert to
            var model = new HubInfoModel()
            {
                hubName = this.hubName,
                iconUrl = this.iconUrl,
                apiSetting = apiSetting.CreateAppSetting()
            };


            return model;
        }
    }

    public class RegistryHubSetting
    {
        public string apiUrl { set; get; }

        public bool enableMultiHub { set; get; }

        public bool exhibitionMode { set; get; }

        public bool showDelete { set; get; }

        public bool autoDownload { set; get; }

        public bool defaultEnableStereoView { set; get; }

        public bool debugMode { set; get; }

        /// <summary>
        /// Only apiUrl, enableMultiHub and exhibitionMode are copied into the new AppSettingModel.
        /// The other flags here stay on this object.
        /// </summary>
        public AppSettingModel CreateAppSetting()
        {
            var setting = new AppSettingModel()
            {
                apiUrl = apiUrl,
                enableMultiHub = enableMultiHub,
                exhibitionMode = exhibitionMode
            };

            return setting;
        }
    }
}
