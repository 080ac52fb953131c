/*
 * Downloads an image with UnityWebRequestTexture and delivers it as a Texture2D or a Sprite,
 * depending on T. The filter mode, anisotropic level and mipmap choice from the constructor are
 * applied in LoadFinished_RetrieveData. The request is treated as failed either when the base
 * reports an error or when the decoded texture matches a specific 8x8 pattern. GetLoadedData<U>
 * can return either form from one download and creates the sprite on first request.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    public class DataLoader_Texture<T> : DataLoader_SpecialUnityWebRequest<T> where T : class
    {
        /// <summary>
        /// Cached sprite, created once by GenerateSprite and then reused by
        /// GetLoadedData&lt;Sprite&gt;.
        /// </summary>
        private Sprite loadedSprite;
        private Texture2D loadedTexture;
        private FilterMode targetFilterMode;
        private bool enableMipmap;
        private int targetAnisoLevel;


        public DataLoader_Texture(string _url, Action<T> _successCallBack, Action<string> _errorCallback, FilterMode _filterMode, int _anisoLevel, bool _mipmap, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
            this.targetFilterMode = _filterMode;
            this.targetAnisoLevel = _anisoLevel;
            this.enableMipmap = _mipmap;
            this.StartLoad();
        }

        /// <summary>
        /// Retrieves the texture downloaded by the request.
        /// </summary>
        private Texture2D GetTextureFromRequest()
        {
            return DownloadHandlerTexture.GetContent(this.uwr);
        }


        // Called before download start.
        protected override bool IsTypeValid()
        {
            return typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite);
        }

        protected override bool  IsRequestError()
        {
            if (base.IsRequestError()) return true;

            Texture2D tex = GetTextureFromRequest();

            // A texture counts as unreadable when it is 8 by 8 and its pixel at (4,4) equals red.
            // A 16 by 16 texture, or an 8 by 8 one with a blue centre, passes.
            if (tex.width == 8 && tex.height == 8 && MethodExtend.EqualColor(tex.GetPixel(4, 4), Color.red))
            {
                Debug.LogError("DataLoader_Texture<T>.GetLoadedData<U>() the file seems have unsupported format.");
                return true;
            }

            return false;
        }

        public override U GetLoadedData<U>()
        {
            // The texture is returned even when T is Sprite, since LoadFinished_RetrieveData
            // always fills loadedTexture.
            if (typeof(U) == typeof(Texture2D))
                return this.loadedTexture as U;
            if (typeof(U) == typeof(Sprite))
            {
                // A sprite is built on demand when the load produced only a texture, that is when
                // T is Texture2D.
                if (this.loadedSprite == null) this.GenerateSprite();
                return this.loadedSprite as U;
            }
            else
            {
                Debug.LogErrorFormat("DataLoader_Texture<T>.GetLoadedData<U>() This is not an texture or sprite type! requested Type={0}", typeof(U));
                return null;
            }
        }


        protected override void StartLoad_SendRequest()
        {
            this.uwr = UnityWebRequestTexture.GetTexture(url);
            this.loadOperation = this.uwr.SendWebRequest();
        }

        private IEnumerator StartLoad_SendRequest_Delay()
        {
            yield return null; // Leave 1 frame to flush any memory leakage.
            this.uwr = UnityWebRequestTexture.GetTexture(url);

            yield return null; // Leave 1 frame to flush any memory leakage.
            this.loadOperation = this.uwr.SendWebRequest();
        }

        // Called after download is done.
        protected override void LoadFinished_RetrieveData()
        {
            // For mipmaps, a new texture is created with a mip chain, and the raw bytes are
            // decoded into it again. The downloaded texture is then destroyed so it does not stay
            // in memory alongside the copy.
            if (this.enableMipmap)
            {
                Texture2D downloadTexture = GetTextureFromRequest();
                this.loadedTexture = new Texture2D(downloadTexture.width, downloadTexture.height, downloadTexture.format, true);
                this.loadedTexture.LoadImage(this.uwr.downloadHandler.data);
                UnityEngine.Object.Destroy(downloadTexture);
            }
            else
                this.loadedTexture = GetTextureFromRequest();

            this.loadedTexture.filterMode = this.targetFilterMode;
            this.loadedTexture.anisoLevel = this.targetAnisoLevel;
            this.loadedTexture.wrapMode = TextureWrapMode.Clamp;
            // Apply uploads the new settings; passing enableMipmap recalculates the mip levels
            // only when a mip chain exists.
            this.loadedTexture.Apply(this.enableMipmap);

            if (typeof(T) == typeof(Texture2D))
                this.loadedData = this.loadedTexture as T;
            else if (typeof(T) == typeof(Sprite))
            {
                this.GenerateSprite();
                this.loadedData = this.loadedSprite as T;
            }
        }

        // Generator
        private void GenerateSprite()
        {
            // The sprite covers the full texture and has its pivot at the bottom-left corner
            // (0,0).
            this.loadedSprite = Sprite.Create(this.loadedTexture, new Rect(0, 0, this.loadedTexture.width, this.loadedTexture.height), new Vector2());
        }
    }
}
