/*
 * Fades a menu's content box in and out while scaling its icon the other way, both driven by the
 * value the base on/off animation passes to UpdateValue. Either target may be unset and is then
 * skipped.
 */
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MenuOnOffAnim : HotspotOnOffAnimation
    {
        #region Variables
        [SerializeField]
        private CanvasGroup contentBoxCanvasGroup;
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the serialized content box at runtime, so later animation steps fade the new
        /// canvas group instead.
        /// </summary>
        public void SetContentBoxCanvasGroup(CanvasGroup newCG)
        {
            contentBoxCanvasGroup = newCG;
        }
        
        /// <summary>
        /// Scale runs opposite to alpha: the value is mapped from the off..on range onto on..off.
        /// </summary>
        protected override void UpdateValue(float value)
        {
            float scaleSizeRatio = MethodExtend.Mapping(value, offValue, onValue, onValue, offValue);
            if (iconTransform != null)
            {
                iconTransform.localScale = new Vector3(scaleSizeRatio, scaleSizeRatio, scaleSizeRatio);
            }

            if (contentBoxCanvasGroup != null)
            {
                // Alpha takes the raw animation value, while the icon scale uses the mirrored one.
                contentBoxCanvasGroup.alpha = value;
            }
        }
        #endregion
    }
}
