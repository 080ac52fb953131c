/*
 * Fades a group of interactive HUD elements and their trigger button in opposite directions from
 * one animated value. SetTrigger and SetElements register the targets. Each value passed to
 * UpdateValue goes to every element's transparency, and its complement goes to the trigger's
 * alpha. Switching on or off also turns element interactivity on or off.
 */
using System.Collections.Generic;
using MEC;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.UserControl;

namespace PanoramaVideoDemo.UserHUD
{
    public class HUDWorldFadeAnimation : SimpleSwitchAnimationBase
    {
        private InteractiveMeshButton trigger;

        public void SetTrigger(InteractiveMeshButton newTrigger)
        {
            trigger = newTrigger;
        }

        List<MIControlElementBase> elementList = new List<MIControlElementBase>();

        public void SetElements(List<MIControlElementBase> newList)
        {
            // The list is copied, so later changes to the caller's list do not affect which
            // elements animate.
            elementList.Clear();
            foreach (MIControlElementBase element in newList)
            {
                elementList.Add(element);
            }

            // Applies the current value at once, so newly set elements match the animation state
            // without waiting for the next update.
            UpdateValue(currentValue); // NOTE: init
        }

        protected override void UpdateValue(float value)
        {
            if (elementList != null && elementList.Count > 0)
            {
                foreach (MIControlElementBase element in elementList)
                {
                    element.SetTransparent(value);
                }
            }
            // With value 0.25, the elements get transparency 0.25 and the trigger gets alpha 0.75,
            // so one shows as the other hides.
            if (trigger != null) trigger.SetViewAlpha(1f - value); // 透明度反向
        }

        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);

            if (elementList != null && elementList.Count > 0)
            {
                foreach (MIControlElementBase element in elementList)
                {
                    element.SetInteractable(status);
                }
            }
        }
    }
}
