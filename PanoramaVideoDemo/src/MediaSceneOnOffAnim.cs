/*
 * Fades a media scene in or out through the base switch animation. Each value the animation
 * produces drives UI alpha, light intensity and the opacity of a black blocker, while the on/off
 * status switches UI interaction at once.
 */
using System.Collections.Generic;
using GalvaRio.ExComponent;
using UnityEngine;

namespace PanoramaVideoDemo
{
    public class MediaSceneOnOffAnim : SimpleSwitchAnimationBase
    {
        [SerializeField]
        protected bool defaultOn;

        [Space(10)]
        [SerializeField]
        private MeshRenderer mediaBlocker = null;

        [SerializeField]
        private List<CanvasGroup> canvasGroup = null;

        [SerializeField]
        private Light sceneLight = null;

        protected override float valueSpeed
        {
            get { return 6; }
        }

        protected override bool defaultStatus
        {
            get { return defaultOn; }
        }

        public void SetMediaBlocker(MeshRenderer blockerRenderer)
        {
            mediaBlocker = blockerRenderer;
        }

        /// <summary>
        /// Interaction and raycast blocking change as soon as the status changes, separately from
        /// the alpha set in UpdateValue, so a panel that is switched off stops taking input right
        /// away.
        /// </summary>
        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);

            if (canvasGroup != null && canvasGroup.Count > 0)
            {
                foreach (CanvasGroup component in canvasGroup)
                {
                    if (component != null)
                    {
                        component.interactable = status;
                        component.blocksRaycasts = status;
                    }
                }
            }
        }

        /// <summary>
        /// The blocker's alpha is the inverse of value. At value 0.25 the canvases get alpha 0.25,
        /// the light gets intensity 0.25 and the blocker gets alpha 0.75, so the blocker covers the
        /// media as the scene fades out.
        /// </summary>
        protected override void UpdateValue(float value)
        {
            if (canvasGroup != null && canvasGroup.Count > 0)
            {
                foreach(CanvasGroup component in canvasGroup)
                {
                    if (component != null)
                        component.alpha = value;
                }
            }

            if(sceneLight != null)
            {
                // avoid vertexLit shader warning();
                if(value <= offValue)
                {
                    // enabled is written only when it actually changes.
                    if(sceneLight.enabled)
                        sceneLight.enabled = false;
                }
                else if (!sceneLight.enabled)
                    sceneLight.enabled = true;

                sceneLight.intensity = value;
            }

            if (mediaBlocker != null)
            {
                mediaBlocker.material.color = new Color(0, 0, 0, 1 - value);
            }
        }
    }
}
