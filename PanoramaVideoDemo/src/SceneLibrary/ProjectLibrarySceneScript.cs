using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PanoramaVideoDemo.SceneLibrary
{
    /// <summary>
    /// Multi-hub start: registers the device, lists the hubs it may open (the saved list while
    /// offline) and opens the chosen one in the prepare scene. A serial code entered here adds
    /// hubs to the device.
    /// </summary>
    public class ProjectLibrarySceneScript : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private Text descriptionText1;
        [SerializeField] private Text descriptionText2;
        [SerializeField] private Transform hubListContainer;
        [SerializeField] private Text hubItemPrefab;
        [SerializeField] private TextInputController serialInput;
        [SerializeField] private Button serialSubmitButton;
        #endregion Inspector

        private List<Text> hubItemList = new List<Text>();

        private void Start()
        {
            UserRigManager.ShowVisualObjects(true);
            serialSubmitButton.onClick.AddListener(SubmitSerial);

            // The saved list shows at once, so hubs can be opened even offline. A successful
            // registration redraws it.
            ShowHubList();
            RegisterDevice();
        }

        private void RegisterDevice()
        {
            APICommunicationService.RegisterDevice(DataContainer.instance.registryData.registrationCode, RegisterDevice_Success, Request_Fail);
        }

        private void RegisterDevice_Success(string deviceCode, HubLibraryData libraryData, HubSettingModel hubSetting)
        {
            Debug.LogFormat("ProjectLibrarySceneScript.RegisterDevice_Success(): deviceCode={0} hubCount={1}", deviceCode, libraryData.hubList.Count);

            // Saved before ShowHubList below, which reads the library back from DataContainer.
            DataContainer.instance.SetRegistryCode(deviceCode);
            DataContainer.instance.SaveHubEntryInfo(libraryData);
            DataContainer.instance.SetHubSetting(hubSetting, true);

            // APIUpdater leaves the user settings to the library when it is enabled.
            if (DataContainer.instance.exhibitionMode || !DataContainer.instance.userSettingData.hubValueInited)
            {
                DataContainer.instance.ResetUserSettingToDefault();
            }

            ShowHubList();
        }

        /// <summary>
        /// Shared failure handler for both device registration and serial submission.
        /// </summary>
        private void Request_Fail(string techMsg)
        {
            Debug.LogErrorFormat("ProjectLibrarySceneScript.Request_Fail(): request failed. msg={0}", techMsg);
            DataContainer.instance.AddUserMessage(LocalizeReader.GetString("Error_Internet_General"));
        }

        private void ShowHubList()
        {
            HubLibraryData libraryData = DataContainer.instance.hubLibraryData;
            descriptionText1.text = libraryData.descriptionText1;
            descriptionText2.text = libraryData.descriptionText2;
            serialInput.SetPlaceHolderText(libraryData.placeholderText);

            // Old items go first, so each redraw replaces the list rather than adding to it.
            foreach (Text item in hubItemList)
            {
                Destroy(item.gameObject);
            }
            hubItemList.Clear();

            // A library never loaded from the server has no list yet.
            if (libraryData.hubList == null)
            {
                return;
            }

            for (int i = 0; i < libraryData.hubList.Count; i++)
            {
                // A copy per pass: a lambda capturing i itself would see its final value,
                // hubList.Count, on every button.
                int hubIndex = i;
                Text hubItem = Instantiate(hubItemPrefab, hubListContainer, false);
                hubItem.text = libraryData.hubList[i].hubName;
                hubItem.GetComponent<Button>().onClick.AddListener(() => EnterHub(hubIndex));
                hubItemList.Add(hubItem);
            }
        }

        private void EnterHub(int hubIndex)
        {
            // The index is the position in hubList as listed. It is set before the prepare scene
            // loads.
            DataContainer.instance.SetHubEntry(hubIndex);
            SceneManager.LoadScene(AppAssetConstant.SCENE_NAME_PREPARE);
        }

        private void SubmitSerial()
        {
            // The device's registration code goes with the serial, so the hubs are added to this
            // device.
            APICommunicationService.RegisterDeviceWithSerial(DataContainer.instance.registryData.registrationCode, serialInput.GetText(), SubmitSerial_Success, Request_Fail);
        }

        /// <summary>
        /// An accepted code reloads the hub list, which now holds the new hubs.
        /// </summary>
        private void SubmitSerial_Success(bool inserted)
        {
            Debug.LogFormat("ProjectLibrarySceneScript.SubmitSerial_Success(): inserted={0}", inserted);
            // A rejected code stays in the input, and only a general error is shown.
            if (!inserted)
            {
                DataContainer.instance.AddUserMessage(LocalizeReader.GetString("Error_General"));
                return;
            }

            serialInput.ClearInputText();
            // Registering again fetches the hub list that now holds the new hubs, and redraws it.
            RegisterDevice();
        }
    }
}
