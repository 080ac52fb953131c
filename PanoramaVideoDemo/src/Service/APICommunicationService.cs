/*
 * Wraps the app's HTTP API in static helpers. It builds endpoint URLs from the settings held in
 * DataContainer.instance, registers devices, posts error reports, reads and writes logic
 * variables, and downloads the v5 media root. Each request is handed to BaseJsonCommunication with
 * a success lambda and a failure lambda, and outcomes reach the caller only through the callbacks
 * passed in. The root download runs in stages: a success-flag check, deserialization into
 * ApiARootModel, ConvertApiV5Root to build scenes, media and variables, then
 * ConvertApiV5Root_PostProcess, which needs the finished scene list. An exception in any of these
 * stages is caught and reported with the stage number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalvaRio;
using GalvaRio.Network;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.ApiV5;
using PanoramaVideoDemo.Model.UserData;
using UnityEngine;

namespace PanoramaVideoDemo.Service
{
    public static class APICommunicationService
    {
        /// <summary>
        /// Picks the base API URL in a fixed order. The mock-up test flag forces appSettingSelf. A
        /// missing appSetting logs an error and also falls back to appSettingSelf. Otherwise
        /// appSetting wins.
        /// </summary>
        public static string GetRootUrl()
        {
            if (AppFeatureOption.ProgramTestFeatureOptions.USE_TEST_MOCKUP_API)
            {
                return DataContainer.instance.appSettingSelf.apiUrl;
            }

            if (DataContainer.instance.appSetting == null)
            {
                Debug.LogError($"{nameof(APICommunicationService)}.{nameof(GetRootUrl)}() AppSetting is not set yet.");
                return DataContainer.instance.appSettingSelf.apiUrl;
            }

            return DataContainer.instance.appSetting.apiUrl;
        }

        /// <summary>
        /// Logs and returns an empty string when rootUrl is empty or appSetting is not loaded yet,
        /// so callers must check for empty before requesting. The enableMultiHub flag, read from
        /// appSetting rather than from rootUrl, selects the media path; for example a root R with
        /// the flag off gives R + "/api/v5/media".
        /// </summary>
        public static string GetUrl_APIV5(string rootUrl)
        {
            if (string.IsNullOrEmpty(rootUrl) || DataContainer.instance.appSetting == null)
            {
                Debug.LogError($"{nameof(APICommunicationService)}.{nameof(GetUrl_APIV5)}() AppSetting is not set yet.");
                return string.Empty;
            }

            if (DataContainer.instance.appSetting.enableMultiHub)
            {
                //debug version
                return rootUrl + "/api/v5/debug/media";
            }
            else
            {
                // release version
                return rootUrl + "/api/v5/media";
            }
        }

        /// <summary>
        /// Uses the same guard as GetUrl_APIV5: an empty rootUrl or a missing appSetting yields an
        /// empty string, even though the path itself does not depend on appSetting.
        /// </summary>
        public static string GetUrl_DeviceVariable(string rootUrl)
        {
            if (string.IsNullOrEmpty(rootUrl) || DataContainer.instance.appSetting == null)
            {
                Debug.LogError($"{nameof(APICommunicationService)}.{nameof(GetUrl_DeviceVariable)}() AppSetting is not set yet.");
                return string.Empty;
            }

            return rootUrl + "/api/device/variables";
        }

        /// <summary>
        /// Takes the first dot-separated label of the URL's host as the hub name. A host
        /// "abc.def.ghi" gives "abc", and a host with no dots gives the whole host. Empty input
        /// logs and returns empty.
        /// </summary>
        public static string GetHubName(string rootUrl)
        {
            if (string.IsNullOrEmpty(rootUrl))
            {
                Debug.LogError($"{nameof(APICommunicationService)}.{nameof(GetHubName)}() AppSetting is not set yet.");
                return string.Empty;
            }

            // new Uri throws UriFormatException for a relative or malformed string. Nothing here
            // catches it, so the exception reaches the caller.
            Uri uri = new Uri(rootUrl);
            return uri.Host.Split('.')[0];
        }

        /// <summary>
        /// Registration always targets appSettingSelf.apiUrl, never the appSetting URL, and returns
        /// an empty string when appSettingSelf is absent.
        /// </summary>
        private static string GetUrl_DeviceRegistry()
        {
            if (DataContainer.instance.appSettingSelf == null)
            {
                Debug.LogError($"{nameof(APICommunicationService)}.{nameof(GetUrl_DeviceRegistry)}() appSettingOriginal is not set yet.");
                return string.Empty;
            }

            return DataContainer.instance.appSettingSelf.apiUrl + "/api/device";
        }

        /// <summary>
        /// Same base as GetUrl_DeviceRegistry, but with the plural "devices" path used by
        /// RegisterDeviceWithSerial.
        /// </summary>
        private static string GetUrl_DeviceRegistryWithSerial()
        {
            if (DataContainer.instance.appSettingSelf == null)
            {
                Debug.LogError($"{nameof(APICommunicationService)}.{nameof(GetUrl_DeviceRegistryWithSerial)}() appSettingOriginal is not set yet.");
                return string.Empty;
            }

            return DataContainer.instance.appSettingSelf.apiUrl + "/api/devices";
        }

        /// <summary>
        /// No guard here: the path is appended as is, and a null rootUrl concatenates as an empty
        /// string, leaving only the path.
        /// </summary>
        public static string GetUrl_ErrorReport(string rootUrl)
        {
            return rootUrl + "/api/device/report";
        }

        /// <summary>
        /// Trims surrounding whitespace before Json.NET parsing. A null text throws
        /// NullReferenceException from Trim, and malformed JSON throws from DeserializeObject.
        /// </summary>
        public static AppSettingModel GetAppSettingFromText(string text)
        {
            return JsonConvert.DeserializeObject<AppSettingModel>(text.Trim());
        }

        /// <summary>
        /// Parses the same way as GetAppSettingFromText, but into the hub settings type.
        /// </summary>
        public static HubSettingModel GetHubSettingFromText(string text)
        {
            return JsonConvert.DeserializeObject<HubSettingModel>(text.Trim());
        }

        /// <summary>
        /// POSTs the serialized registration request for regCode to the device registry URL. On
        /// success the response is mapped to three callback arguments: the device code; a
        /// HubLibraryData with the library button mode, texts and hub list; and a HubSettingModel
        /// built from the response settings. Transport failures go straight to failCallback with
        /// its message.
        /// </summary>
        public static void RegisterDevice(string regCode, Action<string, HubLibraryData, HubSettingModel> successCallback, Action<string> failCallback)
        {
            RegistryRequestModel reqModel = RegistryRequestModel.CreateRequestModel(regCode);
            var url = GetUrl_DeviceRegistry();

            BaseJsonCommunication<RegistryResponseModel> com = new BaseJsonCommunication<RegistryResponseModel>(url, "POST", JsonConvert.SerializeObject(reqModel), (respModel) =>
            {
                var libData = new HubLibraryData()
                {
                    showProjectLibraryButton = AppUtility.ParseStringToEnum<HubLibraryData.ShowLibraryButtonCondition>(respModel.settings?.showProjectLibraryButton, HubLibraryData.ShowLibraryButtonCondition.always),
                    descriptionText1 = respModel.multiHubText1,
                    descriptionText2 = respModel.multiHubText2,
                    placeholderText = respModel.multiHubPlaceholderText
                };

                // A missing hubs array becomes an empty list, so successCallback never receives a
                // null hubList. Otherwise each response hub is converted at the same index it had
                // in the response.
                if (respModel.hubs != null)
                {
                    HubInfoModel[] hubInfArr = new HubInfoModel[respModel.hubs.Length];
                    for (int i = 0; i < hubInfArr.Length; i++)
                    {
                        hubInfArr[i] = respModel.hubs[i].CreateHubInfoModel();
                    }
                    libData.hubList = new List<HubInfoModel>(hubInfArr);
                }
                else
                {
                    libData.hubList = new List<HubInfoModel>();
                }

                // If settings is null, hubSetting is null, and the library button keeps its default
                // above.
                var hubSetting = respModel.settings?.CreateHubSettingModel();

                // successCallback is optional; when it is null the response is parsed and then
                // discarded.
                successCallback?.Invoke(respModel.deviceCode, libData, hubSetting);
            }, failCallback);
        }

        /// <summary>
        /// Sends regCode and serialCode to the plural device URL and reports whether the server
        /// inserted anything.
        /// </summary>
        public static void RegisterDeviceWithSerial(string regCode, string serialCode, Action<bool> successCallback, Action<string> failCallback)
        {
            RegistrySerialInputRequestModel reqModel = RegistrySerialInputRequestModel.CreateRequestModel(regCode, serialCode);
            var url = GetUrl_DeviceRegistryWithSerial();

            BaseJsonCommunication<RegistrySerialInputResponseModel> com = new BaseJsonCommunication<RegistrySerialInputResponseModel>(url, "POST", JsonConvert.SerializeObject(reqModel), (respModel) =>
            {
                // The success callback means only that the call went through. An insertCount of 0
                // still calls successCallback, passing false.
                successCallback?.Invoke(respModel.insertCount >= 1);
            }, failCallback);
        }

        /// <summary>
        /// Builds an ApiErrorReportModel from the current device state and forwards it to the model
        /// overload. It returns silently, calling neither callback, in three cases: error reporting
        /// is off, the player is not running, or it runs in the editor without the editor test
        /// flag.
        /// </summary>
        public static void ReportError(int errorCode, string userMsg, string techMsg, string stackTrace, Action successCallback = null, Action failCallback = null)
        {
            if (!AppFeatureOption.DefaultBehaviourOptions.ENABLE_ERROR_REPORT)
            {
                return;
            }

            if (!Application.isPlaying)
            {
                return;
            }

            if (Application.isEditor && !AppFeatureOption.ProgramTestFeatureOptions.ENABLE_ERROR_REPORT_INEDITOR)
            {
                return;
            }

            // Without registryData the report carries an empty registration code instead of
            // failing.
            var regCode = DataContainer.instance.registryData != null ? DataContainer.instance.registryData.registrationCode : string.Empty;

            // The root URL is read from appSetting through the null-conditional operator, so it is
            // null when appSetting is not loaded.
            ApiErrorReportModel erm = new ApiErrorReportModel(
                deviceInfo: DataContainer.instance.appDeviceInfo,
                _deviceCode: regCode,
                _rootUrl: DataContainer.instance.appSetting?.apiUrl,
                _errorCode: errorCode,
                _userMsg: userMsg,
                _techMsg: techMsg,
                _stackTrace: stackTrace);

            //send error report
            ReportError(erm, successCallback, failCallback);
        }

        /// <summary>
        /// Posts the report to the report path under erm.apiUrl. The same feature gate and editor
        /// gate as the other overload apply. The failure lambda drops the server message and calls
        /// failCallback without arguments.
        /// </summary>
        public static void ReportError(ApiErrorReportModel erm, Action successCallback, Action failCallback = null)
        {
            if (!AppFeatureOption.DefaultBehaviourOptions.ENABLE_ERROR_REPORT)
            {
                return;
            }

            if (Application.isEditor && !AppFeatureOption.ProgramTestFeatureOptions.ENABLE_ERROR_REPORT_INEDITOR)
            {
                return;
            }

            //send error report
            new BaseJsonCommunication<string>(GetUrl_ErrorReport(erm.apiUrl), "POST", JsonConvert.SerializeObject(erm), (s) =>
            {
                successCallback?.Invoke();
            }, (s) =>
            {
                failCallback?.Invoke();
            });
        }

        /// <summary>
        /// Fetches device variables from url, optionally tagged with deviceCode. It returns them as
        /// a name-to-value dictionary plus the server timestamp. Server-side refusals map to
        /// ERROR_SERVER and transport failures to ERROR_SERVER_API_VARIABLE_ERROR, each reported
        /// through the four-argument failCallback.
        /// </summary>
        public static void RetrieveVariable(string url, string deviceCode, Action<Dictionary<string, string>, long> successCallback, ErrorCallbackDel failCallback = null)
        {
            //prepare WWWForm
            WWWForm wwwForm = new WWWForm();
            // An empty or null deviceCode leaves the field out of the form rather than sending an
            // empty value.
            if (!string.IsNullOrEmpty(deviceCode))
            {
                wwwForm.AddField("deviceCode", deviceCode);
            }

            //send retrieve request
            new BaseJsonCommunication<string>(url, "GET", wwwForm, (responseStr) =>
            {
                string deserializeErrorPath = string.Empty;
                JsonSerializerSettings jsonSettings = JsonConvert.DefaultSettings != null ? JsonConvert.DefaultSettings() : new JsonSerializerSettings();
                jsonSettings.Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                {
                    deserializeErrorPath = args.ErrorContext.Path;
                };

                // The success flag is read with a plain deserialization first. A refused request
                // is therefore reported with the server's code and reason before the full variable
                // model is parsed.
                StandardResponseCheckModel checkResult = JsonConvert.DeserializeObject<StandardResponseCheckModel>(responseStr);
                if (!checkResult.success)
                {
                    failCallback?.Invoke(AppErrorConstant.ERROR_SERVER,
                                    LocalizeReader.GetString("Error_General"),
                                    string.Format("RetrieveVariable() success false, msg=\r\n server response success false, code={0}, reason={1}", checkResult.code, checkResult.reason),
                                    "");
                    return;
                }

                // jsonSettings.Error only records the path of a failing member. It does not mark
                // the error handled, so Json.NET still throws.
                ApiDeviceVariableResponse varResp = JsonConvert.DeserializeObject<ApiDeviceVariableResponse>(responseStr, jsonSettings);

                Dictionary<string, string> _logicValueDict = new Dictionary<string, string>();
                long ts = 0;
                // The timestamp is taken only when at least one item exists. An empty or missing
                // items array yields an empty dictionary and a timestamp of 0, whatever timestamp
                // the server sent.
                if (varResp != null && varResp.items != null && varResp.items.Length > 0)
                {
                    foreach (ApiLogicVariableModel apiVarModel in varResp.items)
                    {
                        // Dictionary.Add throws ArgumentException if two items share a variable
                        // name.
                        _logicValueDict.Add(apiVarModel.var, apiVarModel.value);
                    }

                    ts = varResp.timestamp;
                }

                //callback
                successCallback?.Invoke(_logicValueDict, ts);

            }, (errorTechMsg) =>
            {
                failCallback?.Invoke(AppErrorConstant.ERROR_SERVER_API_VARIABLE_ERROR,
                    LocalizeReader.GetString("Error_Internet_API_Retrieve_Fail"),
                    errorTechMsg,
                    "");
            });
        }

        /// <summary>
        /// Posts the permanent variables in postLogicData as global-scope entries. When
        /// postLogicData is null or holds no permanent variables, it returns at once and neither
        /// callback runs, so callers cannot rely on a callback to continue.
        /// </summary>
        public static void SendVariable(string url,string deviceCode, LogicSaveData postLogicData, Action<bool,string> successCallback, ErrorCallbackDel failCallback = null)
        {
            if (postLogicData == null || postLogicData.permanentVariableDict.Count <= 0)
            {
                return;
            }

            //request body
            List<ApiLogicVariableModel> requestBodyModel = new List<ApiLogicVariableModel>();
            // Every entry is sent with global scope and scopeObjectId 0. For example, a dictionary
            // holding "a"→"1" becomes one item with var "a" and value "1".
            foreach (var kvPair in postLogicData.permanentVariableDict)
            {
                requestBodyModel.Add(new ApiLogicVariableModel()
                {
                    var = kvPair.Key,
                    value = kvPair.Value,
                    scope = ApiLogicVariableModel.SCOPE_GLOBAL,
                    scopeObjectId = 0
                });
            }

            //wwwform
            WWWForm wwwForm = new WWWForm();
            if (!string.IsNullOrEmpty(deviceCode))
            {
                wwwForm.AddField("deviceCode", deviceCode);
            }

            // The whole list goes as one JSON string in the "variables" form field, next to the
            // optional deviceCode field.
            wwwForm.AddField("variables", JsonConvert.SerializeObject(requestBodyModel));

            //send 
            new BaseJsonCommunication<string>(url, "POST", wwwForm, (responseStr) =>
            {
                string deserializeErrorPath = string.Empty;
                JsonSerializerSettings jsonSettings = JsonConvert.DefaultSettings != null ? JsonConvert.DefaultSettings() : new JsonSerializerSettings();
                jsonSettings.Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                {
                    deserializeErrorPath = args.ErrorContext.Path;
                };

                // Only the success flag is checked. On success the raw response string is passed
                // on together with true, and false is never passed from here.
                StandardResponseCheckModel checkResult = JsonConvert.DeserializeObject<StandardResponseCheckModel>(responseStr);
                if (!checkResult.success)
                {
                    failCallback?.Invoke(AppErrorConstant.ERROR_SERVER,
                                    LocalizeReader.GetString("Error_General"),
                                    string.Format("SendVariable() success false, msg=\r\n server response success false, code={0}, reason={1}", checkResult.code, checkResult.reason),
                                    "");
                    return;
                }

                //callback
                successCallback?.Invoke(true, responseStr);

            }, (errorTechMsg) =>
            {
                failCallback?.Invoke(AppErrorConstant.ERROR_SERVER_API_VARIABLE_SEND_ERROR,
                                LocalizeReader.GetString("Error_General"),
                                errorTechMsg,
                                "");
            });

        }

        /// <summary>
        /// Downloads the v5 root JSON from url. On success it passes the trimmed raw text, the
        /// deserialized ApiARootModel and the converted ConvertedRootDataModel to successCallback.
        /// The step counter tells which stage failed: 1 trim and log, 2 success check, 3
        /// deserialize, 4 ConvertApiV5Root, 5 post-processing, 6 the callback itself. An exception
        /// thrown by successCallback is therefore reported as a parser error at step 6.
        /// </summary>
        public static void RetrieveAPIV5Root(string url, Action<string, ApiARootModel, ConvertedRootDataModel> successCallback, ErrorCallbackDel failCallback = null)
        {
            // Parsing the URL up front rejects relative or malformed strings before any request is
            // made. Such a URL is reported with code 103 through failCallback, and the method
            // returns.
            try
            {
                Uri uri = new Uri(url);
            }
            catch
            {
                failCallback?.Invoke(103,
                             LocalizeReader.GetString("Error_General"),
                             $"{typeof(APICommunicationService).Name}.{nameof(RetrieveAPIV5Root)}() uri parser has error. please check url is correct: url=" + url,
                             "");
                return;
            }


            new BaseJsonCommunication<string>(url, "GET", string.Empty, (resultStr) =>
            {
                int step = 0;
                string deserializeErrorPath = string.Empty;
                try
                {
                    ApiARootModel _apiModelResult = null;
                    ConvertedRootDataModel _rootResult = null;

                    step++;
                    resultStr = resultStr.Trim();

                    if (AppFeatureOption.LogOptions.ROOT_API_CONTENT)
                    {
                        Debug.Log(typeof(APICommunicationService).Name + ".RetrieveAPIV5Root() content= \r\n" + resultStr);
                    }

                    step++;
                    JsonSerializerSettings jsonSettings = JsonConvert.DefaultSettings != null ? JsonConvert.DefaultSettings() : new JsonSerializerSettings();
                    jsonSettings.Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                    {
                        deserializeErrorPath = args.ErrorContext.Path;
                    };

                    // The check uses plain deserialization without the path-recording settings. An
                    // exception here is therefore reported at step 2 with an empty path.
                    StandardResponseCheckModel checkResult = JsonConvert.DeserializeObject<StandardResponseCheckModel>(resultStr);
                    if (!checkResult.success)
                    {
                        Debug.LogError(typeof(APICommunicationService).Name + ".RetrieveAPIV5Root() Error at step " + step + ", msg=\r\nserver response success false, code=" + checkResult.code);
                        // Code 911 maps to ERROR_SERVER_API_EXPIRE; any other code maps to
                        // ERROR_SERVER with the step and code in the technical message.
                        if (checkResult.code == 911) //date expire
                        {
                            failCallback?.Invoke(AppErrorConstant.ERROR_SERVER_API_EXPIRE,
                                            LocalizeReader.GetString("Error_General"),
                                            "Server give license expire error code back.",
                                            "");
                        }
                        else
                        {
                            failCallback?.Invoke(AppErrorConstant.ERROR_SERVER,
                                            LocalizeReader.GetString("Error_General"),
                                            string.Format("Error at step {0}, msg=\r\n server response success false, code={1}", step, checkResult.code),
                                            "");
                        }

                        return;
                    }

                    step++;
                    // Parsing failures here record the JSON path through jsonSettings.Error, and
                    // the catch block includes that path in its message.
                    _apiModelResult = JsonConvert.DeserializeObject<ApiARootModel>(resultStr, jsonSettings);

                    //Next: Logic Extend Model Data Process
                    step++;
                    _rootResult = ConvertApiV5Root(_apiModelResult);

                    //Next: linkedScenes
                    step++;
                    // This must run after ConvertApiV5Root, because it looks up scenes in the
                    // finished sceneDataList.
                    ConvertApiV5Root_PostProcess(_apiModelResult, _rootResult);

                    step++;
                    successCallback?.Invoke(resultStr, _apiModelResult, _rootResult);
                }
                catch (Exception ex)
                {
                    // Only one level of InnerException is unwrapped, so the message and stack
                    // trace come from the direct cause.
                    if (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    Debug.LogErrorFormat("{0}.RetrieveAPIV5Root() Error at step {1}, msg=\r\n{2}, \r\npath={3}, \r\nstacktrace={4}", typeof(APICommunicationService).Name, step, ex.Message, deserializeErrorPath, ex.StackTrace);
                    // Everything thrown inside the try, including conversion and callback errors,
                    // is reported as ERROR_SERVER_API_PARSER_ERROR, with the stack trace as the
                    // fourth argument.
                    failCallback?.Invoke(AppErrorConstant.ERROR_SERVER_API_PARSER_ERROR,
                                    LocalizeReader.GetString("Error_General"),
                                    string.Format("Error at step {0}, msg=\r\n{1}, \r\npath={2}", step, ex.Message, deserializeErrorPath),
                                    ex.StackTrace);
                }
            }, (errorTechMsg) =>
            {
                // This lambda covers download failures only; in this case the response was never
                // parsed.
                failCallback?.Invoke(AppErrorConstant.ERROR_SERVER_API_JSON_DOWNLOAD_FAIL,
                                    LocalizeReader.GetString("Error_Internet_API_Retrieve_Fail"),
                                    errorTechMsg,
                                    "");
            });
        }

        /// <summary>
        /// Turns the deserialized v5 root into app models: hub settings, loading texts, global
        /// variables, the start scene, the media table, and one SceneDataModel per API scene. It
        /// reads the preferred video quality from userSettingData and dereferences settings,
        /// variables, media and scenes without null checks. Any exception propagates to the caller.
        /// Media that a scene requires but the media list lacks are removed from that scene and
        /// collected in mediaSourceDeleteSet.
        /// </summary>
        public static ConvertedRootDataModel ConvertApiV5Root(ApiARootModel rootApiModel)
        {
            Debug.Log($"{nameof(APICommunicationService)}.{nameof(ConvertApiV5Root)}() called.");

            ConvertedRootDataModel rtnModel = new ConvertedRootDataModel
            {
                updated = rootApiModel.updated
            };

            // Load preference video quality type 
            var _preferMediaType = DataContainer.instance.userSettingData.maxVideoType;

            //HubSetting
            {
                rtnModel.hubSetting = rootApiModel.settings.CreateHubSettingModel();
            }

            //Load Story Text
            {
                if (rootApiModel.loadingStory != null && rootApiModel.loadingStory.Length > 0)
                {
                    for (int i = 0; i < rootApiModel.loadingStory.Length; i++)
                    {
                        // The loop edits the API model in place: a negative next is replaced by
                        // the pos of the following item, wrapping around to the first. With three
                        // items at pos 5, 7 and 9 and all next values -1, they become 7, 9 and 5;
                        // a single item points to its own pos.
                        ApiLoadingMsgModel apiStroyModel = rootApiModel.loadingStory[i];

                        //NOTE: default action - if not setup next index. The next index will be the "next" item in array. If this is last item, then the first one.
                        if (apiStroyModel.next < 0)
                        {
                            if (i + 1 < rootApiModel.loadingStory.Length)
                            {
                                apiStroyModel.next = rootApiModel.loadingStory[i + 1].pos;
                            }
                            else
                            {
                                apiStroyModel.next = rootApiModel.loadingStory[0].pos;
                            }
                        }

                        rtnModel.loadingTextList.Add(apiStroyModel.CreateRollingTextModel());
                    }
                }
            }

            //Load Logic Variable and Start Scene.
            {
                // Only global-scope variables go into the root dictionary; scene-scope ones are
                // attached to their scene further down. A duplicate global name throws from
                // Dictionary.Add.
                foreach (ApiLogicVariableModel apiVarModel in rootApiModel.variables)
                {
                    if (apiVarModel.scope.Equals(ApiLogicVariableModel.SCOPE_GLOBAL))
                    {
                        rtnModel.logicValueDict.Add(apiVarModel.var, apiVarModel.value);
                    }
                }

                // startSceneId is copied as given; nothing here checks it against the converted
                // scene list.
                rtnModel.startSceneId = rootApiModel.settings.startScene;
            }

            //Parse to data model
            List<SceneDataModel> scenesNewList = new List<SceneDataModel>();
            // mediaNewDict is keyed by mediaId and shared by every scene conversion below,
            // including hotspot conversion. A repeated mediaId throws ArgumentException from Add.
            Dictionary<int, MediaSourceData> mediaNewDict = new Dictionary<int, MediaSourceData>();
            // Collects the ids of media that scenes require but the media list lacks.
            HashSet<int> mediaDelSet = new HashSet<int>();
            {
                //Collect all media
                foreach (ApiMediaFileModel apiMediaModel in rootApiModel.media)
                {
                    mediaNewDict.Add(apiMediaModel.mediaId, apiMediaModel.CreateMediaSource());
                }

                //Process Scene
                foreach (ApiSceneModel apiSceneModel in rootApiModel.scenes)
                {
                    SceneDataModel newScene = new SceneDataModel(apiSceneModel.sceneId, apiSceneModel.title);

                    // Copies the meta dictionary, so later changes to customData do not touch the
                    // API model.
                    newScene.customData = new Dictionary<string, string>(apiSceneModel.meta);

                    // Parsed with DateTime.TryParse under the current culture; a missing or
                    // unparseable lastUpdate gives version 0.
                    newScene.version = DateTime.TryParse(apiSceneModel.lastUpdate, out DateTime parsedTime) ? parsedTime.Ticks : 0;

                    // The yaw is negated, so an API yaw of 90 becomes an orientation of -90.
                    newScene.defaultOrientation = -apiSceneModel.yaw;

                    //Start Command
                    //End Command
                    SceneCommandModel endOutputCmd = ApiModelUtility.ApiSceneJumpActionIntToCmdModel(apiSceneModel.GetMetaInt("endAction", 0));
                    // A start command exists only when the resetHiddenScenes meta flag is set, and
                    // it then clears watch counts. Otherwise the start command is null.
                    SceneCommandModel startInputCmd;
                    if(apiSceneModel.GetMetaBool("resetHiddenScenes"))
                    {
                        startInputCmd = new SceneCommandModel(CommandType.clearWatchCount);
                    }
                    else
                    {
                        startInputCmd = null;
                    }
                    newScene.SetStartEndCommand(_endSceneCommand: endOutputCmd, _startSceneCommand: startInputCmd);

                    //MainMedia ID
                    newScene.mediaSourceId = apiSceneModel.contentMedia;
                    // The content media id is stored even if the media list lacks it; only the
                    // required-resource entry depends on the id being present.
                    if (mediaNewDict.ContainsKey(apiSceneModel.contentMedia))
                    {
                        // Media of type other take the raw quality. All other types get a quality
                        // chosen by MediaQualityHelperService from the user's preferred maximum.
                        if (mediaNewDict[apiSceneModel.contentMedia].sourceType == MediaSourceType.other)
                        {
                            newScene.AddRequireResource(apiSceneModel.contentMedia, MediaQualityType.raw); //asset bundle, no version
                        }
                        else
                        {
                            newScene.AddRequireResource(apiSceneModel.contentMedia, MediaQualityHelperService.GetQuality(mediaNewDict[apiSceneModel.contentMedia], _preferMediaType));

                            // Volume is set only for non-other content media, and defaults to 100
                            // when the meta value is missing.
                            newScene.audioVolume = apiSceneModel.GetMetaInt("volume", 100);
                        }
                    }

                    //Spatial Audio ID
                    newScene.mediaAudioSourceId = apiSceneModel.spatialAudioMedia;
                    if (mediaNewDict.ContainsKey(apiSceneModel.spatialAudioMedia))
                    {
                        newScene.AddRequireResource(apiSceneModel.spatialAudioMedia, MediaQualityType.raw);
                    }

                    //Mediainteractions
                    ConvertApiV5Root_SetMI(newScene, mediaNewDict, apiSceneModel.hotspots);

                    //Commands With UI
                    ConvertApiV5Root_SetCMD(newScene, apiSceneModel.controls);

                    //Scene logic variable
                    foreach (ApiLogicVariableModel apiVarModel in rootApiModel.variables)
                    {
                        if (apiVarModel.scope.Equals(ApiLogicVariableModel.SCOPE_SCENE) && apiSceneModel.sceneId == apiVarModel.scopeObjectId)
                        {
                            newScene.sceneLogicVariable.Add(apiVarModel.var, apiVarModel.value);
                        }
                    }

                    //if scene media not found, delete it
                    foreach (int req_media_id in newScene.requiredResourcesDict.Keys.ToArray())
                    {
                        // The loop iterates over a copy of the keys, because
                        // RemoveRequiredResource changes the dictionary and editing a collection
                        // while enumerating it throws InvalidOperationException. Ids found in the
                        // media table stay. Each missing one is recorded for deletion and dropped
                        // from this scene.
                        if (mediaNewDict.ContainsKey(req_media_id))
                        {
                            continue;
                        }

                        mediaDelSet.Add(req_media_id);
                        mediaNewDict.Remove(req_media_id);
                        newScene.RemoveRequiredResource(req_media_id);
                    }

                    // Scenes are added in API order; ConvertApiV5Root_PostProcess later finds them
                    // by id through GetSceneById.
                    scenesNewList.Add(newScene);
                }
            }

            rtnModel.sceneDataList = scenesNewList;
            rtnModel.mediaSourceDict = mediaNewDict;
            rtnModel.mediaSourceDeleteSet = mediaDelSet;

            return rtnModel;
        }

        /// <summary>
        /// Converts each hotspot with access to the shared media table and merges the hotspot's
        /// required resources into the scene. It then replaces the scene's mediaInteractions with
        /// the results, in input order.
        /// </summary>
        private static void ConvertApiV5Root_SetMI(SceneDataModel currentSceneDataModel, Dictionary<int, MediaSourceData> sourceDataDict, ApiSceneHotspotModel[] hotspotModelArray)
        {
            List<MediaInteractionDataModel> miList = new List<MediaInteractionDataModel>();
            foreach (ApiSceneHotspotModel actionModel in hotspotModelArray)
            {
                var miModel = actionModel.CreateMIData(sourceDataDict);

                // Resource ids added here are also checked by the missing-media loop in
                // ConvertApiV5Root, since that loop runs after this call.
                foreach (var kvPair in actionModel.requiredResources)
                {
                    currentSceneDataModel.AddRequireResource(kvPair.Key, kvPair.Value);
                }
                
                miList.Add(miModel);
            }

            currentSceneDataModel.mediaInteractions = miList.ToArray();
        }

        /// <summary>
        /// Builds one command per control element and stores them on the scene, ordered by command
        /// type.
        /// </summary>
        private static void ConvertApiV5Root_SetCMD(SceneDataModel currentSceneDataModel, ApiSceneControlElementModel[] actionModelArray)
        {
            List<SceneCommandModel> cmdModelWithUIList = new List<SceneCommandModel>();
            foreach (ApiSceneControlElementModel actionModel in actionModelArray)
            {
                cmdModelWithUIList.Add(actionModel.CreateSceneCommandModel());
            }

            if (cmdModelWithUIList.Count > 1)
            {
                //NOTE: By designer, the commands show order can be arbitary.
                //      In this time, sort by same type - Desginer suggest that these command are used as layer.
                //      Thus, it is beter for commands to be shown with designer's orginal settings.
                //      Layer will have this UX meaning: low layer command will show first at the center from high layer command. 
                cmdModelWithUIList.Sort((i, j) =>
                {
                    // Subtracting the enum values orders types ascending. List.Sort is not a
                    // stable sort, so commands of the same type may change their relative order.
                    return (int)i.type - (int)j.type;
                });
            }

            currentSceneDataModel.commandWithUI = cmdModelWithUIList.ToArray();
        }

        /// <summary>
        /// Fills each scene's linkedScenes from relatedSceneIds and keeps only ids that match a
        /// converted scene. Finally it removes resource id 0 from every scene.
        /// </summary>
        private static void ConvertApiV5Root_PostProcess(ApiARootModel finalRootApiModel, ConvertedRootDataModel finalRootData)
        {
            // Process linked scenec data
            foreach (ApiSceneModel apiSceneModel in finalRootApiModel.scenes)
            {
                // The lookup relies on sceneDataList having been built from this same scenes array
                // by ConvertApiV5Root.
                SceneDataModel currSceneDataModel = finalRootData.GetSceneById(apiSceneModel.sceneId);
                currSceneDataModel.linkedScenes.UnionWith(apiSceneModel.relatedSceneIds);

                // The loop walks a copy because removing from linkedScenes while enumerating it
                // would throw. For example, a link to scene 42 when no scene 42 was converted is
                // dropped.
                HashSet<int> copyLinkedScenes = new HashSet<int>(currSceneDataModel.linkedScenes);
                foreach (int relatedSceneId in copyLinkedScenes)
                {
                    if (finalRootData.GetSceneById(relatedSceneId)== null)
                    {
                        // Remove from Data Set
                        currSceneDataModel.linkedScenes.Remove(relatedSceneId);
                    }
                }
            }

            //Remove id 0 in required resource dict
            foreach(var scene in finalRootData.sceneDataList)
            {
               // This runs after the missing-media loop. An id 0 that a hotspot required without a
               // matching media entry is therefore already in mediaSourceDeleteSet, and an id 0
               // present in the media table is also stripped from every scene here.
               scene.RemoveRequiredResource(0);
            }
        }
    }
}
