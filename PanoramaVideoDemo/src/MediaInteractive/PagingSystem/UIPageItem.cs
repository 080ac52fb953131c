/*
 * UI page item that positions through a RectTransform and fades through a CanvasGroup. Input is
 * turned off while the page is nearly invisible.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public class UIPageItem : PagingItemBase
    {
        [SerializeField] private RectTransform rectTransform = null;
        [SerializeField] private CanvasGroup canvasGroup = null;

        protected override Transform GetPageTransform()
        {
            return rectTransform;
        }

        public override void SetFadeValue(float targetValue)
        {
            canvasGroup.alpha = targetValue;
            // Below 0.1 alpha the page stops taking input, so a page fading out or hidden cannot
            // be clicked. The checks avoid setting a value that is already in place.
            if(targetValue < 0.1)
            {
                if(canvasGroup.interactable)
                {
                    canvasGroup.interactable = false;
                }
            }
            else
            {
                if(!canvasGroup.interactable)
                {
                    canvasGroup.interactable = true;
                }
            }
        }

        public override float GetFadeValue()
        {
            return canvasGroup.alpha;
        }
    }
}
