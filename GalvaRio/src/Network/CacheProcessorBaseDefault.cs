/*
 * Keeps a persistent index that maps URL strings to local file paths and uses it to answer cache
 * lookups for CacheProcessorBase. The index is stored as indented JSON in CachedList.json under
 * Application.persistentDataPath. Adding an item, removing items, and dropping a stale entry found
 * during lookup each rewrite the whole index file. Keys become URLs through KeyToUrl, which
 * returns a string key as it is and calls ToString on any other key.
 */
using GalvaRio.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GalvaRio.Network
{
    public class CacheProcessorBaseDefault : CacheProcessorBase
    {
        /// <summary>
        /// File name of the JSON index, placed directly under Application.persistentDataPath.
        /// </summary>
        public const string NAME_FILE_CACHELIST = "CachedList.json";
        /// <summary>
        /// Subfolder of persistentDataPath given to downloads as cacheContentFolder.
        /// </summary>
        public const string NAME_FOLDER_CACHE = "ROCK_CACHE";

        [System.Serializable]
        class CacheFile
        {
            [JsonProperty]
            public Dictionary<string, string> urlToFileDict { get; set; }  // key = url which user specified, value = relative path of saved file. i.e. data/data/abc/file.jpg 
        }

        CacheFile file;
        string cacheIndexFileFullPath;
        /// <summary>
        /// Working copy of the index; LoadFileList takes it from the deserialized file and
        /// SaveFileList writes it back into file before serializing.
        /// </summary>
        Dictionary<string, string> urlToFileDict;

        public sealed override string dataRootFolder { get; protected set; }
        public sealed override string cacheContentFolder { get; protected set; }

        public CacheProcessorBaseDefault()
        {
            Debug.Log("CacheProcessorDefault.ctor() Create CacheProcessorDefault.");

            // LoadFileList builds its own path from Application.persistentDataPath, so it does not
            // depend on the folder properties assigned after it.
            LoadFileList();

            dataRootFolder = Application.persistentDataPath;
            cacheContentFolder = Path.Combine(Application.persistentDataPath, NAME_FOLDER_CACHE);

            // Still null when no index file exists or when the stored JSON lacked the dictionary,
            // so an empty map is created here.
            if (urlToFileDict == null)
                urlToFileDict = new Dictionary<string, string>();

            // Replaces the base class collections with fresh empty ones, so a newly set processor
            // starts with no memory-cached loaders, call counts or kept keys.
            cachedLoader = new Dictionary<object, DataLoader>();
            keyCallCounter = new Dictionary<object, int>();
            keepInCache = new HashSet<object>();
        }

        /// <summary>
        /// Empty if can't find any cache 
        /// </summary>
        protected sealed override void LoadFileList()
        {
            cacheIndexFileFullPath = Path.Combine(Application.persistentDataPath, NAME_FILE_CACHELIST);
            if (FileManager.ExistFile(cacheIndexFileFullPath, true))
            {
                string cacheIndexContent = FileManager.LoadFileText(cacheIndexFileFullPath);
                // If the JSON deserializes to null, an empty CacheFile is used instead.
                file = JsonConvert.DeserializeObject<CacheFile>(cacheIndexContent) ?? new CacheFile();
                urlToFileDict = file.urlToFileDict;
            }
            else
            {
                file = new CacheFile();
            }
        }

        protected sealed override void SaveFileList()
        {
            file.urlToFileDict = urlToFileDict;
            FileManager.Save(JsonConvert.SerializeObject(file, Formatting.Indented), cacheIndexFileFullPath);
        }

        public override void AddItem(object keyObj, string filePath)
        {
            // Only files that exist are recorded, and keys whose URL fails IsUrlValid are silently
            // ignored.
            if (FileManager.ExistFile(filePath, false))
            {
                string url = KeyToUrl(keyObj);
                if(!GalvaRioUtility.IsUrlValid(url))
                    return;

                // A later AddItem for the same URL overwrites the earlier path, and the index file
                // is rewritten at once.
                urlToFileDict[url] = filePath;
                SaveFileList();
            }
        }

        public override void RemoveItems(IEnumerable<object> keyObjs)
        {
            if (keyObjs == null)
                return;

            foreach(object keyObj in keyObjs)
            {
                string url = KeyToUrl(keyObj);
                if (url != null)
                {
                    // Any running download for the URL is cancelled before its cached file is
                    // deleted.
                    FileDownloader.CancelDownload(url);
                    // The URL string is passed as the key, and KeyToUrl returns a string
                    // unchanged, so the lookup matches the entry of the original key.
                    string cachedFilePath = GetCachedFilePath(url);
                    if (!string.IsNullOrEmpty(cachedFilePath))
                    {
                        FileManager.DeleteFile(cachedFilePath);
                        urlToFileDict.Remove(url);
                    }
                }
            }

            // The index is rewritten once after the loop, even when no entry was removed.
            SaveFileList();
        }

        public HashSet<string> GetCachedUrlList()
        {
            // Returns a copy, so callers can change it without touching the index.
            return new HashSet<string>(urlToFileDict.Keys);
        }

        /// <summary>
        /// Return null if no cahced file found, need to check it before using return value. 
        /// </summary>
        public override string GetCachedFilePath(object keyObj, bool withPrefix = false)
        {
            string url = KeyToUrl(keyObj);
            if (string.IsNullOrEmpty(url))
                return null;

            // A hit in the map is not trusted alone; the file must still exist on disk.
            if (IsFileCached(url))
            {
                string filePath = urlToFileDict[url];
                if (FileManager.ExistFile(filePath, false))
                {
                    // With withPrefix the path gets PlatformSpec.fileProtocol in front, which is
                    // the form passed to DataLoader.Create.
                    if (!withPrefix)
                        return filePath;
                    else
                        return PlatformSpec.fileProtocol + filePath;
                }
                else
                {
                    // A mapped file that has vanished is dropped from the index and the index is
                    // saved, so the next lookup is a plain miss.
                    urlToFileDict.Remove(url);
                    SaveFileList();
                }
            }
            return null;
        }

        private bool IsFileCached(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            return urlToFileDict.ContainsKey(url);
        }

        public override string KeyToUrl(object keyObj)
        {
            if (keyObj is string url)
                return url;

            // Keys that are not strings map through ToString, so two different objects with the
            // same ToString text share one cache entry.
            return keyObj.ToString();
        }
    }
}
