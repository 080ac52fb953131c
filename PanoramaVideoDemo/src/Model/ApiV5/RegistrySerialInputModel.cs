/*
 * Request and response shapes for registering devices with a self-service key. The factory
 * replaces null arguments with empty strings. The response reports how many devices were inserted
 * and whether the call succeeded.
 */
namespace PanoramaVideoDemo.Model.ApiV5
{
    /// <summary>
    /// device code of device, and self service key
    /// </summary>
    public class RegistrySerialInputRequestModel
    {
        public string devices { set; get; }
        public string selfServiceKey { set; get; }

        /// <summary>
        /// Both arguments default to empty, and explicit nulls are turned into empty strings. The
        /// resulting model therefore always holds non-null values.
        /// </summary>
        public static RegistrySerialInputRequestModel CreateRequestModel(string _deviceCode = "", string _serialCode = "")
        {
            if (_deviceCode == null)
            {
                _deviceCode = string.Empty;
            }

            if (_serialCode == null)
            {
                _serialCode = string.Empty;
            }


            var model = new RegistrySerialInputRequestModel()
            {
                devices = _deviceCode,
                selfServiceKey = _serialCode,
            };

            return model;
        }
    }

    public class RegistrySerialInputResponseModel
    {
        /// <summary>
        /// inserted device count
        /// </summary>
        public int insertCount { set; get; }
        
        /// <summary>
        /// if server acknowleged
        /// </summary>
        public bool success { set; get; }
        
    }
}
