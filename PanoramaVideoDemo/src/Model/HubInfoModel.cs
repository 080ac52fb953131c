/*
 * Names a hub and its settings. ToString reads apiSetting.apiUrl, so apiSetting must be assigned
 * before ToString is called.
 */
using PanoramaVideoDemo.Service;
using UnityEngine;

namespace PanoramaVideoDemo.Model
{
    public class HubInfoModel
    {
        public string hubName { get; set; }

        public string iconUrl { get; set; }

        public AppSettingModel apiSetting { get; set; }

        public override string ToString()
        {
            return this.hubName + " url=" + this.apiSetting.apiUrl;
        }
    }
}
