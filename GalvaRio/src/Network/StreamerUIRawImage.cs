/*
 * Shows a texture fetched by key on a RawImage and can resize the RawImage's rect to the texture's
 * aspect ratio. StartRetrieveImage chooses a direct download or the cache, and the texture arrives
 * in SetImage. SetImage records the rect's first size and aspect ratio, restores that size before
 * each later image when scaling is on, and calls AdjustAspect. AdjustAspect always computes from
 * the recorded size, so resizes for successive images do not build on each other. ClearContent
 * blanks the image, applies defaultColor and puts the rect back to its recorded size.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace GalvaRio.Network
{
    public class StreamerUIRawImage : ContentStreamerBaseComponent
    {
        /// <summary>
        /// None keeps the rect as it is. FitParent shrinks one side so the whole texture fits
        /// inside the original rect. CropFill grows one side so the texture covers the original
        /// rect and extends past it.
        /// </summary>
        public enum ScaleType
        {
            None,
            FitParent,
            CropFill,
        }

        [SerializeField]
        private RawImage targetImage;
        [SerializeField]
        private ScaleType scaleType = ScaleType.FitParent;
        [SerializeField]
        private Color defaultColor;

        /// <summary>
        /// Zero means not yet recorded. The first SetImage fills it, and a rect that really is 0×0
        /// is recorded again at the next image.
        /// </summary>
        private Vector2 initialRectSize = Vector2.zero;
        /// <summary>
        /// Width divided by height of the recorded rect; each texture's ratio is compared against
        /// it.
        /// </summary>
        float initialAspectRatio;

        private void Awake()
        {

        }

        #region Overide

        public void StartRetrieveImage(object _mediaKey, System.Action successCallback, System.Action<string> failCallback, Dictionary<string, object> param = null)
        {
            StartRetrieveImage(_mediaKey, null, successCallback, failCallback, param);
        }

        public void StartRetrieveImage(object _mediaKey, string fileName, System.Action successCallback, System.Action<string> failCallback, Dictionary<string, object> param = null)
        {
            SetInitialParameter(_mediaKey, successCallback, failCallback);

            // Same choice as the mesh streamer: the overload without fileName always downloads
            // directly.
            if (noCache || !PlatformSpec.hasLocalStorage || string.IsNullOrEmpty( fileName) )
            {
                DataLoader.Create<Texture2D>(url, RetrieveTexture_Success, failCallback, true, param);
            }
            else
            {
                CacheManager.RetrieveUnityObjAsync<Texture2D>(mediaKey, fileName, useContext == null ? this : useContext, RetrieveTexture_Success, failCallback, param);
            }
        }

        private void RetrieveTexture_Success(Texture2D newTexture)
        {
            SetImage(newTexture);
            this.OnSuccess();
        }
        #endregion

        public void SetImage(Texture2D newTexture)
        {
            if (null == targetImage || null == newTexture)
            {
                return;
            }

            targetImage.color = Color.white;
            targetImage.texture = newTexture;
            // adjust ratio
            var targetImgAspect = 1f * newTexture.width / newTexture.height;

            if (null == targetImage.rectTransform)
            {
                return;
            }

            // The size is read only once, and a later image first restores it, so every resize starts
            // from the original rect.
            if (initialRectSize.Equals(Vector2.zero))
            {
                // Recorded only once, from whatever size the layout gives the rect at that moment.
                initialRectSize = targetImage.rectTransform.rect.size;
                initialAspectRatio = 1f * targetImage.rectTransform.rect.width / targetImage.rectTransform.rect.height;
            }
            else if (scaleType != ScaleType.None)
            {
                RestoreInitialRectSize();
            }

            // Exact float comparison, so only an identical ratio skips resizing.
            if (scaleType != ScaleType.None && targetImgAspect != initialAspectRatio)
            {
                AdjustAspect(targetImgAspect);
            }
        }

        private void AdjustAspect(float targetImgAspect)
        {
            if (scaleType == ScaleType.None || targetImgAspect == initialAspectRatio)
            {
                return;
            }
            // different from [Scale Type] options of UnityEngin.UI.Image
            // it only changes the rect size, rather than the proportion of imgae in rect.
            if (targetImgAspect > initialAspectRatio)
            {
                // decrease height
                if (scaleType == ScaleType.FitParent)
                {
                    // Texture wider than the rect: keep the original width and shrink the height.
                    // For example, a 200×100 rect (ratio 2) with a 4:1 texture gives height 200 /
                    // 4 = 50, so the rect becomes 200×50.
                    float newHeight = initialRectSize.x / targetImgAspect;
                    // SetSizeWithCurrentAnchors changes sizeDelta so the rect reaches this size
                    // under its current anchors.
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
                }
                    // increase width
                else if (scaleType == ScaleType.CropFill)
                {
                    // Keep the original height and widen: the same case gives width 100 × 4 = 400,
                    // so the rect becomes 400×100.
                    float newWidth = initialRectSize.y * targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
                }
            }
            else
            {
                // decrease width
                if (scaleType == ScaleType.FitParent)
                {
                    // Texture taller than the rect: keep the height and narrow the width. For
                    // example, a 200×100 rect with a square texture gives width 100 × 1 = 100, so
                    // the rect becomes 100×100.
                    float newWidth = initialRectSize.y * targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
                }
                    // increase height
                else if (scaleType == ScaleType.CropFill)
                {
                    // Keep the original width and grow the height: the same case gives height 200
                    // / 1 = 200, so the rect becomes 200×200.
                    float newHeight = initialRectSize.x / targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
                }
            }
        }

        public override void ClearContent()
        {
            targetImage.texture = null;
            targetImage.color = defaultColor;
            // Skipped before any image has been shown, because there is no recorded size to
            // restore yet.
            if( false == initialRectSize.Equals(Vector2.zero))
            {
                RestoreInitialRectSize();
            }
        }

        private void RestoreInitialRectSize()
        {
            // Both axes are set because AdjustAspect may have changed either one.
            targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialRectSize.x);
            targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialRectSize.y);
        }


        /// <summary>
        /// Inspector context-menu entry that logs the rect's current width and height.
        /// </summary>
        [ContextMenu("testfeature")]
        void ContextTestOutput()
        {
            Debug.LogFormat("size rects={0} {1}", targetImage.rectTransform.rect.width, targetImage.rectTransform.rect.height);
        }
    }
}
