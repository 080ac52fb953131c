/*
 * Builds and runs loaders that turn a URL into a typed Unity asset. The static Create picks the
 * concrete loader from the requested type: Texture2D and Sprite get a texture loader set up from
 * an optional parameter dictionary, AudioClip gets an audio loader, and any other type gets a
 * general loader. DataLoader<T> holds the result and two multicast callbacks. StartLoad has the
 * subclass send the request, then either waits for Unity's completion event or spins until
 * IsRequestDone. LoadFinished then sets success, fills loadedData and invokes either the finish
 * callbacks or the error callbacks, after which DisposeResource clears both.
 */
using System;
using System.Collections.Generic;
using GalvaRio.IO;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Paring a C# class to a Main-thread-only class. i.e. Texture2D class for Texture2D(from C#) which can only be used in MainThread. 
    /// Normally all process to load a media is similar: 
    /// 1. Load resource - network or local file 
    ///     copy from network to local file, (for base class Texture2D, RestConnection is enough, for media class, i.e. Texture2D, need extract to Texture2D not relate RestConnection)
    /// 2. Convert resource to defined (client) object. 
    /// Might differs on how to retrieve data from network. 
    /// </summary>
    public abstract class DataLoader : LoaderBase
    {
        /// <summary>
        /// Keys that callers may put in the parameterDict passed to Create; a texture loader reads
        /// the first three and an audio loader reads AudioType.
        /// </summary>
        public const string Parameter_Texture_FilterMode = "FilterMode";
        public const string Parameter_Texture_EnableMipmap = "EnableMipmap";
        public const string Parameter_Texture_AnisoLevel = "AnisoLevel";

        public const string Parameter_Audio_AudioType = "AudioType";

        protected AsyncOperation loadOperation;

        public static DataLoader Create<T>(string _url, Action<T> _successCallBack, Action<string> _errorCallback, bool _asyncLoad = true, 
            Dictionary<string, object> parameterDict = null) where T: class
        {
            // Texture defaults are Bilinear filtering, aniso level 1 and mipmaps on; a Sprite
            // request uses the same texture path.
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite))
            {
                FilterMode _targetFilterMode = FilterMode.Bilinear;
                int _targetAnisoLevel = 1;
                bool _enableMipmap = true;
                // Each key that is present is converted with GalvaRioUtility.ObjectToT, which also
                // receives the matching default; absent keys keep the default.
                if (parameterDict != null && parameterDict.Count > 0)
                {
                    if (parameterDict.ContainsKey(Parameter_Texture_FilterMode))
                        _targetFilterMode = GalvaRioUtility.ObjectToT<FilterMode>(parameterDict[Parameter_Texture_FilterMode], FilterMode.Bilinear); 
                    if (parameterDict.ContainsKey(Parameter_Texture_AnisoLevel))
                        _targetAnisoLevel = GalvaRioUtility.ObjectToT<int>(parameterDict[Parameter_Texture_AnisoLevel], 1);
                    if (parameterDict.ContainsKey(Parameter_Texture_EnableMipmap))
                        _enableMipmap = GalvaRioUtility.ObjectToT<bool>(parameterDict[Parameter_Texture_EnableMipmap], true);
                }
                return new DataLoader_Texture<T>(_url, _successCallBack, _errorCallback, _targetFilterMode, _targetAnisoLevel, _enableMipmap, _asyncLoad);
            }
            if (typeof(T) == typeof(AudioClip))
            {
                // Audio defaults to MPEG unless parameterDict supplies Parameter_Audio_AudioType.
                AudioType _targetAudioType = AudioType.MPEG;
                if (parameterDict != null && parameterDict.Count > 0 && parameterDict.ContainsKey(Parameter_Audio_AudioType))
                    _targetAudioType = GalvaRioUtility.ObjectToT<AudioType>(parameterDict[Parameter_Audio_AudioType], AudioType.MPEG);
                return new DataLoader_AudioClip<T>(_url, _successCallBack, _errorCallback, _targetAudioType, _asyncLoad);
            }
            // Every type other than texture, sprite and audio falls back to the general loader,
            // which gets null as its fourth argument.
            return new DataLoaderGeneral<T>(_url, _successCallBack, _errorCallback, null, _asyncLoad);
        }

        public override bool isAsync { get; protected set; }

        protected DataLoader(string _url) :base(_url)
        {
        }

        /// <summary>
        /// Lets the cache, which holds loaders as the non-generic DataLoader, read a result or add
        /// callbacks without knowing the loader's T.
        /// </summary>
        public abstract U GetLoadedData<U>() where U : class;

        public abstract void AddCallback<U>(Action<U> _finishCallback, Action<string> _errorCallback) where U : class;
    }

    public abstract class DataLoader<T> : DataLoader where T: class
    {
        public T loadedData { get; protected set; }

        protected event Action<T> finishCallback;
        protected event Action<string> errorCallback;

        /// <summary>
        /// DONT call this directly, use method in base class
        /// </summary>
        protected DataLoader(string _url, Action<T> _successCallBack, Action<string> _errorCallback, bool _asyncLoad = true) : base(_url)
        {
            // On an invalid type or URL the error callback runs synchronously inside the
            // constructor, before Create returns, and the callbacks and isAsync are left unset.
            if(!IsTypeValid())
            {
                SetError("DataLoader: type is not valid, type=" + typeof(T));
                if (_errorCallback != null)
                    _errorCallback(errorMessage);
                return;
            }
            if(!GalvaRioUtility.IsUrlValid(_url))
            {
                SetError("DataLoader: url not valid");
                if (_errorCallback != null)
                    _errorCallback(errorMessage);
                return;
            }
            loadedData = default(T);
            finishCallback = _successCallBack;
            errorCallback = _errorCallback;
            isAsync = _asyncLoad;
        }

        protected virtual bool IsTypeValid()
        {
            return true;
        }

        protected void ClearCallback()
        {
            finishCallback = null;
            errorCallback = null;
        }

        /// <summary>
        /// Unlike the typed overload, this adds callbacks even after the loader has finished; each
        /// finish callback is wrapped so that it receives GetLoadedData&lt;U&gt;() rather than the
        /// T value.
        /// </summary>
        public override void AddCallback<U>(Action<U> _finishCallback, Action<string> _errorCallback)
        {
            if(_errorCallback != null)
                errorCallback += _errorCallback;
            if(_finishCallback != null)
                finishCallback += (t) =>_finishCallback(GetLoadedData<U>());
        }

        public void AddCallback(Action<T> _finishCallback, Action<string> _errorCallback)
        {
            if (!finished)
            {
                if (_finishCallback != null)
                    finishCallback += _finishCallback;
                if (_errorCallback != null)
                    errorCallback += _errorCallback;
            }
        }

        public T GetLoadedData()
        {
            return loadedData;
        }

        public override U GetLoadedData<U>()
        {
            // Requires exact type equality, so a Sprite loader asked for Texture2D logs an error
            // and returns null.
            if(typeof(T) == typeof(U))
            {
                return loadedData as U;
            }
            Debug.LogErrorFormat("DataLoader<T>.GetLoadedData<U>() type doesn't match. Loader Type={0} requested Type={1}", typeof(T), typeof(U));
            return default(U);
        }

        protected abstract void StartLoad_SendRequest();

        /// <summary>
        /// A loader that already failed is not retried, and a started loader is not sent twice.
        /// </summary>
        protected sealed override void StartLoad()
        {
            if (finished && !success)
                return;
            if (started)
                return;

            // The subclass must set loadOperation here when isAsync is true, because the
            // completion handler is attached to it next.
            StartLoad_SendRequest();

            if (isAsync)
                loadOperation.completed += DownloadOperationCompleted;
            else
                DownloadDataSync();

            // started is set only after the call, so in the synchronous path the load has already
            // finished and its callbacks have already run by this point.
            started = true;
        }

        protected abstract void LoadFinished_RetrieveData();

        protected abstract bool IsRequestDone();

        protected abstract bool IsRequestError();

        protected abstract string GetErrorMessage();

        protected override void LoadFinished()
        {
            Debug.LogFormat("{0} LoadFinished. \r\nurl={1}", GetType().Name, url);
            // success is set and the data retrieved before the finish callbacks run, so callbacks
            // can read loadedData and success.
            if (!IsRequestError())
            {
                success = true;
                LoadFinished_RetrieveData();
                InvokeFinishedCallback();
            }
            else
            {
                // The message is prefixed with the concrete loader's type name, e.g.
                // "DataLoader_Texture`1: ...".
                errorMessage = GetType().Name + ": " + GetErrorMessage();
                Debug.LogErrorFormat("{0} async failed, error={1} \r\nurl={2}", GetType().Name, GetErrorMessage(), url);
                success = false;
                InvokeErrorCallback();
            }

            // finished is raised after the callbacks, so a callback still sees finished as false.
            finished = true;
        }

        /// <summary>
        /// Blocks the calling thread in a busy loop until the subclass reports the request done.
        /// </summary>
        protected void DownloadDataSync()
        {
            while (!IsRequestDone())
            {
                continue;
            }
            LoadFinished();
            DisposeResource();
        }

        protected void DownloadOperationCompleted(AsyncOperation operation)
        {
            // Skips LoadFinished when the load has already finished, so callbacks do not run
            // twice, but resources are still released.
            if (!finished) // if DownloadDataSync() is called, finished.
            {
                LoadFinished();
            }
            DisposeResource();
        }

        /// <summary>
        /// Drops the operation reference and all callbacks and marks the loader finished; success
        /// keeps its earlier value.
        /// </summary>
        public sealed override void CancelLoad()
        {
            if (loadOperation != null)
                loadOperation = null;
            DisposeResource();
            finished = true;
        }

        /// <summary>
        /// Subclasses that override this should call the base so that callbacks are cleared.
        /// </summary>
        protected virtual void DisposeResource()
        {
            ClearCallback();
        }


        protected void InvokeFinishedCallback()
        {
            if (finishCallback != null)
                finishCallback(loadedData);
        }

        protected void InvokeErrorCallback()
        {
            if (errorCallback != null)
                errorCallback(errorMessage);
        }
    }
}
