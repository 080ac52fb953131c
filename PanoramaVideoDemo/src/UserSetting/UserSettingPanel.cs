/*
 * Settings panel that binds toggles, a stream quality dropdown and text buttons to the user
 * setting data in DataContainer. Awake wires events and builds a text overlay child for the
 * imprint, privacy and cookie texts. SetSettingPanelData picks the visible option groups and fills
 * the dropdown, then ReloadContent copies the stored values into the controls. Opening the quality
 * dropdown raises a blocking overlay that drops again when the list closes or a value is picked.
 */
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.CustomInput.Wrapper;
using GalvaRio.ExComponent;
using GalvaRio.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace PanoramaVideoDemo.UserSetting
{
    public class UserSettingPanel : MonoBehaviour
    {
        [Header("Panel")] 
        public Button closeButton;

        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private Image backgroundImage;

        [Header("Options")]
        [SerializeField] private GameObject controllerGroup;
        [SerializeField] private Toggle controllerToggle;
        [SerializeField] private GameObject googleAnalyticGroup;
        [SerializeField] private Toggle googleAnalyticToggle;
        [SerializeField] private GameObject streamingGoup;
        [SerializeField] private Toggle streamingToggle;
        [SerializeField] private GameObject streamQualityGroup;
        /// <summary>
        /// Confirming on this ray reaction is what opens the dropdown blocker; see Awake.
        /// </summary>
        [SerializeField] private RayInputReaction streamQualityRayReaction;
        [SerializeField] private Dropdown streamQualityDropdown;
        [SerializeField] private DropdownWrapper streamQualityDropdownWrapper;
        [SerializeField] private GameObject downloadAllGroup;
        [SerializeField] private Toggle downloadAllToggle;
        [SerializeField] private GameObject resetSettingGroup;
        [SerializeField] private Button resetSettingButton;
        [SerializeField] private GameObject imprintGroup;
        [SerializeField] private Button imprintButton;
        [SerializeField] private GameObject privacyPolicyGroup;
        [SerializeField] private Button privacyPolicyButton;
        [SerializeField] private GameObject cookieNoticeGroup;
        [SerializeField] private Button cookieNoticeButton;

        [Header("Dropdown Template")]
        [SerializeField] private Image dropdownBackgroundImage;
        [SerializeField] private Image dropdownBackgroundHighlightImage;
        [SerializeField] private Text dropdownText;

        [Header("Option Blocker")]
        [SerializeField] private GameObject blockOverlayGO;
        [SerializeField] private RayInputReaction blockPanelReaction;

        [Header("Text Overlay")]
        [SerializeField] private TextBoxScrollUIView textUIPrefab;

        /// <summary>
        /// Created once in Awake from textUIPrefab and reused by all three text buttons.
        /// </summary>
        private TextBoxScrollUIView textUIsIntance;

        /// <summary>
        /// Fetched only in the editor; elsewhere it stays null and RefreshInfo returns at once.
        /// </summary>
        private ObjectInfo objectInfo;

        /// <summary>
        /// This list and qualityOptionList are filled together, so dropdown index i shows the label
        /// for qualityOptionList[i]; that is how a dropdown value is turned back into a quality
        /// type.
        /// </summary>
        private List<Dropdown.OptionData> streamQualityDropdownOptionList = new List<Dropdown.OptionData>();
        private List<MediaQualityType> qualityOptionList = new List<MediaQualityType>();

        /// <summary>
        /// The quality dropdown is built by enumerating this dictionary.
        /// </summary>
        private Dictionary<MediaQualityType, string> readableQualityDict = new Dictionary<MediaQualityType, string>()
        {
            { MediaQualityType.res4k, "4K (UHD)" },
            { MediaQualityType.res3k, "3K" },
            { MediaQualityType.resFullHD, "1080P (FHD)" },
            { MediaQualityType.resHD, "720P (HD)" },
        };
        private SettingPanelDataModel settingPanelData;

        private void Awake()
        {
            streamQualityRayReaction.onConfirmEvent.AddListener(EnableDropDownBlocker);
            blockPanelReaction.onConfirmEvent.AddListener(DisableDropDownBlocker);

            // SetupTextUI reads rectTransform.sizeDelta, so the serialized rectTransform must be
            // assigned before Awake runs.
            SetupTextUI();
            SetupAppearance();

            imprintButton.onClick.AddListener(OpenImprint);
            privacyPolicyButton.onClick.AddListener(OpenPrivacyPolicy);
            cookieNoticeButton.onClick.AddListener(OpenCookieNotice);
            resetSettingButton.onClick.AddListener(ResetSetting);

            ApplyListener();
            // Limits RefreshInfo's debug output to editor runs.
            if (Application.isEditor)
            {
                objectInfo = GetComponent<ObjectInfo>();
            }
        }
        
        private void SetupAppearance()
        {
            backgroundImage.color = DefaultMediaAssetContainer.colorDarkShade;
            // Multiplying a Color by 1.1 scales all four channels, alpha included, giving a
            // slightly lighter shade of the background colour.
            dropdownBackgroundImage.color = DefaultMediaAssetContainer.colorDarkShade * 1.1f;
            dropdownBackgroundHighlightImage.color = DefaultMediaAssetContainer.colorDarkAccent;
        }

        private void SetupTextUI()
        {
            textUIsIntance = Instantiate(textUIPrefab, transform, false);

            var panelSize = rectTransform.sizeDelta;
            // The overlay copies the panel size truncated to whole units; for example, 400.7 by
            // 600.2 becomes 400 by 600.
            textUIsIntance.SetBoxSize((int)panelSize.x, (int)panelSize.y);

            textUIsIntance.SetBackgroundColor(DefaultMediaAssetContainer.colorDarkShade);

            textUIsIntance.SetTitleTextColor(Color.white);
            textUIsIntance.SetContentTextColor(Color.white);

            // Places the overlay 10 units along local -Z from the panel so it does not share the
            // plane of the panel's controls.
            textUIsIntance.transform.localPosition = new Vector3(0, 0, -10);

            // The overlay's own close request hides it through CloseTextOverlay; it starts hidden
            // until a text button opens it.
            textUIsIntance.CloseRequestEvent += CloseTextOverlay;
            textUIsIntance.gameObject.SetActive(false);
        }

        private void Start()
        {
            RefreshInfo();
        }

        /// <summary>
        /// Limit this panel to a certian height been given
        /// </summary>
        public void ApplySize(RectTransform sourceTransform)
        {
            // Falls back to this object's RectTransform when the serialized reference is not set.
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            // Only the height comes from the source; for example, a 500 by 300 panel with an 800
            // by 900 source becomes 500 by 900.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, sourceTransform.sizeDelta.y);

            // Keeps the overlay matching the panel after a height change; skipped when Awake has
            // not created it yet.
            if (textUIsIntance != null)
            {
                var panelSize = rectTransform.sizeDelta;
                textUIsIntance.SetBoxSize((int)panelSize.x, (int)panelSize.y);
            }
        }

        private void ApplyListener()
        {
            controllerToggle.onValueChanged.AddListener(ChangeSetting_Controller);
            googleAnalyticToggle.onValueChanged.AddListener(ChangeSetting_GoogleAnalytic);
            
            streamingToggle.onValueChanged.AddListener(ChangeSetting_Streaming);
            streamQualityDropdown.onValueChanged.AddListener(ChangeSetting_StreamQuality);
            downloadAllToggle.onValueChanged.AddListener(ChangeSetting_DownloadAllMedia);

            // Only the ModifiedDropdownUI subtype reports its list being shown or hidden, which
            // lets a list closed without a pick still lower the blocker.
            if (streamQualityDropdown is ModifiedDropdownUI modifiedStreamingQualityDropdown)
            {
                modifiedStreamingQualityDropdown.OnDropdownShowEvent += DropdownShowChanged;
            }
        }
        
        private void RemoveListener()
        {
            controllerToggle.onValueChanged.RemoveListener(ChangeSetting_Controller);
            googleAnalyticToggle.onValueChanged.RemoveListener(ChangeSetting_GoogleAnalytic);

            streamingToggle.onValueChanged.RemoveListener(ChangeSetting_Streaming);
            streamQualityDropdown.onValueChanged.RemoveListener(ChangeSetting_StreamQuality);
            downloadAllToggle.onValueChanged.RemoveListener(ChangeSetting_DownloadAllMedia);

            if (streamQualityDropdown is ModifiedDropdownUI modifiedStreamingQualityDropdown)
            {
                modifiedStreamingQualityDropdown.OnDropdownShowEvent -= DropdownShowChanged;
            }
        }

        /// <summary>
        /// Must run before ReloadContent, which looks up the stored quality in qualityOptionList.
        /// </summary>
        public void SetSettingPanelData(SettingPanelDataModel newData)
        {
            settingPanelData = newData;
            // The controller option appears only when the data asks for it and a controller device
            // type other than None is present.
            controllerGroup.SetActive(settingPanelData.showOptionEnableController && VRSystemManager.xrControllerDevice != XRControllerDeviceType.None);
            googleAnalyticGroup.SetActive(false);
            downloadAllGroup.SetActive(settingPanelData.showOptionEnableDownloadAll);
            imprintGroup.SetActive(settingPanelData.showButtonImprint);
            privacyPolicyGroup.SetActive(settingPanelData.showButtonDataPolicy);
            cookieNoticeGroup.SetActive(settingPanelData.showButtonCookieNotice);
            streamingGoup.SetActive(settingPanelData.showOptionEnableStreaming);

            // Both lists are cleared and refilled together so they stay index-aligned when this
            // runs more than once.
            streamQualityDropdownOptionList.Clear();
            qualityOptionList.Clear();
            foreach (var qualityOption in readableQualityDict.Keys)
            {
                streamQualityDropdownOptionList.Add(new Dropdown.OptionData(readableQualityDict[qualityOption]));
                qualityOptionList.Add(qualityOption);
            }
            streamQualityDropdown.options = streamQualityDropdownOptionList;
        }
        
        public void ReloadContent()
        {
            // Reload starts from a closed state, with the blocker, dropdown list and text overlay
            // hidden.
            DisableDropDownBlocker();
            CloseTextOverlay();

            // Listeners come off so that setting isOn and value below does not fire the
            // ChangeSetting handlers, which would write values back or open the download dialog.
            RemoveListener();
            controllerToggle.isOn = DataContainer.instance.userSettingData.enableController;
            streamingToggle.isOn = DataContainer.instance.userSettingData.enableStreaming;
            
            downloadAllToggle.isOn = DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart;
            // streamingToggle.isOn was just loaded, so the quality group follows the stored
            // streaming flag.
            streamQualityGroup.SetActive(streamingToggle.isOn);

            // A stored quality not in the list resets the dropdown to index 0 and saves that
            // choice explicitly, because the value-changed handler is detached at this point.
            if (qualityOptionList.Contains(DataContainer.instance.userSettingData.streamingQuality))
            {
                streamQualityDropdown.value = qualityOptionList.IndexOf(DataContainer.instance.userSettingData.streamingQuality);
            }
            else
            {
                streamQualityDropdown.value = 0;
                ChangeSetting_StreamQuality(0);
            }
            // Removing before adding keeps a single RefreshInfo subscription no matter how many
            // times the panel reloads.
            DataContainer.instance.userSettingData.OnSettingChangedEventInternal -= RefreshInfo;
            DataContainer.instance.userSettingData.OnSettingChangedEventInternal += RefreshInfo;

            ApplyListener();
            
            // Sets hubValueInited on the first reload; later reloads leave it true.
            if (!DataContainer.instance.userSettingData.hubValueInited)
            {
                DataContainer.instance.userSettingData.hubValueInited = true;
            }
        }

        private void EnableDropDownBlocker()
        {
            SetSettingBlocker(true);
        }

        /// <summary>
        /// Only the list closing matters here: it lowers the blocker.
        /// </summary>
        private void DropdownShowChanged(bool show)
        {
            if (!show)
            {
                DisableDropDownBlocker();
            }
        }
        
        private void DisableDropDownBlocker()
        {
            SetSettingBlocker(false);
            // Closes the dropdown list through its wrapper, so lowering the blocker and closing
            // the list always happen together.
            streamQualityDropdownWrapper.SetShowDropdownList(false);
        }

        private void SetSettingBlocker(bool enable)
        {
            blockOverlayGO.SetActive(enable);
        }

        private void ChangeSetting_Controller(bool newValue)
        {
            DataContainer.instance.userSettingData.enableController = newValue;
        }

        private void ChangeSetting_GoogleAnalytic(bool newValue)
        {
        }

        private void ChangeSetting_Streaming(bool newValue)
        {
            DataContainer.instance.userSettingData.enableStreaming = newValue;
            streamQualityGroup.SetActive(newValue);
        }
        
        private void ChangeSetting_StreamQuality(int dropdownValue)
        {
            // With the lists filled, the dropdown index selects the matching quality; with no
            // options, the quality becomes resFullHD.
            if (qualityOptionList.Count > 0)
            {
                DataContainer.instance.userSettingData.streamingQuality = qualityOptionList[dropdownValue];
            }
            else
            {
                DataContainer.instance.userSettingData.streamingQuality = MediaQualityType.resFullHD;
            }
            
            Debug.Log($"UserSettingPanel.ChangeSetting_StreamQuality() " +
                      $"set streamingQuality to {DataContainer.instance.userSettingData.streamingQuality}");
            
            // Picking a value ends the dropdown interaction, so the blocker and the list close.
            DisableDropDownBlocker();
        }

        private void ChangeSetting_DownloadAllMedia(bool newValue)
        {
            DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart = newValue;

            // Turning the option on outside the 05ProjectLibrary scene opens a dialog, and only a
            // confirmed answer runs the reStart command. Turning it off, or on inside that scene,
            // just stores the value.
            if (newValue)
            {
                if (!SceneManager.GetActiveScene().name.Equals("05ProjectLibrary"))
                {
                    UserHUDManager.instance.ShowSimpleDialog(
                        LocalizeReader.GetString("Setting_Download_All_Dialog"),
                        true,
                        x =>
                        {
                            if (x)
                            {
                                CommandExecuter.ExecuteCommand(CommandType.reStart,null);
                            }
                        }, null);
                }
            }
        }
        
        private void ResetSetting()
        {
            // Defaults are restored in the data first, then ReloadContent pushes them into the
            // controls with listeners detached.
            DataContainer.instance.ResetUserSettingToDefault();
            ReloadContent();
        }

        private void OpenImprint()
        {
            // The scrollbar is reset before new text is shown, so the overlay does not keep the
            // previous document's scroll position.
            textUIsIntance.ResetScrollbar();
            OpenTextOverlay(LocalizeReader.GetString("App_Imprint"),
                DataContainer.instance.hubSetting.imprint);
        }

        private void OpenPrivacyPolicy()
        {
            textUIsIntance.ResetScrollbar();
            OpenTextOverlay(LocalizeReader.GetString("App_PrivacyPolicy"),
                DataContainer.instance.hubSetting.dataPolicy);
        }

        private void OpenCookieNotice()
        {
            textUIsIntance.ResetScrollbar();
            OpenTextOverlay(LocalizeReader.GetString("App_CookieNotice"),
                DataContainer.instance.hubSetting.cookieNotice);
        }

        private void OpenTextOverlay(string newTitle, string newDetail)
        {
            textUIsIntance.SetText(newTitle, newDetail);
            textUIsIntance.gameObject.SetActive(true);
        }

        private void CloseTextOverlay()
        {
            textUIsIntance.gameObject.SetActive(false);
            // The scroll position is reset on close as well as on open.
            textUIsIntance.ResetScrollbar();
        }

        private void RefreshInfo()
        {
            if (objectInfo == null)
            {
                return;
            }

            // Writes the current setting values as text lines to the editor info component. It
            // runs at Start and on each internal settings change event once ReloadContent has
            // subscribed.
            objectInfo.SetInfo(true, $"maxVideoType={DataContainer.instance.userSettingData.maxVideoType.ToString()}",
                $"vrModeEnableAtStart={DataContainer.instance.userSettingData.vrModeEnableAtStart.ToString()}",
                $"enableController={DataContainer.instance.userSettingData.enableController.ToString()}",
                $"enableGoogleAnalytic={DataContainer.instance.userSettingData.enableAnalytic.ToString()}",
                $"enableStreaming={DataContainer.instance.userSettingData.enableStreaming.ToString()}",
                $"streamingQuality={DataContainer.instance.userSettingData.streamingQuality.ToString()}",
                $"enableDownloadAllMediaAtStart={DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart.ToString()}",
                $"hubValueInited={DataContainer.instance.userSettingData.hubValueInited.ToString()}");
        }
    } 
}
