/*
 * Loads the scene's image through CacheManager, lets a subclass turn it into display textures, and
 * shows the first one on the media mesh, or the default background on failure. LoadSceneMedia
 * starts a coroutine that raises loadingCount and requests the texture. Both the success and
 * failure callbacks end in SetImage, which checks the size, applies or falls back, reports errors,
 * and a frame later lowers loadingCount. LoadMediaMesh fills viewAngle, which SetImage passes to
 * the mesh with the image size.
 */
using GalvaRio;
using GalvaRio.Network;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.SceneImage
{
    /// <summary>
    /// 圖片場景共用腳本
    /// </summary>
    public abstract class ImageSceneScriptBase : MediaSceneScriptBase
    {
        [Header("ImageSceneScriptBase")]
        [SerializeField] private Texture2D defaultBackgroundTexture;
        /// <summary>
        /// Set by the fail callback or the size check and read only in SetImage's error detail;
        /// nothing here resets it between loads.
        /// </summary>
        protected string loadFailReason = string.Empty;
        /// <summary>
        /// Stays a zero vector unless LoadMediaMesh finds a non-empty viewParameter.
        /// </summary>
        protected Vector2 viewAngle = new Vector2();

        /// <summary>
        /// Subclasses must return at least one texture, because the success callback reads index 0.
        /// </summary>
        protected abstract Texture2D[] ProcessMediaImage(Texture2D loadedTexture);

        protected override void LoadMediaMesh()
        {
            base.LoadMediaMesh();

            // Same defaults as the video scene: 360 by 180 when a key is missing, 0 when a value
            // fails to parse.
            if (usedMediaSource.viewParameter != null && usedMediaSource.viewParameter.Count > 0)
            {
                string xKey = MediaViewTypeParameter.xAngle.ToString();
                string yKey = MediaViewTypeParameter.yAngle.ToString();

                float x = 360f;
                if (usedMediaSource.viewParameter.ContainsKey(xKey))
                {
                    float.TryParse(usedMediaSource.viewParameter[xKey], out x);
                }
                float y = 180f;
                if (usedMediaSource.viewParameter.ContainsKey(yKey))
                {
                    float.TryParse(usedMediaSource.viewParameter[yKey], out y);
                }

                // Example: a viewParameter holding only xAngle "180" gives (180, 180).
                viewAngle = new Vector2(x, y);
            }
        }

        protected override void LoadSceneMedia()
        {
            // The image loads asynchronously; the scene counts as loading from the moment the
            // coroutine raises loadingCount.
            StartCoroutine(LoadMediaImageCoroutine());
        }

        /// <summary>
        /// Pairs with SetImageFinished: every path ends in SetImage, which starts the decrement.
        /// </summary>
        protected IEnumerator LoadMediaImageCoroutine()
        {
            loadingCount += 1;
            yield return null;
            yield return null;

            // Bilinear filtering, anisotropic level 4 and no mipmaps are requested. The result
            // arrives later through one of the two callbacks below.
            CacheManager.RetrieveUnityObjAsync<Texture2D>(mediaFileUrl, mediaFileUrl.fileName, this, LoadMediaImage_Success, LoadMediaImage_Fail, new Dictionary<string, object>()
            {
                { "FilterMode", FilterMode.Bilinear },
                { "AnisoLevel", 4 },
                { "EnableMipmap", false }
            });
        }

        protected void LoadMediaImage_Success(Texture2D loadedTexture)
        {
            // Only the first processed texture is shown.
            SetImage(ProcessMediaImage(loadedTexture)[0]);
        }

        protected void LoadMediaImage_Fail(string msg)
        {
            loadFailReason = msg;
            SetImage(null);
        }

        protected override void LoadMediaInteraction_InitManager()
        {
            // Image scenes use the still processor driven by timeRef, not a player timer.
            mediaInteractiveManager.CreateProcessor(MIProcessorType.still, timeRef);
        }

        protected void SetImage(Texture2D imageMain, params Texture2D[] imageSubArray)
        {
            // Unity's overloaded equality reports a destroyed object as null, so a callback
            // arriving after destruction stops here.
            if (gameObject == null)
            {
                return;
            }

            bool valid = true;

            if (imageMain != null)
            {
                // A texture larger than the GPU limit on either side is rejected and the default
                // background is shown instead.
                if (imageMain.width > SystemInfo.maxTextureSize || imageMain.height > SystemInfo.maxTextureSize)
                {
                    loadFailReason = "image size too big";
                    valid = false;
                }
            }
            else
            {
                valid = false;
            }

            if (valid)
            {
                meshController?.SetMediaRendererTexture(imageMain);
                // The mesh is sized from the texture's pixel dimensions together with the view
                // angle.
                meshController?.SetMediaMeshParameter(new Vector2(imageMain.width, imageMain.height), viewAngle);
            }
            else
            {
                //套用預設背景圖做為兜底
                meshController?.SetMediaRendererTexture(defaultBackgroundTexture);

                string errorMsg = string.Empty;
                // An empty or whitespace URL is reported as missing media; any other failure is
                // reported as unplayable.
                if (string.IsNullOrWhiteSpace(mediaFileUrl.url))
                {
                    errorMsg = LocalizeReader.GetString("Error_Media_Not_Exist");
                }
                else
                {
                    errorMsg = LocalizeReader.GetString("Error_Image_NotPlayable");
                }

                // usedScene is dereferenced here, so an image failure with no scene data throws.
                ErrorCallback.Invoke(AppErrorConstant.ERROR_SCENE_IMAGE, errorMsg,
                    string.Format("ImageSceneScriptBase.SetImage(): image can't be show. reason={0} Scene id={1}\r\n url={2}", loadFailReason, usedScene.id, mediaFileUrl));
            }

            // Started on both the valid and the fallback path, so every load that reaches here
            // lowers loadingCount once.
            StartCoroutine(SetImageFinished());
        }

        protected IEnumerator SetImageFinished()
        {
            // One frame is given for the texture to be applied before loading is counted as done.
            yield return null;

            loadingCount -= 1;
        }
    }
}
