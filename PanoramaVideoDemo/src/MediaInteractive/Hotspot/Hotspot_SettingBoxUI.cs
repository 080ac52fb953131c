namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    using System.Collections.Generic;
    using MEC;
    using Model;
    using UserSetting;
    using UnityEngine;

    /// <summary>
    ///     Hotspot_SettingBoxUI: UI hotspot element that can show preset user settings.
    ///     Main Element: UI
    /// </summary>
    public class Hotspot_SettingBoxUI : HotspotElementUIBase
    {
        [Header("Hotspot_SettingBoxUI")]
        [SerializeField]
        private UserSettingPanel settingPanelPrefab;
        private UserSettingPanel settingPanelInstance;
        private SettingPanelDataModel settingDataModel;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            // Requires the "SettingModel" entry; a missing key throws.
            object target = additionalData["SettingModel"];
            settingDataModel = AppUtility.JObjectToObject<SettingPanelDataModel>(target);
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            //--- setting Object ---
            if (settingPanelInstance == null)
            {
                Load_Step_Immediate_LoadSettingPanel();
            }

            settingPanelInstance.SetSettingPanelData(settingDataModel);
            settingPanelInstance.closeButton.gameObject.SetActive(!model.hideCloseButton);
        }

        protected void Load_Step_Immediate_LoadSettingPanel()
        {
            settingPanelInstance = Instantiate(settingPanelPrefab, transform, false);
            settingPanelInstance.closeButton.onClick.AddListener(OnFeatureClose);
            var targetRectTrans = settingPanelInstance.GetComponent<RectTransform>();
            targetRectTrans.localPosition = Vector3.zero;
            if (contentSwitcher != null)
            {
                contentSwitcher.SetContentBox(targetRectTrans);
                contentSwitcher.Switch(false, true);
            }
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            // Reloads on show: a panel never shown yet has not run its Awake (it was made under
            // the inactive element), so a hide must not reload it.
            if (show)
            {
                settingPanelInstance.ReloadContent();
            }
        }
    }
}
