/*
 * Base for hotspot scene elements. SetAdditionalData turns the "HotspotModel" entry into a
 * HotspotData model. That model then decides whether the element may show, whether it activates on
 * its own when shown, and what activation does. A static current-hotspot reference makes sure only
 * one hotspot's content is active at a time. Activating one hotspot closes the previous one first,
 * and the video is paused or resumed to match. Subclasses add their own data through
 * SetExtraHotspotData and reach activation through OnFeatureTrigger and OnFeatureClose.
 */
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.Analytics;
using GalvaRio.ObjectPool;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public abstract class HotspotElementBase : MIElementBase
    {
        /// <summary>
        /// Shared by all hotspots. It holds the single hotspot whose content is active now, or
        /// null.
        /// </summary>
        protected static HotspotElementBase currentShowHotspot = null;
        /// <summary>
        /// Set only while a new hotspot is closing the previous one, so the closing hotspot can see
        /// who takes over.
        /// </summary>
        protected static HotspotElementBase newShowHotspot = null;

        [Header("HotspotElementBase")]
        [SerializeField] protected Transform parentContainer = null;

        public HotspotData model { get; protected set; }
        public bool contentActivated { get; protected set; }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            // The dictionary indexer throws if the "HotspotModel" key is missing, so callers must
            // always supply it.
            var hotspotObj = additionalData["HotspotModel"];
            this.model = AppUtility.JObjectToObject<HotspotData>(hotspotObj);

            // Runs after the model is set, so overrides can read it.
            SetExtraHotspotData(this.model);
        }

        protected virtual void SetExtraHotspotData(HotspotData _model) { }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            if (info != null)
            {
                AddInfo("Audio id=" + model.audioContent.audioSourceId);
                AddInfo("marker icon id=" + model.markerIconSourceId);
                AddInfo("image id=" + model.imgSourceId);
            }
        }

        public override bool SetShowAllowed()
        {
            // With no conditions, or no "showIf" entry, the hotspot is always allowed to show.
            if (model.logicConditionDict != null && model.logicConditionDict.Count > 0)
            {
                if (model.logicConditionDict.ContainsKey("showIf"))
                {
                    bool show = true;
                    foreach (var condition in model.logicConditionDict["showIf"])
                    {
                        // All conditions are ANDed. Because && short-circuits, conditions after
                        // the first false one are not checked. An empty "showIf" list gives true.
                        show = show && AppLogicCenter.IsConditionTrue(condition);
                    }
                    return show;
                }
            }
            return true;
        }

        protected override void SetShow_Impl(bool show)
        {
            base.SetShow_Impl(show);
            // Activation is only handled after init, so showing during setup does not start
            // content.
            if (initCalled)
            {
                if (model != null)
                {
                    if (show && model.autoplay)
                    {
                        ActivateContent(true, true);
                    }
                }
                // Hiding always closes the content, even without autoplay.
                if (!show)
                {
                    ActivateContent(false, true);
                }
            }
        }

        /// <summary>
        /// Keeps one active hotspot at a time. For example, if A is active and B activates,
        /// newShowHotspot is set to B, then A closes. If B also pauses video, A sees this and does
        /// not resume playback. Only then does B become current and pause.
        /// </summary>
        public virtual void ActivateContent(bool show, bool immediate = false)
        {
            if (show)
            {
                newShowHotspot = this;
                if (currentShowHotspot != null && currentShowHotspot != this)
                {
                    currentShowHotspot.ActivateContent(false, false);
                }
                currentShowHotspot = this;
                newShowHotspot = null;
            }
            else if (currentShowHotspot == this)
            {
                currentShowHotspot = null;
            }

            if (model != null)
            {
                if (model.pauseVideo)
                {
                    if (show)
                    {
                        CommandExecuter.ExecuteCommand(CommandType.pause, null);
                    }
                    else if(contentActivated && (newShowHotspot == null || !newShowHotspot.model.pauseVideo))
                    {
                        CommandExecuter.ExecuteCommand(CommandType.playContinue, null);
                    }
                }

                ActivateContent_TriggerLogic(show);
            }
            // Set last, so the resume check above reads the previous state.
            contentActivated = show;
        }

        protected void ActivateContent_TriggerLogic(bool shouldActivate)
        {
            // Actions run only on activation; closing triggers nothing.
            if (model.logicActionEventDict != null && model.logicActionEventDict.Count > 0)
            {
                if (shouldActivate && model.logicActionEventDict.ContainsKey("onActivate"))
                {
                    foreach (var action in model.logicActionEventDict["onActivate"])
                    {
                        // Only setVar is handled; any other action type is skipped.
                        switch (action.type)
                        {
                            case LogicActionModel.ActionType.setVar:
                                // setVar expects at least two parameters, read in this order:
                                // operation and then value (the variable is idStr).
                                AppLogicCenter.SetValue(action.idStr, action.parameters[0].ToString(), action.parameters[1].ToString());
                                break;
                        }
                    }
                }
            }
        }

        // == Callback Delegates ==
        protected virtual void OnFeatureTrigger()
        {
            FireAnalyticEvent("Activate");
            ActivateContent(true);
        }

        protected virtual void OnFeatureClose()
        {
            FireAnalyticEvent("Deactivate");
            ActivateContent(false);
        }

        /// <summary>
        /// Logs nothing when no model is loaded. The hotspot type name and label are the event's
        /// category and label.
        /// </summary>
        protected virtual void FireAnalyticEvent(string action, int value = 0)
        {
            if (model != null)
            {
                AppAnalytic.LogMediaInteractive(model.type.ToString(), action, model.label, value);
            }
        }
    }
}
