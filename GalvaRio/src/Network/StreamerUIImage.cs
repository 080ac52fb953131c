/*
 * Shows a Sprite fetched by key on a UI Image. It downloads the sprite directly when caching is
 * off or local storage is unavailable and otherwise goes through CacheManager; either way it then
 * sets the sprite and reports success.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace GalvaRio.Network
{
    public class StreamerUIImage : ContentStreamerBaseComponent
    {
        [SerializeField]
        private Image targetImage;

        #region Overide

        public void StartRetrieveImage(object _mediaKey, System.Action successCallback, System.Action<string> failCallback, Dictionary<string, object> param = null)
        {
            SetInitialParameter(_mediaKey, successCallback, failCallback);

            if (noCache || !PlatformSpec.hasLocalStorage)
            {
                DataLoader.Create<Sprite>(url, SetImage, failCallback, true, param);
            }
            else
            {
                // Unlike the direct path, cache failures go to the base class's OnFail rather than
                // straight to failCallback.
                CacheManager.RetrieveUnityObjAsync<Sprite>(mediaKey, useContext == null ? this : useContext, SetImage, OnFail, param);
            }
        }
        #endregion

        private void SetImage(Sprite sprite)
        {
            // Restores the full opacity that ClearContent removed.
            targetImage.color = Color.white;
            targetImage.sprite = sprite;
            this.OnSuccess();
        }

        public override void ClearContent()
        {
            targetImage.sprite = null;
            // Fully transparent, so the Image with no sprite does not draw a solid rectangle.
            targetImage.color = new Color(0, 0, 0, 0);
        }
    }

}
