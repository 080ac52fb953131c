/*
 * Polls Unity input axes each frame and reports them to the bound axis reactions. AddAxisAction
 * registers an axis id against an action name and fills four dictionaries keyed by that id, which
 * Update reads together. Awake must run first so those dictionaries exist. For each registered
 * axis, Update sends every value change to each reaction. It fires a one-shot trigger when the
 * value first rises above the threshold, and re-arms it once the value falls back to the threshold
 * or below.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public class AxisInputDevice : InputDevice, IInputSource<AxisInputReaction>
    {
        /// <summary>
        /// An axis must be strictly above this value to fire a trigger. With 0.2, a reading of 0.2
        /// does not trigger but 0.21 does.
        /// </summary>
        [SerializeField, Range(0, 1)]
        private float actionTriggerThreshold = 0.2f;

        protected HashSet<AxisInputReaction> bindedAxisReactionSet = new HashSet<AxisInputReaction>();

        protected Dictionary<int, string> axisIdNameDict;
        protected Dictionary<int, string> axisIdActionDict;
        protected Dictionary<int, float> axisIdCurrentValueDict;
        /// <summary>
        /// Per axis, true from the moment a trigger fires until the value drops back to the
        /// threshold. This keeps a held axis from triggering every frame.
        /// </summary>
        protected Dictionary<int, bool> axisIdActionTriggerStatDict;


        protected override void Awake()
        {
            base.Awake();
            axisIdActionDict = new Dictionary<int, string>();
            axisIdCurrentValueDict = new Dictionary<int, float>();
            axisIdNameDict = new Dictionary<int, string>();
            axisIdActionTriggerStatDict = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Re-adding an existing id overwrites its action and resets its stored value to 0 and its
        /// trigger flag, so the next Update reports the current reading as a change.
        /// </summary>
        public void AddAxisAction(int axisId, string actionName)
        {
            axisIdActionDict[axisId] = actionName;
            axisIdCurrentValueDict[axisId] = 0.0f;
            axisIdNameDict[axisId] = InputConstant.Axis_Name_ID(axisId);
            axisIdActionTriggerStatDict[axisId] = false;
        }

        public void AddAxisActionDict(Dictionary<int, string> newDict)
        {
            foreach (KeyValuePair<int, string> pair in newDict)
            { AddAxisAction(pair.Key, pair.Value); }
        }

        void Update()
        {
            foreach (KeyValuePair<int, string> pair in axisIdActionDict)
            {
                // Check is axis value changed.
                float newValue = Input.GetAxis(axisIdNameDict[pair.Key]);
                // This is an exact float comparison, so any difference, however small, counts as a
                // change and is sent to every reaction.
                if (axisIdCurrentValueDict[pair.Key] != newValue)
                {
                    axisIdCurrentValueDict[pair.Key] = newValue;
                    foreach (AxisInputReaction reaction in bindedAxisReactionSet)
                    {
                        reaction.AxisValueChanged(pair.Value, newValue);
                    }
                }

                // Check is real value greater than threshold(action trigger).
                if (axisIdCurrentValueDict[pair.Key] > actionTriggerThreshold)
                {
                    // Only the first frame above the threshold fires; later frames above it are
                    // ignored until the reset branch clears the flag. Only values above the
                    // threshold count, so negative readings never fire.
                    if (!axisIdActionTriggerStatDict[pair.Key])
                    {
                        axisIdActionTriggerStatDict[pair.Key] = true;
                        foreach (AxisInputReaction reaction in bindedAxisReactionSet)
                        {
                            reaction.AxisActionTrigger(pair.Value);
                        }
                    }
                }
                else
                {
                    if (axisIdActionTriggerStatDict[pair.Key])
                    {
                        axisIdActionTriggerStatDict[pair.Key] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Casts the concrete set to the requested type; the cast yields null when T is not
        /// AxisInputReaction.
        /// </summary>
        protected override HashSet<T> GetBindedReactionSet<T>() { return bindedAxisReactionSet as HashSet<T>; }

        public void BindReaction(AxisInputReaction reaction) { BindReactionBase(reaction); }

        public void UnbindReaction(AxisInputReaction reaction) { UnbindReactionBase(reaction); }

        protected override void ClearAllReaction() { ClearBindedReaction<AxisInputReaction>(); }

        protected override void RefreshAllReaction() { RefreshBindedReaction<AxisInputReaction>(); }
    }
}
