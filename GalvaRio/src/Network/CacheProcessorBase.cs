using GalvaRio.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Resolves a key to an object in this order: finished or pending loader in memory,
    /// file-protocol URL, file in the disk cache, then a download. Loaders stay in cachedLoader
    /// until they are removed.
    /// </summary>
    public abstract class CacheProcessorBase // cache processor provide a general solution to retrieve a UnityObject from either cache or url, save to file automatically. 
    {
        public abstract string dataRootFolder { get; protected set; }
        public abstract string cacheContentFolder { get; protected set; }

        /// <summary>
        /// Calls are counted per key, but nothing here reads the count.
        /// </summary>
        protected Dictionary<object, int> keyCallCounter = new Dictionary<object, int>();
        protected Dictionary<object, DataLoader> cachedLoader = new Dictionary<object, DataLoader>();
        protected HashSet<object> keepInCache = new HashSet<object>(); // these content will not be clear by call ClearAllMemoryCache(). 

        protected CacheProcessorBase()
        {
        }

        /// <summary>
        /// Empty if can't find any cache 
        /// </summary>
        protected abstract void LoadFileList();

        protected abstract void SaveFileList();

        public abstract void AddItem(object keyObj, string filePath);

        public abstract void RemoveItems(IEnumerable<object> keyObjs);

        /// <summary>
        /// path with any prefix, so could be sent to DataLoader including UnityWebRequest(). 
        /// </summary>
        public abstract string GetCachedFilePath(object keyObj, bool withPrefix = false);

        public abstract string KeyToUrl(object keyObj);

        #region interface method

        public virtual void RetrieveUnityObjAsync<T>(object keyObj, string fileName, MonoBehaviour context, Action<T> finishCallback, Action<string> errorCallback, Dictionary<string, object> param = null) where T : class
        {
            if(!GalvaRioUtility.IsUrlValid(KeyToUrl(keyObj)))
            {
                if (errorCallback != null)
                    errorCallback("url is not valid");
                return;
            }

            if (keyCallCounter.ContainsKey(keyObj))
                keyCallCounter[keyObj]++;
            else
                keyCallCounter[keyObj] = 1;

            // Returns true when the request was handled from memory, a local URL or the disk
            // cache. Only otherwise does a download start on the caller's MonoBehaviour.
            if (RetrieveUnityObjAsync_CacheData<T>(keyObj, finishCallback, errorCallback, param))
                return;

            // if no any cache find, go internet 
            context.StartCoroutine(RetrieveUnityObjAsync_Internet<T>(keyObj, fileName, context, finishCallback, errorCallback, param));
        }

        private bool RetrieveUnityObjAsync_CacheData<T>(object keyObj, Action<T> finishCallback, Action<string> errorCallback, Dictionary<string, object> param = null) where T : class
        {
            string url = KeyToUrl(keyObj);

            // file is in memory already 
            if (cachedLoader.ContainsKey(keyObj))
            {
                // A loader still in progress takes the extra callbacks, so the same key never
                // loads twice at once.
                if (!cachedLoader[keyObj].finished)
                {
                    cachedLoader[keyObj].AddCallback(finishCallback, errorCallback);
                    return true;
                }
                else
                {
                    // A finished but failed loader falls through and is replaced by a new load
                    // below. Failures are therefore retried instead of cached.
                    if (cachedLoader[keyObj].success)
                    {
                        if (finishCallback != null)
                            finishCallback(cachedLoader[keyObj].GetLoadedData<T>());
                        return true;
                    }
                }
            }

            // file in Resources folder? 
            if (url.Contains(PlatformSpec.fileProtocol))
            {
                cachedLoader[keyObj] = DataLoader.Create<T>(url, finishCallback, errorCallback, true, param);
                return true;
            }

            // file isn't in memory, try local cache next 
            if (!string.IsNullOrEmpty(GetCachedFilePath(keyObj, true)))
            {
                // GetCachedFilePath is called twice; each call may delete a stale entry and
                // rewrite the index.
                cachedLoader[keyObj] = DataLoader.Create<T>(GetCachedFilePath(keyObj, true), finishCallback, errorCallback, true, param);
                return true;
            }

            return false;
        }

        IEnumerator RetrieveUnityObjAsync_Internet<T>(object keyObj, string fileName, MonoBehaviour context, Action<T> finishCallback, Action<string> errorCallback,
            Dictionary<string, object> param = null) where T : class
        {
            FileDownloader downloader = CacheContent(keyObj, fileName, context);
            while (!downloader.finished) { yield return null; }

            // Waits one more frame after the download ends, before the cache lookup, so the new
            // file is findable when it runs.
            yield return null;

            if (downloader.success)
            {
                // A lookup that still finds nothing after a successful download returns false and
                // calls no callback.
                RetrieveUnityObjAsync_CacheData(keyObj, finishCallback, errorCallback, param);
            }
            else
            {
                errorCallback?.Invoke("RetrieveUnityObjAsync_Internet() failed.");
            }
        }

        /// <summary>
        /// Async way to download cache, will cache to local and return local caching path. 
        /// fileNameWithoutExt: can be null is fileName is already with extension or want to generate by processor 
        /// </summary>
        /// <param name="fileName"> fileName should contains extension if extension is important, should not contains path, could be null or empty, processor will generate one. </param>
        /// <returns></returns>
        public virtual FileDownloader CacheContent(object keyObj, string fileName, MonoBehaviour context)
        {
            return FileDownloader.CreateFileDownloader(keyObj, KeyToUrl(keyObj), cacheContentFolder, fileName, context, false, true);
        }

        public virtual void SetKeepMemoryCache(IEnumerable<object> includeKeys)
        {
            foreach(object keyObj in includeKeys)
            {
                keepInCache.Add(keyObj);
            }
        }

        public virtual void RemoveMemoryCache(IEnumerable<object> includeKeys)
        {
            foreach (object keyObj in includeKeys)
            {
                if (!keepInCache.Contains(keyObj))
                    cachedLoader.Remove(keyObj);
            }
        }

        public virtual void ClearAllMemoryCache(bool dontKeepCache = false)
        {
            if(dontKeepCache)
            {
                cachedLoader.Clear();
                keepInCache.Clear();
            }
            else
            {
                // The keys are copied first because removing entries while enumerating the
                // dictionary would throw.
                foreach (object keyObj in new List<object>(cachedLoader.Keys))
                {
                    if(!keepInCache.Contains(keyObj))
                    {
                        cachedLoader.Remove(keyObj);
                    }
                }
            }
        }

        #endregion
    }
}
