/*
 * A flat error report that pairs device details with error texts. The constructor copies device
 * name, OS and app version from the device info model. Everything else comes straight from its
 * arguments.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    public class ApiErrorReportModel
    {
        public string deviceCode;
        public string deviceName;
        public string deviceOS;
        public string appVersion;
        public string apiUrl;
        public int errorCode;
        public string userMsg;
        public string techMsg;
        public string stackTrace;

        /// <summary>
        /// deviceInfo must be non-null, because three of its fields are read.
        /// </summary>
        public ApiErrorReportModel(AppDeviceInfoModel deviceInfo, string _deviceCode, string _rootUrl, int _errorCode, string _userMsg, string _techMsg, string _stackTrace)
        {
            deviceCode = _deviceCode;
            deviceName = deviceInfo.deviceName;
            deviceOS = deviceInfo.deviceOS;
            appVersion = deviceInfo.appVersion;
            apiUrl = _rootUrl;

            errorCode = _errorCode;
            userMsg = _userMsg;
            techMsg = _techMsg;
            stackTrace = _stackTrace;
        }
    }
}
