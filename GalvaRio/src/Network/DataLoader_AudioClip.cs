/*
 * Loads an AudioClip from a URL through UnityWebRequestMultimedia, decoding it with the AudioType
 * given to the constructor. IsTypeValid limits T to AudioClip. The request is kept in the
 * inherited uwr field, so DataLoader_SpecialUnityWebRequest handles completion, errors and
 * disposal. A decode failure leaves loadedData null instead of propagating the exception.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    public class DataLoader_AudioClip<T> : DataLoader_SpecialUnityWebRequest<T> where T : class
    {
        private AudioType audioType;

        public DataLoader_AudioClip(string _url, Action<T> _successCallBack, Action<string> _errorCallback, AudioType _audioType, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
            // audioType is assigned before StartLoad is called, because StartLoad_SendRequest
            // reads it when building the request.
            this.audioType = _audioType;
            this.StartLoad();
        }

        // Called before download start.
        protected override bool IsTypeValid()
        {
            return typeof(T) == typeof(AudioClip);
        }

        protected override void StartLoad_SendRequest()
        {
            this.uwr = UnityWebRequestMultimedia.GetAudioClip(url, audioType);
            this.loadOperation = this.uwr.SendWebRequest();
        }

        // Called after download is done.
        protected override void LoadFinished_RetrieveData()
        {
            try
            {
                // The as T cast gives null for any T other than AudioClip.
                this.loadedData = DownloadHandlerAudioClip.GetContent(uwr) as T;
            }
            catch
            {
                Debug.LogError("DataLoader_AudioClip.LoadFinished_RetrieveData(): retrieve failed.");
                this.loadedData = null;
            }
        }
    }
}
