/*
 * Fades a CanvasGroup by writing the animation value from SimpleSwitchAnimationBase straight into
 * its alpha, at a speed set in the inspector. When switchInteractable is set, the group's
 * interactable flag follows the on/off status that the base class passes in.
 */
using UnityEngine;

#pragma warning disable CS0618 // Type or member is obsolete

namespace PanoramaVideoDemo
{
    [RequireComponent(typeof(CanvasGroup))]
    public class SimpleCanvasGroupAnimation : GalvaRio.ExComponent.SimpleSwitchAnimationBase
    {
        #region Inspector
        [SerializeField, Range(1f, 15f)] private float animValueSpeed = 6;
        #endregion Inspector

        #region External accessible data
        protected override float valueSpeed { get { return animValueSpeed; } }
        #endregion External accessible data

        #region Local Data
        /// <summary>
        /// When false, the group's interactable flag is never changed by this component.
        /// </summary>
        [SerializeField] private bool switchInteractable;
        private CanvasGroup canvasGroup;
        #endregion Local Data

        #region Unity Event
        protected override void Awake()
        {
            base.Awake();
            canvasGroup = GetComponent<CanvasGroup>();
        }
        #endregion Unity Event

        #region Child Call
        protected override void UpdateValue(float value)
        {
            canvasGroup.alpha = value;
        }

        protected override void SetOnOffStatus(bool status)
        {
            // The base class handles the status first; only then is interactable optionally
            // updated.
            base.SetOnOffStatus(status);
            if (switchInteractable)
            {
                canvasGroup.interactable = status;
            }
        }
        #endregion Child Call
    }
}

#pragma warning restore CS0618 // Type or member is obsolete
