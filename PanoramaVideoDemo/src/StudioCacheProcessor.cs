/*
 * Keeps an index of cached media files for each project, mapping a source id and quality to a
 * local file path, and persists it as indented JSON in CachedList.json in the project folder.
 * SetNewProject, which the constructor also runs, points every path at the named project, creates
 * its folders and reloads the index. Each change to the index is saved straight away, and
 * GetCachedFilePath drops entries whose file has vanished. Keys that are not MediaSourceUrlStruct
 * are treated as empty and ignored, except by KeyToUrl.
 */
using GalvaRio;
using GalvaRio.IO;
using GalvaRio.Network;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PanoramaVideoDemo
{
    public class StudioCacheProcessor : CacheProcessorBase
    {
        const string CONTENT_LIST_FILE_NAME = "CachedList.json";

        public sealed override string dataRootFolder { get; protected set; }
        public sealed override string cacheContentFolder { get; protected set; }

        string projectName;
        string contentListFilePath;
        /// <summary>
        /// Maps source id to quality to file path. An id is removed once it has no qualities left,
        /// so an id that is present normally holds at least one.
        /// </summary>
        Dictionary<int, Dictionary<MediaQualityType, string>> contentList;

        public StudioCacheProcessor(string newName)
        {
            SetNewProject(newName);
        }

        /// <summary>
        /// For example, project Demo gives persistentDataPath/Projects/Demo, with CachedList.json
        /// and a Contents folder inside. The index of any previous project is replaced, not merged.
        /// </summary>
        public void SetNewProject(string newName)
        {
            projectName = newName;
            dataRootFolder = Path.Combine(Application.persistentDataPath, "Projects", projectName);
            contentListFilePath = Path.Combine(dataRootFolder, CONTENT_LIST_FILE_NAME);
            cacheContentFolder = Path.Combine(dataRootFolder, "Contents");
            if (!Directory.Exists(dataRootFolder))
            {
                Directory.CreateDirectory(dataRootFolder);
            }
            if (!Directory.Exists(cacheContentFolder))
            {
                Directory.CreateDirectory(cacheContentFolder);
            }
            LoadFileList();
        }

        protected override void LoadFileList()
        {
            if (FileManager.ExistFile(contentListFilePath, true))
            {
                var jsonText = FileManager.LoadFileText(contentListFilePath);
                // If the file is empty or holds the JSON literal null, an empty list is used.
                contentList = JsonConvert.DeserializeObject<Dictionary<int, Dictionary<MediaQualityType, string>>>(jsonText)
                    ?? new Dictionary<int, Dictionary<MediaQualityType, string>>();
            }
            else
            {
                contentList = new Dictionary<int, Dictionary<MediaQualityType, string>>();
            }
        }

        protected override void SaveFileList()
        {
            var listText = JsonConvert.SerializeObject(contentList, Formatting.Indented);
            FileManager.Save(listText, contentListFilePath);
        }

        /// <summary>
        /// Registers a file only if it exists and the key is a non-empty source; an existing path
        /// for the same id and quality is overwritten.
        /// </summary>
        public override void AddItem(object keyObj, string filePath)
        {
            if (!FileManager.ExistFile(filePath)) return;

            var source = KeyToSource(keyObj);
            if (source.IsEmpty()) return;

            if(!contentList.ContainsKey(source.id))
            {
                contentList.Add(source.id, new Dictionary<MediaQualityType, string>());
            }
            contentList[source.id][source.quality] = filePath;
            SaveFileList();
        }

        /// <summary>
        /// For each source, cancels its download, deletes the file if the index points to one that
        /// exists, then drops the entry. The index is saved once, after the loop.
        /// </summary>
        public override void RemoveItems(IEnumerable<object> keyObjs)
        {
            if (keyObjs == null) return;
            foreach(var keyObj in keyObjs)
            {
                var source = KeyToSource(keyObj);
                if (source.IsEmpty()) continue;
                FileDownloader.CancelDownload(source);
                var filePath = GetCachedFilePath(source);
                if(!string.IsNullOrEmpty(filePath))
                {
                    FileManager.DeleteFile(filePath);
                }
                RemoveItems_ListItem(source);
            }
            SaveFileList();
        }

        /// <summary>
        /// Removing the last quality removes the id too: id 5 holding only raw loses raw and then
        /// id 5 itself.
        /// </summary>
        void RemoveItems_ListItem(MediaSourceUrlStruct source)
        {
            if (!contentList.ContainsKey(source.id)) return;
            if(contentList[source.id] == null)
            {
                contentList.Remove(source.id); //abnormally case
                return;
            }
            if (contentList[source.id].ContainsKey(source.quality))
            {
                contentList[source.id].Remove(source.quality);
            }

            if (contentList[source.id].Count <= 0)
            {
                contentList.Remove(source.id);
            }
        }

        /// <summary>
        /// A recorded path whose file is missing is removed and the index saved, so the next lookup
        /// misses without checking the disk entry again. With withPrefix, the platform file
        /// protocol is prepended.
        /// </summary>
        public override string GetCachedFilePath(object keyObj, bool withPrefix = false)
        {
            var source = KeyToSource(keyObj);
            if (source.IsEmpty()) return string.Empty;
            if (contentList.ContainsKey(source.id) && contentList[source.id].ContainsKey(source.quality))
            {
                //filePath is stored, but it is not guaranteed to exist
                var filePath = contentList[source.id][source.quality];
                if (FileManager.ExistFile(filePath))
                {
                    return withPrefix ? PlatformSpec.fileProtocol + filePath : filePath;
                }
                else
                {
                    RemoveItems_ListItem(source);
                    SaveFileList();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// For any other key type, logs an error and falls back to the key's ToString.
        /// </summary>
        public override string KeyToUrl(object keyObj)
        {
            if (keyObj is MediaSourceUrlStruct source)
            {
                return source.url;
            }
            Debug.LogError("StudioCacheProcessor.KeyToUrl: KeyObj is not the expect type!!");
            return keyObj.ToString();
        }

        MediaSourceUrlStruct KeyToSource(object keyObj)
        {
            if (keyObj is MediaSourceUrlStruct source)
            {
                return source;
            }
            return MediaSourceUrlStruct.Empty;
        }
    }
}
