using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using MEC;
using GalvaRio;
using GalvaRio.IO;
using GalvaRio.Network;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.Model.ApiV5;
using Newtonsoft.Json;

namespace PanoramaVideoDemo
{
	public class APIUpdater : MonoBehaviour
	{
		private string rootJsonUrl;
		private string importUrl;
		private string deviceVariableUrl;
		private ConvertedRootDataModel newRootObj = null;
		private bool rootJsonRetrieved = false;
		private bool variableCloudRetrieved = false;


		public event ErrorCallbackDel onDataLoadErrorEvent;
		private ErrorCallbackDel DataLoadError;

		void Awake()
		{
			rootJsonUrl = APICommunicationService.GetUrl_APIV5(APICommunicationService.GetRootUrl());

			deviceVariableUrl = APICommunicationService.GetUrl_DeviceVariable(APICommunicationService.GetRootUrl());

			DataLoadError = new ErrorCallbackDel(DataLoadErrorCallback);
		}

		private void Start()
		{
			Debug.LogFormat("App starts, APIUpdater should start updating now. url={0}", rootJsonUrl);
			// CancelWith stops this coroutine when the object is destroyed, so the wait loops
			// below cannot outlive the updater.
			Timing.RunCoroutine(StartLoadRootData().CancelWith(this.gameObject));
		}

		IEnumerator<float> StartLoadRootData()
		{
			// Wait until the device settings have set a max video type, so the cloud data is
			// applied against known playback capabilities.
			while (DataContainer.instance.userSettingData.maxVideoType == MediaQualityType.raw)
			{
				yield return Timing.WaitForOneFrame;
			}
			yield return Timing.WaitForOneFrame;
			// try to setup proxy dict
			string importPath = NetworkConstant.GetImportPath("Player360ImportData");
			if (!string.IsNullOrEmpty(importPath) && Directory.Exists(importPath))
			{
				FileDownloader.RetrieveLocalURLDict(importPath, "LocalProxyDict.json", AppFeatureOption.DefaultBehaviourOptions.DELETE_SOURCE_ON_IMPORT);
			}
			yield return Timing.WaitForOneFrame;

			rootJsonRetrieved = false;
			RetrieveRootJson();
			variableCloudRetrieved = false;
			RetrieveVariableJson();

			// Both requests run at the same time, and both flags must be set before applying data.
			// The root error path never sets rootJsonRetrieved, so ApplyData does not run after an
			// error; DataLoadError has already switched to offline mode.
			while (!rootJsonRetrieved)
			{
				yield return Timing.WaitForOneFrame;
			}

			while (!variableCloudRetrieved)
			{
				yield return Timing.WaitForOneFrame;
			}

			UpdateRootJsonData();
		}


		void RetrieveRootJson()
		{
			if (!GalvaRioUtility.IsUrlValid(rootJsonUrl))
			{
				DataLoadError(AppErrorConstant.ERROR_SERVER_URL_NOT_VALID, LocalizeReader.GetString("Error_General"), "Api url is not valid?! url=" + rootJsonUrl, "");
				return;
			}

			string finalUrl = rootJsonUrl;
			// A locally imported copy of the root JSON takes priority over the cloud URL. importUrl has
			// the file prefix, so the delete after a successful apply uses the plain path.
			importUrl = FileDownloader.GetLocalURLFilePath(rootJsonUrl, true);
			if (!string.IsNullOrEmpty(importUrl))
			{
				//since this importUrl is valid, we will take it now
				finalUrl = importUrl;
			}

			APICommunicationService.RetrieveAPIV5Root(finalUrl, RetrieveRootJson_Success, DataLoadError);
		}


		void RetrieveVariableJson()
		{
			if (!GalvaRioUtility.IsUrlValid(deviceVariableUrl))
			{
				DataLoadError(AppErrorConstant.ERROR_SERVER_URL_NOT_VALID, LocalizeReader.GetString("Error_General"), "Api url is not valid?! url=" + deviceVariableUrl, "");
				return;
			}

			APICommunicationService.RetrieveVariable(deviceVariableUrl, DataContainer.instance.registryData.registrationCode, RetrieveVariableJson_Success, RetrieveVariableJson_Fail);
		}

		void RetrieveVariableJson_Success(Dictionary<string, string> retrievedVariableDict, long serverTimestamp)
		{
			AppLogicCenter.LoadLogicExternData(retrievedVariableDict, AppUtility.ConvertEpochTimestamp(serverTimestamp));
			variableCloudRetrieved = true;
		}

		void RetrieveVariableJson_Fail(int errorcode, string usermessage, string techmessage, string stacktrace)
		{
			AppLogicCenter.LoadLogicExternData(null, AppUtility.ConvertEpochTimestamp(0)); //force it to convert to local time
			// A variable fetch failure still counts as retrieved, so missing device variables
			// never block startup.
			variableCloudRetrieved = true;
		}

		void RetrieveRootJson_Success(string jsonStrNew, object newRM, ConvertedRootDataModel newCRDM)
		{
			newRootObj = newCRDM;
			rootJsonRetrieved = true;
		}

		void UpdateRootJsonData()
		{
			// stepcount is 1 while applying data, 2 while checking the import file, and 3 while
			// deleting it. The error message reports this value.
			int stepcount = 0;
			try
			{
				stepcount++;
				Debug.LogFormat("APIUpdater.OnRootModelLoaded(): RootModel has loaded. version={0}", newRootObj.updated);
				ApplyData(newRootObj);

				stepcount++;
				//delete the import file if the import file is valid and user setting is true
				if (!string.IsNullOrEmpty(importUrl) && AppFeatureOption.DefaultBehaviourOptions.DELETE_SOURCE_ON_IMPORT)
				{
					stepcount++;
					FileManager.DeleteFile(FileDownloader.GetLocalURLFilePath(rootJsonUrl));
				}
			}
			catch (Exception ex)
			{
				// Prefer the inner exception, which carries the underlying cause when one was
				// wrapped.
				if (ex.InnerException == null)
				{
					DataLoadError(AppErrorConstant.ERROR_SERVER_API_APPLY, LocalizeReader.GetString("Error_General"), "Error at step " + stepcount + ", msg=\r\n" + ex.Message, ex.StackTrace);
				}
				else
				{
					DataLoadError(AppErrorConstant.ERROR_SERVER_API_APPLY, LocalizeReader.GetString("Error_General"), "Error at step " + stepcount + ", msg=\r\n" + ex.InnerException.Message, ex.InnerException.StackTrace);
				}
			}
		}

		void DataLoadErrorCallback(int errorId, string userMsg = null, string techMsg = null, string stackTrace = null)
		{
			Debug.LogErrorFormat("APIUpdater.DataLoadErrorCallback(), msg={0} errorId={1} stackTrace=\r\n{2}", techMsg, errorId, stackTrace);

			// Switch to offline mode before notifying listeners, so handlers already see the
			// offline state.
			DataContainer.instance.SwitchToOfflineMode();
			onDataLoadErrorEvent?.Invoke(errorId, userMsg, techMsg, stackTrace);
		}

		void ApplyData(ConvertedRootDataModel finalRootData)
		{
			Debug.Log("APIUpdater.ApplyData(): SetPrepareScreen");
			DataContainer.instance.SetPrepareScreen(finalRootData.loadingTextList);

			if (DataContainer.instance.enableProjectLibrary)
			{
				//appResetTimer is a device local setting for project library
				finalRootData.hubSetting.appResetTimerMS = DataContainer.instance.hubSetting.appResetTimerMS;
			}
							
			Debug.Log("APIUpdater.ApplyData(): SetHubSetting");
			// The cloud hub setting is applied with the flag true only when the project library is
			// disabled.
			DataContainer.instance.SetHubSetting(finalRootData.hubSetting, !DataContainer.instance.enableProjectLibrary);

			// User settings are reset to defaults only without the project library, and only in
			// exhibition mode or when hub values were never initialised.
			if (DataContainer.instance.exhibitionMode || DataContainer.instance.userSettingData.hubValueInited == false)
			{
				if (!DataContainer.instance.enableProjectLibrary)
				{
					DataContainer.instance.ResetUserSettingToDefault();
				}
			}

			Debug.Log("APIUpdater.ApplyData(): sceneDataManager.SetNewSceneCollectionData");
			//load the scenes
			DataContainer.instance.sceneDataManager.SetNewSceneCollectionData(finalRootData.sceneDataList, finalRootData.startSceneId, finalRootData.mediaSourceDict, finalRootData.mediaSourceDeleteSet.ToArray());

			//load the LogicCenter values
			bool isLogicValueChanged = false;
			//We cannot pass the LogicModel object to the log center by any means, once we do that, the setval on that object will be synced to other mechanisms
			//we have to os-copy the values we want instead

			//enable lock here, so the values setting later will not trigger master registry have changes
			AppLogicCenter.SetLock(true);
			// Only keys missing locally are added. Existing local values are never overwritten,
			// and the data is saved only when a key was added.
			foreach (KeyValuePair<string, string> kv in finalRootData.logicValueDict)
			{
				if (!AppLogicCenter.IsKeyExist(kv.Key))
				{
					isLogicValueChanged = true;
					AppLogicCenter.AddKey(kv.Key, kv.Value, true);
				}

			}
			AppLogicCenter.SetLock(false);

			if (isLogicValueChanged)
			{
				AppLogicCenter.SaveLogicLocalData();
			}

			//trigger the prepare screen, or the tap to start climate
			Debug.Log("APIUpdater.ApplyData(): ConfirmDataLoaded");
			// This must stay last, after scenes and logic values are in place.
			DataContainer.instance.ConfirmDataLoaded();
		}
	}
}
