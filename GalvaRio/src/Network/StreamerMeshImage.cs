/*
 * Gets a texture for a media key, by download or from the cache, and shows it on a MeshRenderer
 * through a MaterialPropertyBlock, so the renderer's shared material is not changed.
 * StartRetrieveImage hands the key and callbacks to the base class, then either downloads from url
 * or asks CacheManager. Successful results from both paths end in RetrieveTexture_Success, which
 * keeps the texture, applies it and reports success. ClearContent drops the texture and shows
 * defaultColor.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalvaRio.Network
{
    public class StreamerMeshImage : ContentStreamerBaseComponent
    {
        [SerializeField]
        private MeshRenderer targetRenderer;
        [SerializeField]
        private Color defaultColor;

        private Texture2D loadedTexture;
        private MaterialPropertyBlock propertyBlock;

        private void Awake()
        {
            if(null == propertyBlock)
            {
                propertyBlock = new MaterialPropertyBlock();
            }
        }

        private void SetPropertyBlock(Color newColor, Texture2D newTex = null)
        {
            if(null == targetRenderer)
            {
                return;
            }

            // Covers a call made before Awake has run.
            if(null == propertyBlock)
            {
                propertyBlock = new MaterialPropertyBlock();
            }
            // Clearing first removes an earlier _MainTex override, so a call with no texture lets
            // the material's own texture show again.
            propertyBlock.Clear();
            if(null != newTex)
            {
                propertyBlock.SetTexture("_MainTex", newTex);
            }
            propertyBlock.SetColor("_Color", newColor);
            targetRenderer.SetPropertyBlock(propertyBlock);
        }

        public void SetInitialValue(Color _defaultColor)
        {
            // Only updates the stored color; the new color shows at the next ClearContent.
            defaultColor = _defaultColor;
        }

        #region Overide

        public void StartRetrieveImage( object _mediaKey, System.Action successCallback, System.Action<string> failCallback, Dictionary<string, object> param = null )
        {
            StartRetrieveImage(_mediaKey, null, successCallback, failCallback, param);
        }

        public void StartRetrieveImage(object _mediaKey, string fileName, System.Action successCallback, System.Action<string> failCallback, Dictionary<string, object> param = null)
        {
            SetInitialParameter(_mediaKey, successCallback, failCallback);

            // Downloads directly when caching is disabled, the platform has no local storage, or
            // no cache file name is given. The overload without fileName always takes this path.
            if (noCache || !PlatformSpec.hasLocalStorage || string.IsNullOrEmpty(fileName))
            {
                DataLoader.Create<Texture2D>(url, RetrieveTexture_Success, failCallback, true, param);
            }
            else
            {
                // Uses useContext to run the load when it is set, otherwise this component.
                // Failures go straight to failCallback on both paths.
                CacheManager.RetrieveUnityObjAsync<Texture2D>(mediaKey, fileName, useContext == null ? this : useContext, RetrieveTexture_Success, failCallback, param);
            }
        }

        private void RetrieveTexture_Success( Texture2D newTexture )
        {
            loadedTexture = newTexture;
            SetImage(newTexture);
            this.OnSuccess();
        }
        #endregion

        public void SetImage(Texture2D newTexture)
        {
            if (null == targetRenderer || null == newTexture)
            {
                return;
            }

            // White with the texture, whereas ClearContent uses defaultColor with no texture.
            SetPropertyBlock(Color.white, newTexture);
        }

        public Texture2D GetTexture()
        {
            // Null until a load succeeds, and null again after ClearContent.
            return loadedTexture;
        }

        public override void ClearContent()
        {
            loadedTexture = null;
            SetPropertyBlock(defaultColor, null);
        }
    }

}
