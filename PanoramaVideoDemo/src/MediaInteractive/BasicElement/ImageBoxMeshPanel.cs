/*
 * Streams one image onto the rounded mesh panel and fits it to the panel's aspect ratio.
 * StreamImageFromUrl stores the caller's callbacks and starts retrieval; on success ImageRetrieved
 * adjusts the panel's UV scale and then calls the success callback, while a failure goes straight
 * to the caller's fail callback. ResetValue clears the image and both callbacks for pool reuse.
 */
using System;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using GalvaRio.Network;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using GalvaRio;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// 影像框uibehaviour
    /// </summary>
    public class ImageBoxMeshPanel : ContentRoundMeshBoxBase
    {
        [Header("ImageBoxMeshPanel")]
        [SerializeField]
        MeshRenderer meshRenderer;

        [SerializeField]
        protected StreamerMeshImage imageStreamer;

        // callbacks
        event Action successCallback;
        event Action<string> failCallback;

        #region Public Functions
        public override void ResetValue()
        {
            base.ResetValue();

            // image
            imageStreamer.ClearContent();

            // callback
            successCallback = null;
            failCallback = null;
        }

        /// <summary>
        /// 向某個url撈取圖片
        /// </summary>
        public void StreamImageFromUrl(object keyObj, string fileName, Action _successCallback, Action<string> _failCallback, MonoBehaviour context)
        {
            // 儲存callback
            successCallback = _successCallback;
            // Assignment replaces callbacks from any earlier call rather than adding to them.
            failCallback = _failCallback;

            //設定DataLoader context-->載入完成使用main thread
            if (context != null)
            {
                // Without a context the streamer keeps whatever context it already had.
                imageStreamer.SetContext(context);
            }

            //撈資料
            imageStreamer.StartRetrieveImage(keyObj, fileName, ImageRetrieved, failCallback, null);
        }

        /// <summary>
        /// 圖片撈取完畢
        /// </summary>
        private void ImageRetrieved()
        {
            // handle image compositions
            if(imageStreamer.GetTexture() != null)
            {
                //調整uv適應背板大小
                float panNewAspectRatio = 1.0f * bottomPanel.quadSize.x / bottomPanel.quadSize.y;
                // A 1.6 x 0.9 panel gives about 1.78 and a 1000 x 1000 image gives 1; the helper
                // turns the two ratios into UV scale factors using Expand matching.
                float imageAspectRatio = 1.0f * imageStreamer.GetTexture().width / imageStreamer.GetTexture().height;
                Vector2 newUVScaleMultiplier = GalvaRioUtility.ScaleContainerToTargetAspectRatio(panNewAspectRatio, imageAspectRatio, CanvasScaler.ScreenMatchMode.Expand);
                
                bottomPanel.uvScaleX = newUVScaleMultiplier.x;
                bottomPanel.uvScaleY = newUVScaleMultiplier.y;
                bottomPanel.UpdateMesh();
            }

            // Runs whether or not a texture came back; with none, the UV scale is left as it was.
            if (successCallback != null)
                successCallback();
        }   
        #endregion

    }
}
