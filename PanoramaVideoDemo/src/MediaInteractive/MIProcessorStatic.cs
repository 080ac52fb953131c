/*
 * Shows every created element at once, with no timing, subject only to each element's
 * SetShowAllowed result. A logic value change only sets a flag, and the next
 * UpdateMediaInteraction applies the show rules again and then clears it. Pause and resume are
 * ignored. A null time reference is passed to the base class.
 */
using PanoramaVideoDemo.Utility;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive
{
    /// <summary>
    /// Static type media interactive processor.
    /// Show all MI elements in the beginning.
    /// </summary>
    public class MIProcessorStatic : MIManagerProcesserBase
    {
        private bool refreshSignal;

        public MIProcessorStatic(MIDefineObject defineObject, Transform parent)
            : base(defineObject, parent, null)
        {
            AppLogicCenter.ValueChangedEvent += LogicValueChanged;
        }

        public override void Dispose()
        {
            AppLogicCenter.ValueChangedEvent -= LogicValueChanged;
        }

        private void LogicValueChanged(string obj)
        {
            // Set from the event and handled during the next per-frame update.
            refreshSignal = true;
        }

        public override void OnApplicationPause(bool pause)
        {
            //Do nothing
        }

        /// <summary>
        /// Remember to set data and create all elements before this.
        /// </summary>
        public override void StartShowMediaInteraction()
        {
            // The same pass both shows elements that are now allowed and hides elements that no
            // longer are, so it also serves as the refresh.
            foreach (MIElementBase mie in generatedElements)
            {
                if (mie.SetShowAllowed())
                {
                    if (!mie.showed)
                    {
                        mie.SetShow(true);
                    }
                }
                else
                {
                    if (mie.showed)
                    {
                        mie.SetShow(false);
                    }
                }
            }
        }

        public override void UpdateMediaInteraction()
        {
            if (refreshSignal)
            {
                StartShowMediaInteraction();
                refreshSignal = false;
            }
        }
    }
}
