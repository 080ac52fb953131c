/*
 * Tracks two sets of scene models: the current ones in sceneDataDict and pending newer versions in
 * newSceneDataDict, plus media source records keyed by source id. Subclasses supply storage,
 * download state and file deletion through the abstract members. SetNewSceneCollectionData takes a
 * fresh scene set, deletes files dropped from changed sources, stages every incoming scene as
 * pending, and promotes those that need no download or are already playable. It then erases scenes
 * missing from the new set and saves. Promotion moves a model from the pending to the current
 * dictionary, keeps its userDownloaded flag, and deletes old-only URLs unless a downloaded scene
 * or its linked scenes still use them. URL sets are borrowed with RequestHashSet and handed back
 * with RecycleHashSet once merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;

namespace PanoramaVideoDemo
{
    public abstract class SceneDataManagerBase
    {
        /// <summary>
        /// Scene download error ids, named by AppErrorConstant; 100-299 get the retry dialog.
        /// </summary>
        protected static class ErrorCode
        {
            public const int CONNECT = AppErrorConstant.ERROR_INTERNET_FILE_DOWNLOAD_SIZE_FAIL;
            public const int URL_DOWNLOAD_FAILED = AppErrorConstant.ERROR_INTERNET_FILE_DOWNLOAD_PROCESS_FAIL;
            public const int STORAGE2 = AppErrorConstant.ERROR_PHONE_STORAGE_NOT_ENOUGH;
            public const int SCENE_ID_NONEXIST = AppErrorConstant.ERROR_SERVER_API_SCENE_NOT_EXIST_FILE_DOWNLOAD;
        }

        /// <summary>
        /// ApplyNewSceneData_ProcessNewScene calls this with true to decide whether a pending
        /// version may replace the current one before it is downloaded; ApplyStartScene uses it to
        /// gate a start scene change.
        /// </summary>
        public abstract bool IsScenePlayable(SceneDataModel sceneData, bool trySearchNewScene = false);

        /// <summary>
        /// DeleteScene calls this with indirect set to true, and keeps the resources of any scene
        /// it reports as downloading, along with those of its linked scenes.
        /// </summary>
        public abstract bool IsSceneDownloading(int sceneId, bool indirect = false);

        public abstract bool AreAllScenesPlayable(bool trySearchNewScene = false);

        public abstract void RetrieveFullFileSize(MonoBehaviour context, SceneDataModel sceneData, Action successCallback, ErrorCallbackDel failCallback = null);

        public abstract void DownloadScene(int sceneId, Action successCallback, ErrorCallbackDel failCallback = null);

        public abstract int DownloadScene_GetProgress(int sceneId);

        public abstract void CancelDownloadScene(int sceneId);


        #region data manage

        /// <summary>
        /// Current scene models keyed by scene id. A key may map to null, which is why SceneExist
        /// checks the value as well as the key.
        /// </summary>
        protected Dictionary<int, SceneDataModel> sceneDataDict;
        /// <summary>
        /// Pending versions keyed by scene id. An entry leaves this dictionary when
        /// ApplyNewDictToCurrent moves it into sceneDataDict.
        /// </summary>
        protected Dictionary<int, SceneDataModel> newSceneDataDict;
        /// <summary>
        /// In this class it is only assigned at the end of SetNewSceneCollectionData; GetSceneData
        /// returns it for any negative id.
        /// </summary>
        protected SceneDataModel sceneModelAllScene; // only for static fileSize, and id(and some minor flags, see super constructor)

        protected Dictionary<int, MediaSourceData> mediaSourceDict;
        /// <summary>
        /// Remembers source ids already reported as missing. HashSet.Add returns false on a repeat,
        /// so the editor warns once per id. ClearData does not empty it.
        /// </summary>
        protected HashSet<int> mediaSourceNotExistIdSet;
        protected string hubName;

        protected SceneListData sceneListSaveData;
        protected MediaSourceDataCollection mediaSourceListSaveData;

        /// <summary>
        /// Reads through sceneListSaveData, so it needs the load in InitManager to have run;
        /// ClearData sets that record to null.
        /// </summary>
        protected int startSceneId => sceneListSaveData.startScene;

        protected abstract void SaveSceneListData();

        protected abstract SceneListData LoadSceneListData();

        protected abstract void SaveMediaSourceData();

        protected abstract MediaSourceDataCollection LoadMediaSourceData();

        protected abstract void SaveSceneData(SceneDataModel sdm);

        protected abstract void LoadAllSceneData();

        protected abstract void DeleteSceneData(SceneDataModel sdm);

        protected abstract void DeleteResource(params MediaSourceUrlStruct[] resourceKeys);

        public abstract string GetMediaSourceMainFilePath(int sourceId, MediaQualityType requireQuality = MediaQualityType.raw, bool withPrefix = false);

        protected SceneDataManagerBase(string _hubName = null)
        {
            Debug.LogFormat("Initiate SceneDataManagerBase, ctor called. _hubName={0}", _hubName);
            hubName = _hubName;
            // A virtual call from the base constructor: overrides and the abstract load methods
            // run before any derived constructor body has executed.
            InitManager();
        }

        protected virtual void InitManager()
        {
            Debug.LogFormat("SceneDataManagerBase.InitManager(), hubName={0}", hubName);
            sceneDataDict = new Dictionary<int, SceneDataModel>();
            newSceneDataDict = new Dictionary<int, SceneDataModel>();
            mediaSourceDict = new Dictionary<int, MediaSourceData>();
            mediaSourceNotExistIdSet = new HashSet<int>(); // use Set to avoid flood console message...

            // A null load means nothing is stored yet, so an empty record is used and later filled
            // by SetNewSceneCollectionData.
            sceneListSaveData = LoadSceneListData();
            if (sceneListSaveData == null)
            {
                sceneListSaveData = new SceneListData(); // create empty
            }

            mediaSourceListSaveData = LoadMediaSourceData();
            if (mediaSourceListSaveData == null)
            {
                mediaSourceListSaveData = new MediaSourceDataCollection();
            }
            // The dictionary now comes from the loaded collection. SetNewSceneCollectionData writes
            // it back before saving.
            mediaSourceDict = mediaSourceListSaveData.dataDict;

            // Runs last, after both save records and mediaSourceDict are in place.
            LoadAllSceneData();
        }

        /// <summary>
        /// 这个函数主要是为了给外部makingSceneHub用的，而不用每次都重新创建SceneDataManager
        /// </summary>
        public virtual void ClearData()
        {
            // mediaSourceDict is the same object that mediaSourceListSaveData.dataDict held, so
            // clearing it also empties that loaded collection. sceneModelAllScene keeps its old
            // value.
            sceneListSaveData = null;
            mediaSourceListSaveData = null;
            sceneDataDict.Clear();
            newSceneDataDict.Clear();
            mediaSourceDict.Clear();
        }

        /// <summary>
        /// True only when the key is present and its value is non-null. With newVersion it looks
        /// only in the pending dictionary, never falling back.
        /// </summary>
        public bool SceneExist(int sceneId, bool newVersion = false)
        {
            if (newVersion)
                return newSceneDataDict.ContainsKey(sceneId) && newSceneDataDict[sceneId] != null;
            else
                return sceneDataDict.ContainsKey(sceneId) && sceneDataDict[sceneId] != null;
        }
        public SceneDataModel GetSceneData(int sceneId, bool newVersion = false)
        {
            // Any negative id, such as -1, returns the all-scenes model whatever newVersion is,
            // and that model may still be null.
            if (sceneId < 0)
            {
                return sceneModelAllScene;
            }

            if (!SceneExist(sceneId, newVersion))
                return null;
            return newVersion ? newSceneDataDict[sceneId] : sceneDataDict[sceneId];
        }

        /// <summary>
        /// With tryNewVersion, each id prefers its pending model and falls back to the current one.
        /// Ids found in neither are dropped, so the result can be shorter: for [3, 9], where only 3
        /// exists, the result is [scene 3].
        /// </summary>
        public SceneDataModel[] GetSceneDatas(int[] sceneIdArray, bool tryNewVersion = false)
        {
            var list = new List<SceneDataModel>();
            foreach (var sceneId in sceneIdArray)
            {
                var sm = GetSceneData(sceneId, tryNewVersion);
                if (tryNewVersion && sm == null)
                    sm = GetSceneData(sceneId);
                if (sm != null)
                    list.Add(sm);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Lookup order: pending newStartScene, current newStartScene, pending startScene, then
        /// current startScene. Without tryNewVersion only the last is tried, so null means the
        /// current start scene is missing.
        /// </summary>
        public SceneDataModel GetStartSceneData(bool tryNewVersion = false)
        {
            SceneDataModel sceneData = null;

            if (tryNewVersion)
            {
                sceneData = GetSceneData(sceneListSaveData.newStartScene, true);
                if (sceneData == null)
                    sceneData = GetSceneData(sceneListSaveData.newStartScene);

                if (sceneData == null)
                    sceneData = GetSceneData(startSceneId, true);
            }

            if (sceneData == null)
                sceneData = GetSceneData(startSceneId);

            return sceneData;
        }

        public MediaSourceData GetMediaSource(int sourceId)
        {
            if (!mediaSourceDict.ContainsKey(sourceId))
                return null;
            return mediaSourceDict[sourceId];
        }

        /// <summary>
        /// Visits only ids in the current dictionary, so a scene that exists only as a pending
        /// version adds nothing here.
        /// </summary>
        public HashSet<MediaSourceUrlStruct> GetAllMediaSourceUrlSet(bool trySearchNewScene = false)
        {
            var urlHashSet = MediaSourceUrlStruct.RequestHashSet();

            // 在资源下载界面，往往需要获取到所有资源集合，才方便判断哪些资源需要更新
            foreach (var sceneId in sceneDataDict.Keys)
            {
                // For each current scene the pending version replaces it when asked and present,
                // so only one version's resources are counted per scene.
                bool newVersion = trySearchNewScene && SceneExist(sceneId, true);
                var sceneData = GetSceneData(sceneId, newVersion);
                if (sceneData == null)
                    continue;

                var subUrlSet = GetMediaSourceUrlSet(sceneData.requiredResourcesDict);
                urlHashSet.UnionWith(subUrlSet);
                MediaSourceUrlStruct.RecycleHashSet(subUrlSet);
            }

            // 现在，所有的数据都添加到urlHashSet中了，
            // 该数据是将所有场景关联的资源都添加进去了，
            // urlHashSet不能直接用于判断资源是否要从服务器重新下载（因为旧场景数据还在，而旧场景的资源通常大部分不会被使用于新场景），
            // 也不能直接用于保留有效资源，其他资源都删除
            // 但可直接用于计算全部所需资源的大小，以及也可以直接用于批量下载全部资源文件
            return urlHashSet;
        }

        /// <param name="trySearchNewScene">
        /// if this is true, when look up sceneId and data in dictionary,
        /// there will try newSceneDataDict first, if fail (none data),
        /// then fall back to normal sceneDataDict
        /// </param>
        public HashSet<MediaSourceUrlStruct> GetMediaSourceUrlSet(SceneDataModel sceneData, bool trySearchNewScene = false)
        {
            var urlHashSet = MediaSourceUrlStruct.RequestHashSet();
            if (sceneData == null)
                return urlHashSet;

            // The scene's own id is added to its linked ids, and the set drops duplicates. Each id
            // is looked up again in the dictionaries, so a passed model not stored there
            // contributes nothing. For the id -1 model, the linked list holds every scene id.
            var siblingIdSet = new HashSet<int>(sceneData.linkedScenes);
            siblingIdSet.Add(sceneData.id);
            foreach (var siblingId in siblingIdSet)
            {
                bool newVersion = trySearchNewScene && SceneExist(siblingId, true);
                var sceneModelData = GetSceneData(siblingId, newVersion);
                if (sceneModelData == null)
                    continue;

                var subUrlSet = GetMediaSourceUrlSet(sceneModelData.requiredResourcesDict); // there is already URL set recycle operation
                urlHashSet.UnionWith(subUrlSet);
                MediaSourceUrlStruct.RecycleHashSet(subUrlSet);
            }
            return urlHashSet;
        }

        /// <summary>
        /// Merges the URLs of every source id and quality set in the map.
        /// </summary>
        public HashSet<MediaSourceUrlStruct> GetMediaSourceUrlSet(Dictionary<int, HashSet<MediaQualityType>> sourceDict)
        {
            var urlHashSet = MediaSourceUrlStruct.RequestHashSet();

            foreach (var kvp in sourceDict)
            {
                var subUrlSet = GetMediaSourceUrlSet(kvp.Key, kvp.Value);
                urlHashSet.UnionWith(subUrlSet);
                MediaSourceUrlStruct.RecycleHashSet(subUrlSet);
            }
            // Dropping Empty keeps the placeholder URL out of sets that callers size, download or
            // delete.
            urlHashSet.Remove(MediaSourceUrlStruct.Empty);
            return urlHashSet;
        }

        public HashSet<MediaSourceUrlStruct> GetMediaSourceUrlSet(int sourceId, IEnumerable<MediaQualityType> qualityTypes)
        {
            // Source id 0 and unknown ids give an empty pooled set rather than null, so callers
            // can union and recycle the result as usual.
            if (sourceId == 0 || !mediaSourceDict.ContainsKey(sourceId))
            {
                var added = mediaSourceNotExistIdSet.Add(sourceId);
                // The non-short-circuit & is harmless here because Add has already run on the line
                // above.
                if (Application.isEditor & added)
                    Debug.LogWarningFormat("SceneDataManager.GetMediaSourceUrlDownloadGroup() sourceId doesn't exist! id={0}", sourceId);
                return MediaSourceUrlStruct.RequestHashSet();
            }

            var urlHashSet = MediaSourceUrlStruct.RequestHashSet();
            urlHashSet.UnionWith(mediaSourceDict[sourceId].GetAppropriateURLGroup(qualityTypes.ToArray()));
            return urlHashSet;
        }

        /// <summary>
        /// Returns MediaSourceUrlStruct.Empty for id 0 or an unknown source, which callers can
        /// compare against.
        /// </summary>
        public MediaSourceUrlStruct GetMediaSourceMainUrl(int sourceId, MediaQualityType customQuality = MediaQualityType.raw)
        {
            if (sourceId == 0 || !mediaSourceDict.ContainsKey(sourceId))
            {
                var added = mediaSourceNotExistIdSet.Add(sourceId);
                if (Application.isEditor & added)
                    Debug.LogWarningFormat("SceneDataManager.GetMediaSourceMainUrl() sourceId doesn't exist! id={0}", sourceId);
                return MediaSourceUrlStruct.Empty;
            }
            return mediaSourceDict[sourceId].GetAppropriateURL(customQuality);
        }

        /// <summary>
        /// A scene has an update exactly when a non-null pending version is stored for it.
        /// </summary>
        public bool HasSceneUpdate(int sceneId)
        {
            return SceneExist(sceneId, true);
        }

        /// <summary>
        /// True if the new version needs any URL the old one lacked, or links a scene the old one
        /// did not link. For example, old URLs {a,b} and new {b,c} leave {c}, giving true. Old
        /// links {2} and new {2,4} leave {4}, also giving true. A version that only drops URLs or
        /// links gives false.
        /// </summary>
        public bool SceneRequireNewDownload(SceneDataModel oldModel, SceneDataModel newModel)
        {
            var oldUrlSet = GetMediaSourceUrlSet(oldModel.requiredResourcesDict);
            var newUrlSet = GetMediaSourceUrlSet(newModel.requiredResourcesDict);
            var newDownloadUrlSet = MediaSourceUrlStruct.RequestHashSet();
            newDownloadUrlSet.UnionWith(newUrlSet);
            newDownloadUrlSet.ExceptWith(oldUrlSet);

            var oldSiblingIdSet = new HashSet<int>(oldModel.linkedScenes);
            var newSiblingIdSet = new HashSet<int>(newModel.linkedScenes);

            newSiblingIdSet.ExceptWith(oldSiblingIdSet);
            // A new link back to the scene's own id does not count as a new scene to fetch.
            newSiblingIdSet.Remove(oldModel.id);

            var result = newDownloadUrlSet.Count > 0 || newSiblingIdSet.Count > 0;

            MediaSourceUrlStruct.RecycleHashSet(oldUrlSet);
            MediaSourceUrlStruct.RecycleHashSet(newUrlSet);
            MediaSourceUrlStruct.RecycleHashSet(newDownloadUrlSet);

            return result;
        }

        public void SetNewSceneCollectionData
        (
            IEnumerable<SceneDataModel> newSceneDataCollection,
            int newStartSceneId,
            Dictionary<int, MediaSourceData> newSourceDataCollection,
            int[] deleteSourceDataCollection = null
        )
        {
            Debug.LogFormat("SceneDataManager.SetNewSceneCollectionData() newStartSceneId={0}", newStartSceneId);
            // Explicitly removed sources have all their files deleted first, without checking
            // whether downloaded scenes still use them. Their records stay in mediaSourceDict.
            if (deleteSourceDataCollection != null && deleteSourceDataCollection.Length > 0)
                DeleteResources(deleteSourceDataCollection);

            if (newSourceDataCollection != null)
            {
                foreach (var msd_kvp in newSourceDataCollection)
                {
                    // For a source that is already known, files for keys the old record had and
                    // the new one lacks are deleted at once. For example, old {k1,k2} and new
                    // {k2,k3} delete k1, without the downloaded-scene check that
                    // SafeDeleteResources makes.
                    if (mediaSourceDict.ContainsKey(msd_kvp.Key))
                    {
                        var oldUrlSet = mediaSourceDict[msd_kvp.Key].GetAllSourceKeys();
                        var newUrlSet = msd_kvp.Value.GetAllSourceKeys();

                        oldUrlSet.ExceptWith(newUrlSet);
                        DeleteResource(oldUrlSet.ToArray());

                        MediaSourceUrlStruct.RecycleHashSet(oldUrlSet);
                        MediaSourceUrlStruct.RecycleHashSet(newUrlSet);
                    }
                }
                // Records are replaced only after the comparison above, because it reads the old
                // record from mediaSourceDict.
                AddMediaSourceData(newSourceDataCollection.Values.ToArray());
            }

            // 如果startScene确认要发生变化……不能直接替换原有的startScene，而是提供给newStartScene来用
            if (startSceneId == 0)
            {
                //first generation of data
                sceneListSaveData.startScene = newStartSceneId;
            }
            else if (startSceneId != newStartSceneId)
            {
                Debug.Log("SceneDataManager.SetNewSceneCollectionData() startScene has changed!");
                // The change is only staged; ApplyStartScene copies it into startScene once that
                // scene is current and playable.
                sceneListSaveData.newStartScene = newStartSceneId;
            }
            else
            {
                // An unchanged start id cancels any earlier staged change.
                sceneListSaveData.newStartScene = 0;
            }

            // 如果有新的sceneData，则需要将所有sceneData覆盖到newSceneDataDict中
            if (newSceneDataCollection != null)
            {
                foreach (SceneDataModel sdm in newSceneDataCollection)
                {
                    // Incoming scenes always start as not current and not downloaded.
                    // ApplyNewDictToCurrent and the copy in ApplyNewSceneData_ProcessNewScene restore
                    // these flags.
                    sdm.current = false;
                    sdm.userDownloaded = false;

                    // 如果原来在newDict里面有该scene，则用新版替换旧版之前，
                    // 需要判断被替换掉的旧版中是否包含了要新版中并不需要的资源，
                    // 有这样的资源的话，删除这些旧资源
                    if (newSceneDataDict.ContainsKey(sdm.id))
                    {
                        // Goes through SafeDeleteResources, so a URL dropped between two pending
                        // versions is kept while a downloaded scene or its linked scenes still use
                        // it.
                        var oldNewSceneUrlSet = GetMediaSourceUrlSet(newSceneDataDict[sdm.id].requiredResourcesDict);
                        var newNewSceneUrlSet = GetMediaSourceUrlSet(sdm.requiredResourcesDict);

                        oldNewSceneUrlSet.ExceptWith(newNewSceneUrlSet);
                        this.SafeDeleteResources(oldNewSceneUrlSet);

                        MediaSourceUrlStruct.RecycleHashSet(oldNewSceneUrlSet);
                        MediaSourceUrlStruct.RecycleHashSet(newNewSceneUrlSet);
                    }

                    // A later item with the same id in the collection replaces an earlier one;
                    // each one is written through SaveSceneData.
                    newSceneDataDict[sdm.id] = sdm;
                    this.SaveSceneData(sdm);
                }
            }
            else
            {
                // Only logs; the promotion and save steps below still run.
                Debug.LogError("SceneDataManager.SetNewSceneCollectionData() newSceneData is null? shouldn't happen, check code!");
            }

            // Promotion runs before stale scenes are removed below, so those scenes' resources are
            // still known when DeleteScene computes what to delete.
            ApplyNewSceneData_ProcessNewScene();

            //删除在sceneDataDict里面有，但newSceneDataCollection没有的scene
            if (newSceneDataCollection != null)
            {
                // 得到老的全部scene列表
                var sceneIdArray = new HashSet<int>(sceneDataDict.Keys);
                // 得到新的全部scene列表
                var newSceneIdArray = new HashSet<int>(newSceneDataCollection.Select((sd) => { return sd.id; }));
                // 得到老的全部scene列表里面，新的全部scene列表里面没有的scene，即失效的scene
                sceneIdArray.ExceptWith(newSceneIdArray);
                if (sceneIdArray.Count > 0)
                {
                    Debug.LogFormat("SceneDataManager.SetNewSceneCollectionData() Detect Scenes not in new set, list={0}", GalvaRio.MethodExtend.EnumerableToString(sceneIdArray, false));
                    foreach (var removeSceneId in sceneIdArray)
                    {
                        // eraseTrace removes both the current and pending records of the scene and
                        // of linked scenes that no downloaded or downloading scene retains.
                        this.DeleteScene(removeSceneId, true);
                    }
                }
            }

            // Both records are saved only after every change above, including the mediaSourceDict
            // updates from AddMediaSourceData.
            SaveSceneListData();
            mediaSourceListSaveData.dataDict = this.mediaSourceDict;
            SaveMediaSourceData();

            // re-create model for all scenes id
            sceneModelAllScene = new SceneDataModel(-1, true);
            // The linked ids become every current and pending scene id, so URL lookups on this
            // model cover all scenes, and DownloadScene_CompleteSuccess on it promotes every
            // pending version.
            sceneModelAllScene.linkedScenes.UnionWith(sceneDataDict.Keys);
            sceneModelAllScene.linkedScenes.UnionWith(newSceneDataDict.Keys);
        }

        /// <summary>
        /// 提供给DataManager内部和DataManage外部使用
        /// </summary>
        protected void ApplyNewSceneData_ProcessNewScene()
        {
            // 移动旧场景数据到应用场景数据中
            var applyedNewSceneIdList = new List<int>();
            foreach (var sceneId in new List<int>(this.sceneDataDict.Keys)) // make a copy for safety
            {
                var oldSceneData = sceneDataDict[sceneId];
                if (newSceneDataDict.ContainsKey(sceneId))
                {
                    var newSceneData = newSceneDataDict[sceneId];
                    var newDownload = SceneRequireNewDownload(oldSceneData, newSceneData);
                    // A pending version replaces the current one when it needs nothing new, or
                    // when everything it needs is already playable. Otherwise it waits in
                    // newSceneDataDict until a download completes.
                    if (!newDownload || IsScenePlayable(newSceneData, true))
                    {
                        // Carries the user's download mark across, since SetNewSceneCollectionData
                        // cleared it on the incoming model.
                        newSceneData.userDownloaded = oldSceneData.userDownloaded;
                        applyedNewSceneIdList.Add(sceneId);
                    }
                }
            }
            // All qualifying ids are promoted in one call, so the obsolete URLs are gathered and
            // passed to SafeDeleteResources once.
            ApplyNewDictToCurrent(applyedNewSceneIdList.ToArray());

            // 创建新增加的scene
            foreach (int sceneId in new List<int>(this.newSceneDataDict.Keys)) // make a copy for safety
            {
                // Ids promoted above are no longer in newSceneDataDict. Pending ids with no
                // current version are promoted without conditions, and held-back versions of
                // existing scenes stay pending.
                var sceneData = this.newSceneDataDict[sceneId];
                if (!sceneDataDict.ContainsKey(sceneData.id))
                {
                    ApplyNewDictToCurrent(sceneData.id);
                }
            }

            // 标记起始场景
            ApplyStartScene();

            // 存储列表
            ApplySceneListData();
            // ApplySceneListData must run first so the saved id lists match the dictionaries.
            SaveSceneListData();
        }
        /// <summary>
        /// Ids with no pending version are skipped. For each promoted scene, URLs used by the
        /// current version but not the new one are collected and then passed through
        /// SafeDeleteResources.
        /// </summary>
        protected void ApplyNewDictToCurrent(params int[] sceneIdArray)
        {
            var urlHashSet = new HashSet<MediaSourceUrlStruct>();
            foreach (var sceneId in sceneIdArray)
            {
                if (SceneExist(sceneId, true))
                {
                    var userDownloaded = false;
                    var newScene = newSceneDataDict[sceneId];
                    if (SceneExist(sceneId))
                    {
                        var oldScene = sceneDataDict[sceneId];
                        userDownloaded = oldScene.userDownloaded;

                        var oldCol = GetMediaSourceUrlSet(oldScene.requiredResourcesDict);
                        var newCol = GetMediaSourceUrlSet(newScene.requiredResourcesDict);
                        oldCol.ExceptWith(newCol);
                        urlHashSet.UnionWith(oldCol);
                        MediaSourceUrlStruct.RecycleHashSet(oldCol);
                        MediaSourceUrlStruct.RecycleHashSet(newCol);
                    }
                    // The pending model's stored record is deleted before the same model is saved
                    // again below as a current scene.
                    DeleteSceneData(newScene);
                    newScene.current = true;
                    // This only ever sets the flag, so a model already marked downloaded, as in
                    // DownloadScene_CompleteSuccess, stays marked.
                    if (userDownloaded)
                        newScene.userDownloaded = true;
                    sceneDataDict[sceneId] = newScene;
                    newSceneDataDict.Remove(sceneId);

                    SaveSceneData(newScene);
                }
            }
            if (urlHashSet.Count > 0) // 如果有旧的要删，那么旧的值也在dictionary里面了，此时要给SafeDelete刷新，不然SafeDelete的时候还会觉得这个旧值在
                SafeDeleteResources(urlHashSet);
            MediaSourceUrlStruct.RecycleHashSet(urlHashSet);
        }

        protected void ApplySceneListData()
        {
            // The saved id lists are rebuilt from the dictionary keys, so this must follow any
            // change to either dictionary and precede SaveSceneListData.
            sceneListSaveData.sceneList = new List<int>(sceneDataDict.Keys);
            sceneListSaveData.newSceneList = new List<int>(newSceneDataDict.Keys);
        }

        protected void ApplyStartScene()
        {
            // newStartScene of 0 normally matches no scene, so nothing changes. The staged id also
            // has to be current rather than pending.
            if (!SceneExist(sceneListSaveData.newStartScene))
                return;

            if (IsScenePlayable(GetSceneData(sceneListSaveData.newStartScene)))
            {
                sceneListSaveData.startScene = sceneListSaveData.newStartScene;
                sceneListSaveData.newStartScene = 0;
            }
        }

        /// <summary>
        /// Marks the model as downloaded with nothing left to fetch, then promotes pending versions
        /// of it and its linked scenes. For the id -1 model, the linked ids cover every scene, so
        /// all pending versions are promoted; id -1 itself is in neither dictionary and is skipped.
        /// </summary>
        protected void DownloadScene_CompleteSuccess(SceneDataModel usedModel)
        {
            usedModel.userDownloaded = true;
            usedModel.notDownloadedSize = 0.0f;

            var sceneIds = new HashSet<int>(usedModel.linkedScenes);
            sceneIds.Add(usedModel.id);
            ApplyNewDictToCurrent(sceneIds.ToArray());

            // A finished download of the staged start scene, or of everything, may let the start
            // scene switch now.
            if (usedModel.id == sceneListSaveData.newStartScene || usedModel.id == sceneModelAllScene.id)
            {
                ApplyStartScene();
            }

            if (usedModel.id == sceneModelAllScene.id)
            {
                // Reads the current start scene after ApplyStartScene may have changed it; this is
                // null if that scene does not exist.
                var realStartScene = GetStartSceneData();
                realStartScene.userDownloaded = true;
                realStartScene.SaveData();
            }

            ApplySceneListData();
            SaveSceneListData();

            if (usedModel.id > 0) // be carefull the temp one -1 (pseudoData for fileSize)
                SaveSceneData(usedModel);
        }

        /// <summary>
        /// Deletes the files of a scene and its linked scenes, except files that downloaded or
        /// still-downloading scenes keep. With eraseTrace the records are removed as well;
        /// otherwise only the scene's download mark is cleared.
        /// </summary>
        public void DeleteScene(int removeSceneId, bool eraseTrace = false)
        {
            if (!SceneExist(removeSceneId))
            {
                Debug.LogErrorFormat("SceneDataManager.DeleteScene(): Delete a Scene that is not exist? id={0}", removeSceneId);
                return;
            }

            if (AppFeatureOption.LogOptions.SCENE_DELETE_DETAIL)
                Debug.LogFormat("SceneDataManager.DeleteScene(): ready to delete scene. removeSceneId={0}", removeSceneId);

            var retainIdList = new HashSet<int>();
            foreach (var sceneData in this.sceneDataDict.Values)
            {
                if (sceneData == null)
                    continue;
                if (sceneData.id == removeSceneId)
                    continue;
                // A downloaded or downloading scene keeps its own id and every linked id.
                if (sceneData.userDownloaded || this.IsSceneDownloading(sceneData.id, true))
                {
                    retainIdList.UnionWith(sceneData.linkedScenes);
                    retainIdList.Add(sceneData.id);
                }
            }
            if (AppFeatureOption.LogOptions.SCENE_DELETE_DETAIL)
                Debug.LogFormat("SceneDataManager.DeleteScene(): following scenes id are manually downloaded or linked with manually downloaded scenes or is downloading (excluded removeSceneId): \r\n{0}", GalvaRio.MethodExtend.EnumerableToString(retainIdList, false));

            var retainUrlSet = MediaSourceUrlStruct.RequestHashSet();
            foreach (var retainId in retainIdList)
            {
                if (SceneExist(retainId))
                    retainUrlSet.UnionWith(GetMediaSourceUrlSet(GetSceneData(retainId).requiredResourcesDict));
            }
            if (AppFeatureOption.LogOptions.SCENE_DELETE_DETAIL)
                Debug.LogFormat("SceneDataManager.DeleteScene(): following resources url are within the manually downloaded scenes (excluded removeSceneId): \r\n{0}", GalvaRio.MethodExtend.EnumerableToString(retainUrlSet, false));

            // The candidates are the scene and its links, minus retained ids. For example,
            // removing 5, which links [6,7], while scene 8 is downloaded and links [7], retains
            // {8,7} and leaves {5,6}.
            var removeIdList = new HashSet<int>(GetSceneData(removeSceneId).linkedScenes);
            removeIdList.Add(removeSceneId);
            if (AppFeatureOption.LogOptions.SCENE_DELETE_DETAIL)
                Debug.LogFormat("SceneDataManager.DeleteScene(): following scenes id are linked to removeSceneId: \r\n{0}", GalvaRio.MethodExtend.EnumerableToString(removeIdList, false));

            removeIdList.ExceptWith(retainIdList);
            if (AppFeatureOption.LogOptions.SCENE_DELETE_DETAIL)
                Debug.LogFormat("SceneDataManager.DeleteScene(): following scenes id are linked to removeSceneId, but excluded with manually downloaded scenes and those who linked to them: \r\n{0}", GalvaRio.MethodExtend.EnumerableToString(removeIdList, false));

            var removeUrlSet = MediaSourceUrlStruct.RequestHashSet();
            foreach (var removeId in removeIdList)
            {
                if (SceneExist(removeId, false))
                {
                    // Both the current and pending versions' URLs are gathered, so no version
                    // leaves files behind.
                    removeUrlSet.UnionWith(GetMediaSourceUrlSet(GetSceneData(removeId).requiredResourcesDict));
                }
                if (SceneExist(removeId, true))
                {
                    removeUrlSet.UnionWith(GetMediaSourceUrlSet(GetSceneData(removeId, true).requiredResourcesDict));
                }
                if (eraseTrace)
                {
                    if (SceneExist(removeId, false))
                    {
                        DeleteSceneData(GetSceneData(removeId));
                        sceneDataDict.Remove(removeId);
                    }
                    if (SceneExist(removeId, true))
                    {
                        DeleteSceneData(GetSceneData(removeId, true));
                        newSceneDataDict.Remove(removeId);
                    }
                }
            }
            // Files still used by a retained scene survive, even when a removed scene also used
            // them.
            removeUrlSet.ExceptWith(retainUrlSet);
            Debug.LogFormat("SceneDataManager.DeleteScene() removeResourceUrls= \r\n{0}", GalvaRio.MethodExtend.EnumerableToString(removeUrlSet, true));

            DeleteResource(removeUrlSet.ToArray());
            MediaSourceUrlStruct.RecycleHashSet(retainUrlSet);
            MediaSourceUrlStruct.RecycleHashSet(removeUrlSet);

            // Without eraseTrace the scene stays listed but no longer counts as downloaded, even
            // if another downloaded scene links to it.
            if (!eraseTrace)
            {
                // 还要重新标记自身
                sceneDataDict[removeSceneId].userDownloaded = false;
                SaveSceneData(sceneDataDict[removeSceneId]);
            }
            // Pending versions of the removed ids are now promoted; after eraseTrace none remain,
            // so this does nothing for them.
            ApplyNewDictToCurrent(removeIdList.ToArray());
            ApplySceneListData();
            SaveSceneListData();
        }

        /// <summary>
        /// Only current scenes are reset and saved; pending versions keep their counts.
        /// </summary>
        public void ClearAllSceneWatchCount()
        {
            foreach (var sceneData in this.sceneDataDict.Values)
            {
                sceneData.ClearWatchedCount();
                SaveSceneData(sceneData);
            }
        }
        #endregion

        #region new scene data related, mainly used when BuildNextGen switch on
        /// <summary>
        /// Source id 0 is skipped. A repeated id replaces the stored record, and the later entry in
        /// the array wins.
        /// </summary>
        public void AddMediaSourceData(params MediaSourceData[] newSources)
        {
            foreach (var source in newSources)
            {
                if (source.id == 0)
                {
                    continue;
                }
                mediaSourceDict[source.id] = source;
            }
        }

        /// <summary>
        /// Deletes the given URLs except those used by a userDownloaded current scene or its linked
        /// scenes. Unlike DeleteScene, scenes that are still downloading are not retained. For
        /// example, deleting {a,b} while a downloaded scene uses b deletes only a.
        /// </summary>
        protected void SafeDeleteResources(HashSet<MediaSourceUrlStruct> deleteResources)
        {
            var retainIdList = new HashSet<int>();
            foreach (var sceneData in this.sceneDataDict.Values)
            {
                if (sceneData == null)
                    continue;
                if (sceneData.userDownloaded)
                {
                    retainIdList.UnionWith(sceneData.linkedScenes);
                    retainIdList.Add(sceneData.id);
                }
            }
            var retainUrlSet = MediaSourceUrlStruct.RequestHashSet();
            foreach (var retainId in retainIdList)
            {
                if (SceneExist(retainId))
                {
                    var subSet = GetMediaSourceUrlSet(GetSceneData(retainId).requiredResourcesDict);
                    retainUrlSet.UnionWith(subSet);
                    MediaSourceUrlStruct.RecycleHashSet(subSet);
                }
            }
            // The set passed in is copied: the caller keeps it and hands it back to the pool itself.
            var removeUrlSet = MediaSourceUrlStruct.RequestHashSet();
            removeUrlSet.UnionWith(deleteResources);
            removeUrlSet.ExceptWith(retainUrlSet);
            if (removeUrlSet.Count > 0)
                Debug.LogFormat("SceneDataManager.SaveDeleteResources() removeResourceUrls= \r\n{0}",
                    GalvaRio.MethodExtend.EnumerableToString(removeUrlSet, true));

            DeleteResource(removeUrlSet.ToArray());
            MediaSourceUrlStruct.RecycleHashSet(removeUrlSet);
            MediaSourceUrlStruct.RecycleHashSet(retainUrlSet);
        }

        /// <summary>
        /// Deletes every file key of each known source with no retention check, and leaves its
        /// record in mediaSourceDict. Id 0 and unknown ids are warned about once in the editor and
        /// skipped.
        /// </summary>
        protected void DeleteResources(params int[] resourceIds)
        {
            foreach (var sourceId in resourceIds)
            {
                if (sourceId == 0 || !mediaSourceDict.ContainsKey(sourceId))
                {
                    var added = mediaSourceNotExistIdSet.Add(sourceId);
                    if (Application.isEditor & added)
                        Debug.LogWarningFormat("SceneDataManager.GetMediaSourceAllUrl() sourceId doesn't exist! id={0}", sourceId);
                    continue;
                }
                DeleteResource(mediaSourceDict[sourceId].GetAllSourceKeys().ToArray());
            }
        }

        #endregion

    }
}
