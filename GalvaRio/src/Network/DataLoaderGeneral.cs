/*
 * Downloads a URL with a plain GET UnityWebRequest and turns the raw bytes into T through a
 * converter function. The converter is either supplied by the caller or picked by
 * SelectKnownConverter for string, Texture2D, Sprite or byte[]. The constructor settles the
 * converter before it starts the load. The overridden hooks report the request's completion and
 * error state to DataLoader<T>. LoadFinished_RetrieveData keeps the raw bytes in loadedByte, then
 * converts them into loadedData. When no converter fits T, the error callback runs and no request
 * is sent.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// Simplified UnityWebRequest.
    /// Loading text, texture, sprite etc. by building-in converter.
    /// </summary>
    public class DataLoaderGeneral<T> : DataLoader<T> where T : class
    {
        protected UnityWebRequest www;
        protected Func<byte[], T> dataConverter;
        /// <summary>
        /// Raw response body, kept after conversion so subclasses can read it again, as JsonLoader
        /// does for its raw-text callback.
        /// </summary>
        protected byte[] loadedByte;

        public DataLoaderGeneral(string _url, Action<T> _successCallBack, Action<string> _errorCallback, Func<byte[], T> _converter, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
            // If the loader is already finished as failed once the base constructor returns, no
            // converter is chosen and no request is sent.
            if (this.finished && this.success == false) return;

            this.dataConverter = _converter;
            if (this.dataConverter == null)
                this.SelectKnownConverter();

            if (this.dataConverter == null)
            {
                this.SetError("DataLoader: Converter is empty and it's not a known convertable type. Type=" + typeof(T));
                this.InvokeErrorCallback();
                return;
            }

            this.StartLoad();
        }

        /// <summary>
        /// Selects a built-in converter for known types (string, Texture2D, Sprite, byte[]).
        /// </summary>
        protected void SelectKnownConverter()
        {
            // Exact type comparison: a type that is only related to a listed one, such as T =
            // object or T = Texture, gets no converter and ends in the error branch of the
            // constructor.
            if (typeof(T) == typeof(string))
            {
                this.dataConverter = ToStringConverter;
            }
            else if (typeof(T) == typeof(Texture2D))
            {
                this.dataConverter = ToTexture2DConverter;
            }
            else if (typeof(T) == typeof(Sprite))
            {
                this.dataConverter = ToSpriteConverter;
            }
            else if (typeof(T) == typeof(byte[]))
            {
                this.dataConverter = OriginalData;
            }
        }


        protected override void StartLoad_SendRequest()
        {
            this.www = UnityWebRequest.Get(this.url);
            this.loadOperation = this.www.SendWebRequest();
        }

        protected override bool IsRequestDone()
        {
            // Before StartLoad_SendRequest has created the request, the load reads as not done
            // instead of throwing.
            if (this.www == null) return false;
            return this.www.isDone;
        }

        protected override bool IsRequestError()
        {
            return !string.IsNullOrEmpty(this.www.error);
        }

        protected override string GetErrorMessage()
        {
            return this.www.error;
        }

        // Called after download is done.
        protected override void LoadFinished_RetrieveData()
        {
            this.loadedByte = this.www.downloadHandler.data;
            // Whatever the converter returns becomes loadedData, including null from
            // ToTexture2DConverter's size check.
            this.loadedData = this.dataConverter(this.loadedByte);
        }

        protected override void DisposeResource()
        {
            this.www.Dispose();
            base.DisposeResource();
        }

        // Converters
        private T ToStringConverter(byte[] inputData)
        {
            // With Encoding.UTF8, invalid byte sequences become replacement characters rather than
            // throwing.
            return System.Text.Encoding.UTF8.GetString(inputData) as T;
        }

        private T ToTexture2DConverter(byte[] inputData)
        {
            TextureFormat textureFormat = TextureFormat.RGBA32;

            // Apple platforms create the texture as PVRTC_RGBA4 instead of RGBA32. The 2x2 size is
            // only a placeholder that LoadImage replaces with the decoded image size.
            if (PlatformSpec.IsApple()) textureFormat = TextureFormat.PVRTC_RGBA4;

            Texture2D tex = new Texture2D(2, 2, textureFormat, false);
            tex.LoadImage(inputData);

            //For those error of some Texture2D, jpg pictures are not accessible by filter mode and wrap mode.
            if (tex.width < 9 && tex.height < 9)
            {
                Debug.LogWarning("UnityObjectLoader texture has error.");
                return null;
            }

            return tex as T;
        }

        private T ToSpriteConverter(byte[] inputData)
        {
            TextureFormat textureFormat = TextureFormat.RGBA32;

            if (PlatformSpec.IsApple()) textureFormat = TextureFormat.PVRTC_RGBA4;

            Texture2D tex = new Texture2D(2, 2, textureFormat, false);
            tex.LoadImage(inputData);

            if (tex == null) return null;

            tex.wrapMode = TextureWrapMode.Clamp;
            // The sprite spans the whole texture, and new Vector2() puts its pivot at the
            // bottom-left corner (0,0).
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2()) as T;
        }

        private T OriginalData(byte[] inputData)
        {
            // Hands back the downloaded array itself, without copying it.
            return inputData as T;
        }
    }
}
