/*
 * Collects a UnityWebRequest's downloaded bytes in a MemoryStream, serves them as raw bytes or
 * UTF-8 text, and calls a finish callback when the download completes. The callback runs before
 * the stream is disposed. ToArray still works on a disposed MemoryStream, so GetData and GetText
 * keep returning the bytes afterwards.
 */
using UnityEngine.Networking;
using UnityEngine.Events;
using System.IO;
using System.Text;

namespace GalvaRio.Network
{
    public class TempDownloadHandler : DownloadHandlerScript
    {
        private UnityAction finishCallback;
        MemoryStream memoryStream;

        public TempDownloadHandler(UnityAction finishedAction)
        {
            finishCallback = finishedAction;
            memoryStream = new MemoryStream();
        }

        protected override void CompleteContent()
        {
            base.CompleteContent();
            if (null != finishCallback)
            {
                finishCallback();
            }

            memoryStream.Dispose();
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            memoryStream.Write(data, 0, dataLength);
            return base.ReceiveData(data, dataLength);
        }

        protected override string GetText()
        {
            return Encoding.UTF8.GetString(memoryStream.ToArray());
        }

        protected override byte[] GetData()
        {
            return memoryStream.ToArray();
        }
    }

}
