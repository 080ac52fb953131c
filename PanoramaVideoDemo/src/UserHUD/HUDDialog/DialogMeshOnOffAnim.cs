/*
 * Drives a dialog's show and hide animation: each animation value scales the target uniformly and
 * sets the alpha of its renderers and texts, while the colliders follow only the on/off status.
 */
using GalvaRio.ExComponent;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UserHUD.HUDDialog
{
    public class DialogMeshOnOffAnim: SimpleSwitchAnimationBase
    {
        [SerializeField]
        private Transform targetTransform;
        [SerializeField]
        private RendererController[] renderControllerGroup;
        [SerializeField]
        private BoxCollider[] colliderGroup;
        [SerializeField]
        private TextMeshPro[] textGroup;

        protected override void UpdateValue(float value)
        {
            // A value of 0 collapses the target to zero scale; 0.5 gives half scale at half alpha.
            targetTransform.localScale = new Vector3(value, value, value);

            foreach (var item in renderControllerGroup)
            {
                item.SetAlphaOverride(value);
            }

            foreach (var item in textGroup)
            {
                item.alpha = value;
            }
        }

        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);

            // Colliders are not touched per frame in UpdateValue, only here with the on/off
            // status.
            foreach (var item in colliderGroup)
            {
                item.enabled = status;
            }
        }
    }
}
