using GalvaRio.IO;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.Network
{
    /// <summary>
    /// Static facade that forwards every call to the current cacheProcessor. The static constructor
    /// installs the default processor on first use.
    /// </summary>
    [Serializable]
    public static class CacheManager
    {
        public static CacheProcessorBase cacheProcessor { get; private set; }

        static CacheManager()
        {
            SetDefaultCacheProcessor();
        }

        /// <summary>
        /// The body is empty; calling it only forces the static constructor to run, which creates
        /// the default processor.
        /// </summary>
        public static void CallForInstance()
        {
        }

        /// <summary>
        /// To reset the processor. Will unload all. 
        /// </summary>
        public static void SetDefaultCacheProcessor()
        {
            CacheManager.SetCacheProcessor(new CacheProcessorBaseDefault());
        }

        public static void SetCacheProcessor(CacheProcessorBase newProcessor)
        {
            // Downloads are stopped after the swap, but loaders already in memory belong to the
            // old processor and are simply dropped with it.
            CacheManager.cacheProcessor = newProcessor;

            // reset background downloads 
            FileDownloader.StopAllDownload();
        }


        /// <summary>
        /// Process will keep it's own cached file in memory, doesn't need user to keep a refer, unless user call ClearAllMemoryCache() for special purpose 
        /// </summary>
        public static void AddItem(object keyObj, string filePath)
        {
            cacheProcessor.AddItem(keyObj, filePath);
        }

        public static void RemoveItems(IEnumerable<object> keyObjs)
        {
            cacheProcessor.RemoveItems(keyObjs);
        }

        public static string GetDataRootPath()
        {
            return cacheProcessor.dataRootFolder;
        }

        /// <summary>
        /// Return null if not cached. 
        /// </summary>
        public static string GetCachedFilePath(object keyObj, bool withPrefix = false)
        {
            return cacheProcessor.GetCachedFilePath(keyObj, withPrefix);
        }

        /// <summary>
        /// Load from memory cache if already cached. caller doesn't need to refer it anymore, could avoid leak if file is deleted and call Load() again. 
        /// These method would keep a refer to loaded data(memory cache). Caller has to call ClearAllMemoryCache() to release all memory taken by data memebers. 
        /// If attempt to load same url next time, it will use memory cache. Use this in case of part of content will be updated from internet. 
        /// How to judge a content is just updated from internet: FileDownloader.AddDownloadFinishCallback(callback) 
        /// </summary>
        public static void RetrieveUnityObjAsync<T>(object keyObj, MonoBehaviour context, Action<T> finishCallback, Action<string> errorCallback, Dictionary<string, object> param = null) where T: class
        {
            // The file name is taken from the URL's last segment and passed on to the download.
            string fileName = GalvaRioUtility.GetFileNameFromUrl(cacheProcessor.KeyToUrl(keyObj), false);
            RetrieveUnityObjAsync<T>(keyObj, fileName, context, finishCallback, errorCallback, param);
        }

        public static void RetrieveUnityObjAsync<T>(object keyObj, string fileName, MonoBehaviour context, Action<T> finishCallback, Action<string> errorCallback,
            Dictionary<string, object> param = null) where T : class
        {
            cacheProcessor.RetrieveUnityObjAsync<T>(keyObj, fileName, context, finishCallback, errorCallback, param);
        }

        /// <summary>
        /// Kept keys survive ClearAllMemoryCache(false) and RemoveMemoryCache, but not
        /// ClearAllMemoryCache(true).
        /// </summary>
        public static void SetKeepMemoryCache(IEnumerable<object> includeKeys)
        {
            cacheProcessor.SetKeepMemoryCache(includeKeys);
        }

        public static void RemoveMemoryCache(IEnumerable<object> includeKeys)
        {
            cacheProcessor.RemoveMemoryCache(includeKeys);
        }

        public static void ClearAllMemoryCache(bool dontKeepCache = false)
        {
            cacheProcessor.ClearAllMemoryCache(dontKeepCache);
        }

        /// <summary>
        /// Async way to download cache, will cache to local and return local caching path. 
        /// fileNameWithoutExt: can be null is fileName is already with extension or want to generate by processor 
        /// </summary>
        /// <param name="fileName"> fileName should contains extension if extension is important, should not contains path, could be null or empty, processor will generate one. </param>
        /// <returns></returns>
        public static FileDownloader CacheContent(object keyObj, string fileName, MonoBehaviour context)
        {
            return cacheProcessor.CacheContent(keyObj, fileName, context);
        }

        public static string KeyToUrl(object keyObj)
        {
            return cacheProcessor.KeyToUrl(keyObj);
        }
    }
}
