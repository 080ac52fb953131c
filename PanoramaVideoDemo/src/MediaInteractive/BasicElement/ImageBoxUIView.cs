using System;
using GalvaRio.Network;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Canvas image box: a RawImage filled through a StreamerUIRawImage, with the close button of
    /// BaseBoxUIView.
    /// </summary>
    public class ImageBoxUIView : BaseBoxUIView
    {
        [Header("ImageBoxUIView")]
        [SerializeField] private StreamerUIRawImage imageStreamer;

        // callbacks, kept until ResetValue so a pooled box does not call back its previous owner
        event Action successCallback;
        event Action<string> failCallback;

        public override void ResetValue()
        {
            base.ResetValue();
            imageStreamer.ClearContent();
            successCallback = null;
            failCallback = null;
        }

        public void StreamImageFromUrl(object keyObj, string fileName, Action _successCallback, Action<string> _failCallback, MonoBehaviour context)
        {
            successCallback = _successCallback;
            failCallback = _failCallback;

            if (context != null)
            {
                imageStreamer.SetContext(context);
            }

            imageStreamer.StartRetrieveImage(keyObj, fileName, ImageRetrieved, ImageFailed, null);
        }

        private void ImageRetrieved()
        {
            if (successCallback != null)
                successCallback();
        }

        private void ImageFailed(string errorMsg)
        {
            Debug.LogFormat("ImageBoxUIView.ImageFailed(): image not loaded. error={0}", errorMsg);
            if (failCallback != null)
                failCallback(errorMsg);
        }
    }
}
