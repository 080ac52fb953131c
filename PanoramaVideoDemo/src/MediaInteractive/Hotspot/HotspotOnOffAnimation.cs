using GalvaRio;
using GalvaRio.ExComponent;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    /// <summary>
    /// Canvas twin of HotspotMeshOnOffAnimation: the trigger icon shrinks while the content box
    /// grows. The content box is active only while on or switching.
    /// </summary>
    public class HotspotOnOffAnimation : SimpleSwitchAnimationBase
    {
        [Header("HotspotOnOffAnimation")]
        [SerializeField]
        protected Transform iconTransform;

        protected RectTransform contentBox;

        /// <summary>
        /// The switch is fully on at an animation value of 1 and fully off at 0.
        /// </summary>
        protected override float thresholdStatusOn => 1.0f;

        protected override float thresholdStatusOff => 0.0f;

        /// <summary>
        /// The new box takes the current state at once: its scale and whether it is active.
        /// </summary>
        public void SetContentBox(RectTransform newContentBox)
        {
            contentBox = newContentBox;
            UpdateValue(currentValue);
            contentBox.gameObject.SetActive(isOn);
        }

        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);
            if (contentBox != null)
            {
                contentBox.gameObject.SetActive(status);
            }
        }

        /// <summary>
        /// The box must be active during the transition so it can be seen while it scales.
        /// </summary>
        protected override void Switch_Begin(bool statusOnOff)
        {
            base.Switch_Begin(statusOnOff);
            if (contentBox != null)
            {
                contentBox.gameObject.SetActive(true);
            }
        }

        protected override void UpdateValue(float value)
        {
            if (iconTransform != null)
            {
                // The icon scales the opposite way to the content: at onValue it is offValue.
                float iconScale = value.Mapping(offValue, onValue, onValue, offValue);
                iconTransform.localScale = new Vector3(iconScale, iconScale, iconScale);
            }
            if (contentBox != null)
            {
                contentBox.localScale = new Vector3(value, value, value);
            }
        }
    }
}
