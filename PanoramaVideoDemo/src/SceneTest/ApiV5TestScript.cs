/*
 * Fetches an API v5 root from a URL typed by the user and writes validation problems in the
 * returned scene data to on-screen text. The start button calls the communication service. On
 * success it stores the raw and converted models and runs the checks; on failure it prints the
 * error. Each problem appends one line to the deserialize panel. The clear flag of OutputResult
 * decides whether a message replaces or extends the panel text. Success is announced only when the
 * panel is blank after the checks.
 */
using System;
using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.ApiV5;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace PanoramaVideoDemo.SceneTest {
    public class ApiV5TestScript : MonoBehaviour
    {
        [SerializeField] private InputField apiInput;
        [SerializeField] private Button startButton;
        [SerializeField] private Text apiResponseOutput;
        [SerializeField] private Text apiDeserializeOutput;
        
        private ApiARootModel apiRootModel;
        private ConvertedRootDataModel convertedRootModel;
        
        void Awake()
        {
            // Registered in Awake, so each Awake adds one click listener.
            startButton.onClick.AddListener(StartTest);
        }

        void StartTest() {
            string urlStr = apiInput.text;
            apiRootModel = null;
            
            // Results come back only through the success and error callbacks passed here.
            APICommunicationService.RetrieveAPIV5Root(urlStr, CommunicationResponse, OutputInternetError);
        }

        /// <summary>
        /// Responses of up to 15100 characters are shown verbatim. Longer ones are replaced by a
        /// short note.
        /// </summary>
        void CommunicationResponse(string resp, ApiARootModel newApiModel, ConvertedRootDataModel newConvertedModel) {

            // output raw response
            if(resp.Length <= 15100)
                apiResponseOutput.text = resp;
            else
                apiResponseOutput.text = "response is too long to show here.";

            apiRootModel = newApiModel;
            convertedRootModel = newConvertedModel;
            
            // TestRootJsonObj writes problem lines into apiDeserializeOutput. The check below
            // relies on that text to decide success.
            TestRootJsonObj();
            
            // report success when no error has been output
            if(apiDeserializeOutput.text.Trim().Equals(""))
                OutputResult("looks good, no error", true);
        }

        void TestRootJsonObj() {
            // With either model missing, the panel keeps its previous text. The success line then
            // appears only if that text was already blank.
            if (apiRootModel == null || convertedRootModel == null) {
                return;
            }
            
            // Clears the panel, leaving only a line break, which Trim ignores in the success
            // check.
            OutputResult("", true);
            
            // scene
            if (convertedRootModel.sceneDataList == null || convertedRootModel.sceneDataList.Count <= 0) {
                // An empty scene list is reported, and the remaining checks still run.
                OutputResult("Scene is empty!", false);
            }
            
            // start media
            if (apiRootModel.GetStartMedia() == null) {
                // Reports the configured start scene when the root model cannot resolve it.
                OutputResult(String.Format("start media not found,  startMedia={0}", apiRootModel.settings.startScene), false);
            }
            
            // parse each scene, and output wrong entries
            foreach (var scene in convertedRootModel.sceneDataList) {
                // command ui
                var combinedCommands = new List<SceneCommandModel>();
                // The UI commands and the start and end commands go into one list so each gets the
                // same jump-target check.
                if(scene.commandWithUI != null)
                    combinedCommands.AddRange(scene.commandWithUI);
                if(scene.startSceneCommand != null)
                    combinedCommands.Add(scene.startSceneCommand);
                if(scene.endSceneCommand != null)
                    combinedCommands.Add(scene.endSceneCommand);

                // test combined commands
                if (combinedCommands.Count > 0) {
                    foreach (var command in combinedCommands) {
                        // Only these four navigation types carry a scene target that is checked
                        // here.
                        if (command.type == CommandType.back ||
                            command.type == CommandType.forward ||
                            command.type == CommandType.home ||
                            command.type == CommandType.previous
                        ) {
                            // The null-conditional chain yields null when parameters or the entry
                            // is missing, and null > 0 is false. So only positive target ids are
                            // looked up; missing, zero or negative ids are skipped.
                            if (command.parameters?.targetSceneEntry?.targetSceneId > 0 &&
                                apiRootModel.GetMedia(command.parameters.targetSceneEntry.targetSceneId) == null
                            ) {
                                OutputResult(
                                    String.Format(
                                        "controls jump targetMediaId not found, attr.targetMediaId={0} scene id={1}",
                                        command.parameters.targetSceneEntry.targetSceneId,
                                        scene.id
                                    )
                                    , false
                                );
                            }
                        }
                    }
                }
                
                // mi
                if (scene.mediaInteractions != null && scene.mediaInteractions.Length > 0) {
                    foreach (var mi in scene.mediaInteractions) {
                        if (mi.miAdditionalData.ContainsKey("HotspotModel")) {
                            // Hotspot data is stored under the "HotspotModel" key and cast to
                            // HotspotData.
                            var hotspotData = (HotspotData)mi.miAdditionalData["HotspotModel"];

                            // trigger types
                            if (hotspotData.markerTrigger != HotspotTriggerType.gazeDelay &&
                                hotspotData.markerTrigger != HotspotTriggerType.instant
                            ) {
                                OutputResult(String.Format("hotspots marker trigger obsolete, marker.trigger={0}, type={1}, scene id={2}",
                                    hotspotData.markerTrigger,
                                    hotspotData.type,
                                    scene.id), 
                                    false
                                );
                            }

                            // url is correct
                            if (hotspotData.type == HotspotType.externalLink && GalvaRioUtility.IsUrlValid(hotspotData.webUrl) == false) {
                                OutputResult(String.Format("hotspots attributes url not valid, attributes.url={0}, type={1}, scene id={2}",
                                    hotspotData.webUrl,
                                    hotspotData.type,
                                    scene.id), 
                                    false);
                            } else if (hotspotData.type == HotspotType.mediaLink && apiRootModel.GetMedia(hotspotData.sceneEntry.targetSceneId) == null) {
                                OutputResult(String.Format("hotspots attributes targetMediaId not found, attributes.targetMediaId={0}, type={1}, scene id={2}",
                                    hotspotData.sceneEntry.targetSceneId,
                                    hotspotData.type,
                                    scene.id), 
                                    false);
                            }
                        }        
                    }
                }
                
                // we shouldn't have any scene with source id = 0
                if (scene.mediaSourceId == 0) {
                    // A zero source id is reported directly. For any other id, TestMediaSource
                    // writes its own reason first, and the next branch adds a line naming the
                    // scene, so one bad source produces two lines.
                    OutputResult(String.Format("media source is 0!!!, scene id={0}", scene.id), false);
                } else if (TestMediaSource(scene.mediaSourceId, true) == false) {
                    OutputResult(String.Format("media source showed above is not valid, scene id={0}", scene.id), false);
                }
            }
        }

        /// <summary>
        /// Checks in order that the source is present and non-null, that its raw URL is valid, and,
        /// when requireTranscoding is set, that the HD, FullHD and 4k URLs are all valid. 3k is not
        /// required. The method stops at the first failure with one message and returns false.
        /// </summary>
        bool TestMediaSource(int targetId, bool requireTranscoding) {
            if (convertedRootModel.mediaSourceDict.ContainsKey(targetId) == false || convertedRootModel.mediaSourceDict[targetId] == null) {
                OutputResult(
                    String.Format("media source not found, target media Id={0}", targetId),
                    false
                );
                
                return false;
            }

            var source = convertedRootModel.mediaSourceDict[targetId];
            if (GalvaRioUtility.IsUrlValid(source.GetUrlStruct(MediaQualityType.raw).url) == false) {
                OutputResult(
                    String.Format("media source raw not valid, media source id={0}", source.id),
                    false
                );
                
                return false;
            }

            if (requireTranscoding) {
                if (GalvaRioUtility.IsUrlValid(source.GetUrlStruct(MediaQualityType.resHD).url) == false ||
                    GalvaRioUtility.IsUrlValid(source.GetUrlStruct(MediaQualityType.resFullHD).url) == false ||
                    GalvaRioUtility.IsUrlValid(source.GetUrlStruct(MediaQualityType.res4k).url) == false
                ) {
                    OutputResult(
                        String.Format("media source video transcoding not work!!!, media source id={0}", source.id),
                        false
                    );
                    return false;
                }                
            }

            return true;
        }

        /// <summary>
        /// errorCode and userMessage are not shown. The technical message and stack trace replace
        /// the panel content.
        /// </summary>
        void OutputInternetError(int errorCode, string userMessage, string techMessage = "", string stackTrace = "") {
            OutputResult("Internet or Server failed \r\n msg=" + techMessage + "\r\n" + stackTrace, true);
        }

        /// <summary>
        /// clear=true replaces the panel text and false appends to it. Every message ends with
        /// CRLF.
        /// </summary>
        void OutputResult(string message, bool clear = true) {
            // clear and show
            if (clear)
                apiDeserializeOutput.text = "";
            
            apiDeserializeOutput.text += message + "\r\n";

        }
    }
}
