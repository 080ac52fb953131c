using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.Hotspot.ThreeDim;
using PanoramaVideoDemo.Service;
using UnityEngine;

namespace PanoramaVideoDemo.Model.ApiV5
{
    /// <summary>
    /// Converts one downloaded hotspot into a runtime interaction model and records every media id
    /// and quality level it needs before the scene can be shown.
    /// </summary>
    public class ApiSceneHotspotModel
    {
        public string type { set; get; }

        // get data form attributes attributes
        [JsonConverter(typeof(JsonObjectIgnoreArrayConverter<ApiSceneHotspotAttributeModel>))]
        public ApiSceneHotspotAttributeModel attributes { set; get; }
        public ApiSceneHotspotMarkerModel marker { set; get; }
        public ApiSceneHotspotLogicModel logic { set; get; }

        /// <summary>
        /// collection of all media (id) this object requires
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, HashSet<MediaQualityType>> requiredResources { get; private set; }

        /// <summary>
        /// Ensures the id key exists even when no quality types are passed, so later qualities for
        /// the same source land in one set and duplicates collapse.
        /// </summary>
        private void AddRequiredResource(int rId, params MediaQualityType[] rTypes)
        {
            if (requiredResources == null)
            {
                requiredResources = new Dictionary<int, HashSet<MediaQualityType>>();
            }

            // NOTE: id itself will be added in any case, so that every quality type of the same source id can
            // added into the same set
            if (!requiredResources.ContainsKey(rId))
            {
                requiredResources.Add(rId, new HashSet<MediaQualityType>());
            }

            // NOTE: we dont need to add anymore if rTypes is null or empty
            if (rTypes == null || rTypes.Length == 0)
            {
                return;
            }

            foreach (var type in rTypes)
            {
                requiredResources[rId].Add(type);
            }
        }

        /// <summary>
        /// Expects marker to be non-null, since it is read unconditionally; sourceDataDict decides
        /// which referenced media ids are usable, and ids absent from it are skipped rather than
        /// failing.
        /// </summary>
        public MediaInteractionDataModel CreateMIData(Dictionary<int, MediaSourceData> sourceDataDict)
        {
            var hsType = type;

            // create HIs data from model
            MediaInteractionDataModel miData = new MediaInteractionDataModel(hsType);

            // NOTE: std data
            // create physical data
            miData.SetPhysicData(new Vector2(marker.posLon, marker.posLat),
                new Vector3(HotspotHelper.CalculateMeshSize(marker.iconSize), HotspotHelper.CalculateMeshSize(marker.iconSize)), marker.posDis); // icon size is just sample
            // Start and end times come straight from the marker in milliseconds; the third
            // argument is always false here.
            miData.CreateTimeData(marker.startTimeMS, marker.endTimeMS, false);

            // NOTE: marker thumb is required
            AddRequiredResource(marker.icon, MediaQualityType.thumb);

            // NOTE: create hs data with everything except actions
            HotspotData hsData = CreateHotspotData();

            // NOTE: hs data required resources
            // icon image media
            hsData.markerIconSourceId = marker.icon;

            // NOTE: if the type is video box, we use video url to create required resource and set video
            if (hsType.Equals(HotspotType.videoBox.ToString()))
            {
                // video source
                if (sourceDataDict.ContainsKey(attributes.videoUrl))
                {
                    // The video box branch reads attributes without a null check, unlike the
                    // branch below, so a video box must carry attributes.
                    hsData.videoContent.videoSourceId = attributes.videoUrl;
                    // calculate target video quality
                    var targetVideoQuality =
                        MediaQualityHelperService.GetTargetQuality_Hotspot(HotspotType.videoBox, new Vector2(hsData.contentSize, hsData.contentSize), marker.posDis);
                    // Quality is resolved against the known source data, so a quality level is
                    // only requested once the source is confirmed to exist in the dictionary.
                    AddRequiredResource(hsData.videoContent.videoSourceId,
                        MediaQualityHelperService.GetQuality(sourceDataDict[hsData.videoContent.videoSourceId],
                            targetVideoQuality));
                }
            }
            // NOTE: it is all kinda optional
            else if (attributes != null)
            {
                // image source id
                if (sourceDataDict.ContainsKey(attributes.imgUrl))
                {
                    // This lookup uses contentSize, which CreateHotspotData already filled from
                    // attributes.sizeValue; the order of these steps matters.
                    hsData.imgSourceId = attributes.imgUrl;
                    // calculate target image quality
                    var targetImageQuality =
                        MediaQualityHelperService.GetTargetQuality_Hotspot(HotspotType.imageBox,  new Vector2(hsData.contentSize, hsData.contentSize), marker.posDis);
                    AddRequiredResource(hsData.imgSourceId,
                        MediaQualityHelperService.GetQuality(sourceDataDict[hsData.imgSourceId],
                            targetImageQuality));
                }

                // audio source id
                if (sourceDataDict.ContainsKey(attributes.audioUrl))
                {
                    hsData.audioContent.audioSourceId = attributes.audioUrl;
                    // Audio gets no target size, so null is passed as the quality hint.
                    AddRequiredResource(hsData.audioContent.audioSourceId, MediaQualityHelperService.GetQuality_Audio(null));
                }
            }

            // HotspotData is designed to have everything within one model
            // we have to rebuild it to use
            miData.miAdditionalData.Add("HotspotModel", hsData);

            // Menu, quiz and settings hotspots dereference attributes directly, so for these types
            // attributes must be present.
            if(hsType.Equals(HotspotType.menu.ToString()))
            {
                // add menu data
                SceneMenuDataModel menuData = attributes.CreateMenuDataModel();
                // Indexes richMenuArray by the same index as elements, so the menu data built from
                // attributes must have at least as many entries as elements.
                for(int i = 0;i < attributes.elements.Length; ++ i)
                {
                    // Elements whose cover id is not a known source keep no cover id and add no
                    // required resource.
                    if (!sourceDataDict.ContainsKey(attributes.elements[i].coverUrl))
                    {
                        continue;
                    }

                    AddRequiredResource(attributes.elements[i].coverUrl, MediaQualityType.thumb);
                    menuData.richMenuArray[i].coverImageMediaId = attributes.elements[i].coverUrl;
                }

                // save into dict
                miData.miAdditionalData.Add("MenuModel", menuData);
            }

            // NOTE: quiz is separate. onclick event is not same as other hotspot, no coin event. it has answer events
            if (hsType.Equals(HotspotType.quiz.ToString()))
            {
                // Answers are matched by index: answerData.answers must be at least as long as
                // attributes.answers.
                HotspotData_Quiz answerData = attributes.CreateQuizHotspotData();
                
                for (int i = 0; i < attributes.answers.Length; i++)
                {
                    if (!sourceDataDict.ContainsKey(attributes.answers[i].audioUrl))
                    {
                        continue;
                    }


                    // Answer audio replaces any content in that slot, never loops, and follows the
                    // hotspot-wide dontSpatialize flag with the answer's own volume.
                    answerData.answers[i].audioContent = new AudioContentModel()
                    {
                        audioLoop = false,
                        audioSpatialize = !attributes.dontSpatialize,
                        audioSourceId = attributes.answers[i].audioUrl,
                        audioVolumePercent = attributes.answers[i].volume
                    };
                    
                    AddRequiredResource(attributes.answers[i].audioUrl,
                        MediaQualityHelperService.GetQuality_Audio(null));
                }

                // save data into dict with corresponding keys
                miData.miAdditionalData.Add("HotspotQuizModel", answerData);
            }

            // Settings panels need no media, so nothing is added to requiredResources.
            if(hsType.Equals(HotspotType.settings.ToString()))
            {
                SettingPanelDataModel panelData = attributes.CreateSettingPanelData();
                miData.miAdditionalData.Add("SettingModel", panelData);
            }


            // get 3dBox type
            if (hsType.Equals("custom") && attributes != null &&
                attributes.customType != null &&
                attributes.customType.Equals(ThreeDimConstant.KEY_HSType_ThreeDBox))
            {
                // The generic "custom" type is swapped for the 3D box type so later lookups by
                // type see the specific kind.
                miData.SetNewType(ThreeDimConstant.KEY_HSType_ThreeDBox);

                // Mesh offset and rotation come from strings parsed by AppUtility.ParseVector3.
                var aMetaMeshData =
                    new MeshContentModel(attributes.threeDModelContentId)
                    {
                        scaleFactor = attributes.scaleFactor,
                        positionOffset = AppUtility.ParseVector3(attributes.meshPosition),
                        rotation = AppUtility.ParseVector3(attributes.meshRotation)
                    };
                miData.miAdditionalData.Add(ThreeDimConstant.KEY_ThreeDModelData, aMetaMeshData);

                //mesh content needed
                AddRequiredResource(attributes.threeDModelContentId,MediaQualityType.unspecified);
            }

            return miData;
        }

        /// <summary>
        /// Builds everything except quiz, menu and media-source wiring; unknown type strings become
        /// HotspotType.unspecified and an unknown labelShow becomes notShow.
        /// </summary>
        private HotspotData CreateHotspotData()
        {
            HotspotData hsData = new HotspotData();

            // NOTE: std hs data
            // type
            hsData.type = AppUtility.ParseStringToEnum<HotspotType>(type, HotspotType.unspecified);
            // label info
            hsData.label = marker.label;
            hsData.labelShow = AppUtility.ParseStringToEnum<HotspotLabelShowType>(marker.labelShow, HotspotLabelShowType.notShow);
            // trigger & play
            hsData.markerTrigger = marker.triggerType;
            hsData.autoplay = marker.autoplay;
            // close button
            hsData.hideCloseButton = marker.hideCloseBtn;

            // NOTE: other data (mostly aka thethe content/effects)
            if (attributes != null)
            {
                hsData.closeAfterPlay = attributes.closeAfterPlay;

                hsData.webUrl = attributes.url;
                
                // An attribute colour theme wins; only an empty or null one falls back to the
                // marker theme, and both default to Light if unparsable. With no attributes at
                // all, colorTheme is left untouched.
                if (!string.IsNullOrEmpty(attributes.colorTheme))
                {
                    hsData.colorTheme =
                        AppUtility.ParseStringToEnum<HotspotColorTheme>(attributes.colorTheme,
                            HotspotColorTheme.Light);
                }
                else
                {
                    hsData.colorTheme =
                        AppUtility.ParseStringToEnum<HotspotColorTheme>(marker.colorTheme,
                        HotspotColorTheme.Light);    
                }

                // text
                hsData.sceneEntry.targetSceneId = attributes.targetMediaId;
                hsData.sceneEntry.targetSceneStartTimeMs = attributes.startTimeMS;
                hsData.textTitle = attributes.title;
                hsData.textContent = attributes.content;
                // audio
                hsData.audioContent.audioLoop = attributes.audioLoop;
                hsData.audioContent.audioVolumePercent = attributes.volume;
                // Spatialization is stored inverted: the source flag says dontSpatialize, the
                // model says spatialize, for both audio and video.
                hsData.audioContent.audioSpatialize = !attributes.dontSpatialize;
                // video
                hsData.videoContent.audioSpatialize = !attributes.dontSpatialize;
                hsData.videoContent.videoVolumePercent = attributes.volume;
                hsData.videoContent.showControl = attributes.showControls;

                hsData.contentSize = attributes.sizeValue;

                hsData.pauseVideo = attributes.pauseVideo;
            }

            // NOTE: logic
            if (logic != null)
            {
                // ALERT: mimimal implementation for v5
                // handle conditions (condition will be added into logicConditionDict)
                if (logic.conditions != null)
                {
                    // handle showif
                    if (logic.conditions.showIf != null)
                    {
                        // collect conditions
                        if (!hsData.logicConditionDict.ContainsKey("showIf"))
                        {
                            // Conditions are appended, never replaced, so existing showIf entries
                            // in the dictionary are kept.
                            hsData.logicConditionDict.Add("showIf", new List<LogicConditionTokenModel>());
                        }
                        foreach (var aCondition in logic.conditions.showIf)
                        {
                            hsData.logicConditionDict["showIf"].Add(aCondition.CreateConditionTokenModel());
                        }
                    }
                }
                
                // handle action events (action events will be added into logicActionEventDict)
                if (logic.events != null)
                {
                    // onActivate event
                    if (logic.events.onActivate != null)
                    {
                        // add onActivate actions
                        if (!hsData.logicActionEventDict.ContainsKey("onActivate"))
                        {
                            // Only onActivate is read from events; actions are appended in source
                            // order.
                            hsData.logicActionEventDict.Add("onActivate", new List<LogicActionModel>());
                        }
                        foreach (var anAction in logic.events.onActivate)
                        {
                            hsData.logicActionEventDict["onActivate"].Add(anAction.CreateLogicActionModel());
                        }
                    }
                }
            }

            return hsData;
        }
    }
}
