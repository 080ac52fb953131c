/*
 * Tracks and runs per-scene downloads of media files on top of the base scene data manager, and
 * saves and loads scene and media-source lists. DownloadScene creates a SceneDownloadSession keyed
 * by scene id and starts DownloadScene_Coroutine on AppManager.instance. The coroutine stores the
 * scene's URL set in the session, starts one FileDownloader per URL through CacheManager, polls
 * them for weighted progress, and on success calls the session's success callback before removing
 * the session. Progress queries, cancellation and ClearData all read or tear down the same
 * sceneDownloadSessionDict. Cancelling or clearing stops the coroutine, cancels downloads and
 * releases the prevent-sleep key "SceneDataManager_<id>".
 */
using GalvaRio;
using GalvaRio.Network;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PanoramaVideoDemo {

    /// <summary>
    /// 场景数据管理
    /// </summary>
    public class SceneDataManager : SceneDataManagerBase {

        //-------------------------------------------CreateInstance相关

        /// <summary>
        /// （非unity用，unity用单例）新建实例
        /// </summary>
        public static SceneDataManager CreateInstance(string _hubName = null) {
            // The constructor is protected, so this factory is how code outside the class
            // hierarchy gets an instance; the hub name goes unchanged to the base constructor.
            return new SceneDataManager(_hubName);
        }

        //---------------------------------------少数本类才拥有的通用成员

        /// <summary>
        /// 场景下载会话
        /// </summary>
        private class SceneDownloadSession {
            /// <summary>
            /// Handle from StartCoroutine; CancelDownloadScene and ClearData pass it to
            /// StopCoroutine, and CancelDownloadScene sets it to null afterwards.
            /// </summary>
            public Coroutine downloadCoroutine;
            public bool isNewScene;
            /// <summary>
            /// Stays null until the coroutine resumes after its first yield, which is why ClearData
            /// null-checks it; it then holds the pooled set that the coroutine recycles at its end.
            /// </summary>
            public HashSet<MediaSourceUrlStruct> keyInDownloading;
            /// <summary>
            /// Weighted total progress truncated to an int, set to 100 once every downloader
            /// reports finished.
            /// </summary>
            public int currentProgress;
            /// <summary>
            /// The coroutine reads both callbacks from the session at the moment it calls them, so
            /// whatever ResetCallbacks stored last is what runs.
            /// </summary>
            public Action successCallback;
            public ErrorCallbackDel failCallback;
            /// <summary>
            /// Parallel to weightList: index i of one matches index i of the other, because the
            /// coroutine appends to both in the same step.
            /// </summary>
            public List<FileDownloader> downloaderList;
            public List<float> weightList;

            public SceneDownloadSession(Coroutine newCoroutine, Action _successCallback, ErrorCallbackDel _failCallback = null) {
                downloadCoroutine = newCoroutine;
                // Shares the assignment with later re-registration, so a session holds exactly one
                // success and one fail callback.
                ResetCallbacks(_successCallback, _failCallback);

                downloaderList = new List<FileDownloader>();
                weightList = new List<float>();
            }

            /// <summary>
            /// 重置所有回调函数
            /// </summary>
            /// <param name="_successCallback"></param>
            /// <param name="_failCallback"></param>
            public void ResetCallbacks(Action _successCallback, ErrorCallbackDel _failCallback = null) {
                // Replaces rather than adds, so callbacks from an earlier DownloadScene call for
                // the same scene are dropped; ClearData passes null to detach both.
                successCallback = _successCallback;
                failCallback = _failCallback;
            }
        }

        /// <summary>
        /// An entry exists from DownloadScene until the coroutine ends, CancelDownloadScene runs or
        /// ClearData runs; IsSceneDownloading relies on the key being present.
        /// </summary>
        private Dictionary<int, SceneDownloadSession> sceneDownloadSessionDict = new Dictionary<int, SceneDownloadSession>();

        //----------------------------------------------核心逻辑


        protected SceneDataManager(string _hubName = null) : base(_hubName) {


        }

        //------------------------------------方法实现

        #region 公开方式实现

        // 清除所有数据
        public override void ClearData() {
            base.ClearData();
            // clear downloading
            foreach (var sessionPair in sceneDownloadSessionDict) {
                var session = sessionPair.Value;
                if (session.downloadCoroutine != null) {
                    // Stopped first so the coroutine cannot resume and index the dictionary after
                    // it is cleared below.
                    AppManager.instance.StopCoroutine(session.downloadCoroutine);
                }
                if (session.keyInDownloading != null) {
                    foreach (var mediaSource in session.keyInDownloading) {
                        // Every URL of every session is cancelled here; unlike CancelDownloadScene
                        // there is no check for URLs shared between scenes, since all sessions end
                        // together.
                        FileDownloader.CancelDownload(mediaSource);
                    }
                }
                session.ResetCallbacks(null);
                // The key matches the one taken in the coroutine, e.g. scene 12 releases
                // "SceneDataManager_12".
                AppManager.SetPreventSleep(false, typeof(SceneDataManager).Name + "_" + sessionPair.Key);
            }
            // Cleared only after the loop, because changing a Dictionary while enumerating it
            // throws.
            sceneDownloadSessionDict.Clear();
        }

        /// <summary>
        /// An invalid raw main URL returns false before any pooled set is requested; otherwise
        /// every file in the scene's URL set has to be downloaded.
        /// </summary>
        public override bool IsScenePlayable(SceneDataModel sceneData, bool trySearchNewScene = false) {
            // check main video source
            if (!GetMediaSourceMainUrl(sceneData.mediaSourceId, MediaQualityType.raw).IsUrlValid())
                return false;

            var mediaSourceSet = GetMediaSourceUrlSet(sceneData, trySearchNewScene);

            var downloaded = FileDownloader.AreFilesDownloaded(mediaSourceSet.Cast<object>());

            // The pooled set goes back to the pool after the result is captured, so it must not be
            // used past this point.
            MediaSourceUrlStruct.RecycleHashSet(mediaSourceSet);

            return downloaded;
        }

        /// <summary>
        /// 检查场景是否正在下载。并不检查是资源本身是否正在下载，如果要检查资源请通过资源检查工具类检查。
        /// </summary>
        public override bool IsSceneDownloading(int sceneId, bool indirect = false) {
            if (!indirect) {
                // The direct check only asks whether a session exists for this exact id.
                return sceneDownloadSessionDict.ContainsKey(sceneId);
            }
            else {
                if (sceneDownloadSessionDict.ContainsKey(sceneId)) {
                    return true;
                }
                else {
                    // 已经开始下载的场景数量一般不会很多，所以这么复杂并不会太影响程序效率
                    foreach (var dsm in sceneDownloadSessionDict.Keys) {
                        // For each downloading scene, loads its data (the newer version when
                        // SceneExist reports one) and checks its linked scenes; e.g. with scene 5
                        // downloading and linking {7}, IsSceneDownloading(7, true) returns true.
                        var sd = GetSceneData(dsm, SceneExist(dsm, true));
                        if (sd == null) {
                            // A downloading scene whose data cannot be found ends the search with
                            // false, even if a later session links the requested scene.
                            Debug.LogWarningFormat("SceneDataManager.IsSceneDownloading(): scene id not found! id={0}", sceneId);
                            return false;
                        }
                        if (sd.linkedScenes != null && sd.linkedScenes.Contains(sceneId)) {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public override bool AreAllScenesPlayable(bool trySearchNewScene = false) {
            // Same pattern as IsScenePlayable but over the URL set of all scenes, recycled after
            // the check.
            var urlSetSet = GetAllMediaSourceUrlSet(trySearchNewScene);

            var downloaded = FileDownloader.AreFilesDownloaded(urlSetSet.Cast<object>());

            MediaSourceUrlStruct.RecycleHashSet(urlSetSet);

            return downloaded;
        }

        public override void RetrieveFullFileSize(MonoBehaviour context, SceneDataModel sceneData, Action successCallback, ErrorCallbackDel failCallback = null) {
            // Delegates to the synchronous variant, so callbacks run before this returns; the
            // context argument is not used.
            RetrieveFullFileSize_Sync(sceneData, successCallback, failCallback);
        }

        private void RetrieveFullFileSize_Sync(SceneDataModel sceneData, Action successCallback, ErrorCallbackDel failCallback = null) {
            bool successMark = false;
            var sceneDataInUse = sceneData;

            // Passes true for trySearchNewScene, as DownloadScene_Coroutine does, so the sizes
            // cover the same set that would be downloaded.
            var sourceUrlStructSet = GetMediaSourceUrlSet(sceneDataInUse, true);
            var urlArray = sourceUrlStructSet.Select(x => x.url).ToArray();
            Debug.LogFormat("SceneDataManager.RetrieveFullFileSize_Coroutine(), ready to retrieve the full size of these sources. sceneId={0} current={1}\r\n sourceIdSet={2}",
                sceneDataInUse.id, sceneDataInUse.current, urlArray.EnumerableToString(false));
            // retrieve full file size
            float fileSize = 0;
            foreach (var mss in sourceUrlStructSet) {
                // Each source's byte size is converted to MB and summed, so the total is in MB.
                fileSize += UrlSizeManager.FileSizeLongToFloatMB(mss.fileSize);
            }
            sceneDataInUse.SetFullSize(fileSize);
            // A total of zero is reported as a connection error: notDownloadedSize is reset,
            // failCallback runs and the method returns without saving.
            if (fileSize > 0)
                successMark = true;
            else {
                successMark = false;
                sceneDataInUse.notDownloadedSize = 0;
                failCallback?.Invoke(ErrorCode.CONNECT, LocalizeReader.GetString("Error_Internet_General"), "SceneDataManager.RetrieveFullFileSize() has error. Retrieve size failed. urlArray=\r\n" + urlArray.EnumerableToString(true), "");
                return;
            }

            var notDownloadedMediaSet = MediaSourceUrlStruct.RequestHashSet();
            // One single-element list is reused so each source is checked on its own without a new
            // list per source.
            var sourceKeyTemp = new List<object>(); // 为了减少产生的对象数量使用的临时容器
            foreach (var src in sourceUrlStructSet) {
                sourceKeyTemp.Clear();
                sourceKeyTemp.Add(src);
                if (!FileDownloader.AreFilesDownloaded(sourceKeyTemp)) {
                    notDownloadedMediaSet.Add(src);
                }
            }
            // Sums bytes of the missing sources and converts once; e.g. sources of 30 and 20 MB
            // with only the second missing give 20.
            sceneDataInUse.notDownloadedSize = UrlSizeManager.FileSizeLongToFloatMB(notDownloadedMediaSet.Sum(x => x.fileSize));

            MediaSourceUrlStruct.RecycleHashSet(sourceUrlStructSet);
            MediaSourceUrlStruct.RecycleHashSet(notDownloadedMediaSet);

            // The success callback runs before SaveSceneData, so it sees the updated model before
            // it is written.
            if (successMark && successCallback != null) {
                successCallback();
            }

            SaveSceneData(sceneDataInUse);
        }

        /// <summary>
        /// Same steps as RetrieveFullFileSize_Sync split across yields, except SetFullSize runs
        /// only for a positive total and notDownloadedSize is left unchanged on failure.
        /// </summary>
        private IEnumerator<float> RetrieveFullFileSize_Coroutine(SceneDataModel sceneData, Action successCallback, ErrorCallbackDel failCallback = null) {
            bool successMark = false;
            var sceneDataInUse = sceneData;

            yield return float.NegativeInfinity;

            var sourceUrlStructSet = GetMediaSourceUrlSet(sceneDataInUse, true);

            string[] urlArray = sourceUrlStructSet.Select(x => x.url).ToArray();
            Debug.LogFormat("SceneDataManager.RetrieveFullFileSize_Coroutine(), ready to retrieve the full size of these sources. sceneId={0} current={1}\r\n sourceIdSet={2}",
                sceneDataInUse.id, sceneDataInUse.current, urlArray.EnumerableToString(false));

            // retrieve full file size
            float fileSize = 0;
            foreach (var mss in sourceUrlStructSet) {
                fileSize += UrlSizeManager.FileSizeLongToFloatMB(mss.fileSize);
            }
            if (fileSize > 0) {
                sceneDataInUse.SetFullSize(fileSize);
                successMark = true;
            }
            else {
                successMark = false;
                failCallback?.Invoke(ErrorCode.CONNECT, LocalizeReader.GetString("Error_Internet_General"), "SceneDataManager.RetrieveFullFileSize() has error. Retrieve size failed. urlArray=\r\n" + urlArray.EnumerableToString(true), "");
                yield break;
            }

            yield return float.NegativeInfinity;

            var notDownloadedMediaSet = MediaSourceUrlStruct.RequestHashSet();
            var sourceKeyTemp = new List<object>(); // 为了减少产生的对象数量使用的临时容器
            foreach (var src in sourceUrlStructSet) {
                sourceKeyTemp.Clear();
                sourceKeyTemp.Add(src);
                if (!FileDownloader.AreFilesDownloaded(sourceKeyTemp)) {
                    notDownloadedMediaSet.Add(src);
                }
            }
            sceneDataInUse.notDownloadedSize = UrlSizeManager.FileSizeLongToFloatMB(notDownloadedMediaSet.Sum(x => x.fileSize));

            MediaSourceUrlStruct.RecycleHashSet(sourceUrlStructSet);
            MediaSourceUrlStruct.RecycleHashSet(notDownloadedMediaSet);

            yield return float.NegativeInfinity;

            if (successMark) {
                successCallback?.Invoke();
            }

            SaveSceneData(sceneDataInUse);
        }

        /// <summary>
        /// 下载场景用
        /// </summary>
        public override void DownloadScene(int sceneId, Action successCallback, ErrorCallbackDel failCallback = null) {
            // Decides whether GetSceneData returns the newer scene version; the flag is also
            // stored on the session.
            bool isNewScene = SceneExist(sceneId, true);
            var usedModel = GetSceneData(sceneId, isNewScene);

            // A missing model reports SCENE_ID_NONEXIST and creates no session.
            if (usedModel == null) {
                string errorMsg = string.Format("SceneDataManager.DownloadScene() scene not found! id={0} newer version exist={1}", sceneId, isNewScene);
                Debug.LogError(errorMsg);
                if (failCallback != null) {
                    failCallback(ErrorCode.SCENE_ID_NONEXIST, LocalizeReader.GetString("Error_General"), errorMsg, "");
                }
                return;
            }
            // A repeated request for a running download swaps the callbacks instead of starting a
            // second coroutine.
            if (IsSceneDownloading(sceneId)) {
                sceneDownloadSessionDict[sceneId].ResetCallbacks(successCallback, failCallback);
            }
            else {
                // StartCoroutine runs the coroutine up to its first yield before this assignment
                // stores the session.
                sceneDownloadSessionDict[sceneId] = new SceneDownloadSession(
                    AppManager.instance.StartCoroutine(DownloadScene_Coroutine(usedModel)), successCallback, failCallback);
                sceneDownloadSessionDict[sceneId].isNewScene = isNewScene;
            }
        }

        private IEnumerator DownloadScene_Coroutine(SceneDataModel usedModel) {
            bool success = true;

            int sceneId = usedModel.id;
            // The key includes the scene id, so concurrent downloads each hold and release their
            // own prevent-sleep request.
            AppManager.SetPreventSleep(true, typeof(SceneDataManager).Name + "_" + sceneId);

            var necessaryResources = GetMediaSourceUrlSet(usedModel, true);

            Debug.LogFormat("SceneDataManager.DownloadScene_Coroutine() start download media id={0} fullSize={1}\r\n files to be download=\r\n{2}", sceneId, usedModel.fullSize, necessaryResources.EnumerableToString(true));
            // The session is only stored in the dictionary after StartCoroutine returns, so the
            // dictionary must not be indexed before this yield.
            yield return null;

            // Kept on the session so CancelDownloadScene can see which URLs other running scenes
            // still need.
            sceneDownloadSessionDict[sceneId].keyInDownloading = necessaryResources;
            if (usedModel.fullSize == 0) {
                Debug.LogWarning("SceneDataManager.DownloadScene_Coroutine() media source files size is not retrieved, will do this later.");
            }
            // With fullSize 0 every weight below is 0, and the size check further down fails the
            // download.
            float totalFileSize = usedModel.fullSize;
            foreach (var resource in necessaryResources) {
                // Empty URLs get neither a downloader nor a weight, which keeps the two lists
                // aligned.
                if (string.IsNullOrEmpty(resource.url))
                    continue;

                float currentSectionFileSize = UrlSizeManager.FileSizeLongToFloatMB(resource.fileSize);
                // Weight is this file's share of the total; e.g. 30 MB of 120 MB gives 0.25.
                float weight = totalFileSize == 0 ? 0 : 1f * currentSectionFileSize / totalFileSize;
                sceneDownloadSessionDict[sceneId].weightList.Add(weight);
                // Downloads start here through CacheManager, before the storage check below; the
                // file name is the name the download is saved under.
                sceneDownloadSessionDict[sceneId].downloaderList.Add(DownloadResource(resource, resource.fileName)); // 名称为下载保存的文件名用
            }

            totalFileSize = usedModel.fullSize;

            yield return null;

            // Needs (notDownloadedSize + 1) × 1.1 MB free; e.g. 200 MB still missing requires 221
            // MB. notDownloadedSize comes from the last RetrieveFullFileSize.
            if (AppManager.GetAvailableStorageSpaceMB() < (usedModel.notDownloadedSize + 1) * 1.1f) { // 要加1防止有未统计进去的文件，乘1.1是留余量
                success = false;
                if (sceneDownloadSessionDict[sceneId].failCallback != null) {
                    sceneDownloadSessionDict[sceneId].failCallback(ErrorCode.STORAGE2, LocalizeReader.GetString("Error_Storage_NotEnough"), "DownloadScene_Coroutine() not enough storage space.", "");
                }
            }
            else if (totalFileSize <= 0) {
                // Reached only with enough storage but no known total size, reported as a download
                // failure.
                success = false;
                if (sceneDownloadSessionDict[sceneId].failCallback != null) {
                    sceneDownloadSessionDict[sceneId].failCallback(ErrorCode.CONNECT, LocalizeReader.GetString("Error_Internet_FileDownload_Fail"), "DownloadScene_Coroutine() total full file size is 0 or unretrievable, happened on file retrieving total file size. sceneid=" + sceneId, "");
                }
            }
            else {
                yield return null;
                bool finished = false;
                while (!finished) {
                    // Assumed finished until any downloader in this pass reports otherwise.
                    finished = true;
                    float newProgress = 0;
                    // Yields after every downloader, so one pass takes at least one frame per file
                    // plus the 0.1 s wait.
                    for (int i = 0; i < sceneDownloadSessionDict[sceneId].weightList.Count; i++) {
                        var dw = sceneDownloadSessionDict[sceneId].downloaderList[i];
                        if (!dw.finished) {
                            finished = false;
                        }
                        // The first failed file calls failCallback and marks the session unsuccessful, but
                        // the loop keeps polling until every downloader reports finished. Success
                        // handling is then skipped.
                        if (dw.HasError()) {
                            // The success flag limits the fail callback to the first error across
                            // all passes.
                            if (success && sceneDownloadSessionDict[sceneId].failCallback != null) {
                                sceneDownloadSessionDict[sceneId].failCallback(ErrorCode.URL_DOWNLOAD_FAILED, LocalizeReader.GetString("Error_Internet_FileDownload_Fail"), "DownloadScene_Coroutine() url download failed, reason: " + dw.errorMessage + "\r\n url=" + dw.url, "");
                            }
                            success = false;
                            yield return null;
                        }
                        // Sums progress × weight; e.g. downloaders at 50 and 100 with weights 0.25
                        // and 0.75 give 87.5, stored as 87.
                        newProgress += 1f * sceneDownloadSessionDict[sceneId].downloaderList[i].progress * sceneDownloadSessionDict[sceneId].weightList[i];
                        yield return null;
                    }
                    sceneDownloadSessionDict[sceneId].currentProgress = (int)newProgress;
                    // Realtime wait, so polling is unaffected by Time.timeScale.
                    yield return new WaitForSecondsRealtime(0.1f);
                }

                // Set to 100 after the loop even when some downloader reported an error.
                sceneDownloadSessionDict[sceneId].currentProgress = 100;
            }

            // 等待申请/写入硬盘数据
            yield return new WaitForSecondsRealtime(0.1f);

            if (success) { // 下载资源成功

                // DownloadScene_CompleteSuccess runs before the caller's success callback.
                DownloadScene_CompleteSuccess(usedModel);
                if (sceneDownloadSessionDict[sceneId].successCallback != null) {
                    sceneDownloadSessionDict[sceneId].successCallback();
                }
            }

            // Removed on success and failure alike, so IsSceneDownloading is false from here on
            // and DownloadScene_GetProgress returns 0.
            sceneDownloadSessionDict.Remove(sceneId);
            yield return null;

            // Recycled only after the session is gone, so nothing reaches the set through the
            // dictionary anymore.
            MediaSourceUrlStruct.RecycleHashSet(necessaryResources);
            AppManager.SetPreventSleep(false, typeof(SceneDataManager).Name + "_" + sceneId);
        }

        /// <summary>
        /// 下载场景用 这个进度是总进度 （0-100）
        /// </summary>
        public override int DownloadScene_GetProgress(int sceneId) {
            // Unknown or finished scenes report 0, not 100.
            if (!sceneDownloadSessionDict.ContainsKey(sceneId) || sceneDownloadSessionDict[sceneId] == null) {
                return 0;
            }
            return sceneDownloadSessionDict[sceneId].currentProgress;
        }

        /// <summary>
        /// 下载场景用 取消下载场景
        /// </summary>
        public override void CancelDownloadScene(int sceneId) {
            // The session has to exist; indexing the dictionary with an unknown id throws
            // KeyNotFoundException.
            AppManager.instance.StopCoroutine(sceneDownloadSessionDict[sceneId].downloadCoroutine);
            sceneDownloadSessionDict[sceneId].downloadCoroutine = null;
            Debug.LogFormat("SceneDataManager.CancelDownloadScene(), Canceling scene download, sceneId={0}", sceneId);

            // A URL is cancelled only if no other session lists it; e.g. if scenes 3 and 4 both
            // need URL A, cancelling 3 leaves A downloading for 4.
            foreach (var mediaSource in sceneDownloadSessionDict[sceneId].keyInDownloading) {
                bool stillNeedFlag = false;
                // 查看是否还有其他要下载的内容需要当前的资源（可能有重复资源）
                foreach (var sceneSes in sceneDownloadSessionDict) {
                    if (sceneSes.Key != sceneId) {
                        if (sceneSes.Value.keyInDownloading.Contains(mediaSource)) {
                            stillNeedFlag = true;
                            break;
                        }
                    }
                }

                if (!stillNeedFlag) { // 如果已经没用了则停止对资源的下载
                    FileDownloader.CancelDownload(mediaSource);
                }
            }

            sceneDownloadSessionDict.Remove(sceneId);
            // Releases the same per-scene prevent-sleep key the coroutine would release at its
            // end.
            AppManager.SetPreventSleep(false, typeof(SceneDataManager).Name + "_" + sceneId);
        }

        #endregion


        #region 实现基类里有关操作保存的保护方法

        // --------------总数据----------------------

        protected override void SaveSceneListData() {
            sceneListSaveData.SaveData();
        }

        protected override SceneListData LoadSceneListData() {
            return SceneListData.LoadData(false);
        }

        // 资源相关
        protected override void SaveMediaSourceData() {
            mediaSourceListSaveData.SaveData();
        }

        protected override MediaSourceDataCollection LoadMediaSourceData() {
            return MediaSourceDataCollection.LoadData(false);
        }

        // --------------场景----------------------

        protected override void SaveSceneData(SceneDataModel sdm) {
            // Each scene model persists itself; the manager only triggers the save.
            sdm.SaveData();
        }

        // 载入保存的场景文件 载入完成后直接加载
        protected override void LoadAllSceneData() {
            // Set when any listed scene fails to load, which triggers a rebuild of the scene list
            // at the end.
            bool reCheckNewestSceneExist = false;

            foreach (int sceneData in sceneListSaveData.sceneList) {
                // The constructed model with the id is passed to LoadData; the second constructor
                // argument is true here and false for the new-scene list below.
                SceneDataModel sdm = SceneDataModel.LoadData(new SceneDataModel(sceneData, true), false);
                if (sdm != null) {
                    sceneDataDict.Add(sceneData, sdm);
                }
                else {
                    reCheckNewestSceneExist = true;
                }
            }

            // newSceneList can be null, unlike sceneList, which is enumerated without a check.
            if (sceneListSaveData.newSceneList != null) {
                foreach (int sceneData in sceneListSaveData.newSceneList) {
                    SceneDataModel sdm = SceneDataModel.LoadData(new SceneDataModel(sceneData, false), false);
                    if (sdm != null) {
                        newSceneDataDict.Add(sceneData, sdm);
                    }
                    else {
                        reCheckNewestSceneExist = true;
                    }
                }
            }


            HashSet<int> needEraseScene = new HashSet<int>();
            // 检查用户下载的场景中是否有资源没有下载事全的
            foreach (var sce in sceneDataDict.Values) {
                // Deleted only when the user downloaded it, files are missing, it is not the start
                // scene and streaming is off.
                if (sce.userDownloaded && !IsScenePlayable(sce) && sce.id != startSceneId && !DataContainer.instance.enableStreaming) { // 如果用户有下载但是没东西可以读取，那么就删掉
                    Debug.LogErrorFormat("SceneDataManager.InitLoadSceneData() scene is downloaded but not all assets are download, they'll be deleted. scene id={0}", sce.id);
                    // Cleared before deletion so no downloaded flag remains if the delete leaves
                    // data behind.
                    sce.userDownloaded = false; // 以防有残留记录
                    needEraseScene.Add(sce.id);
                }
            }
            if (needEraseScene.Count > 0) {
                // Ids are collected first and deleted after the loop, so sceneDataDict.Values is
                // not being enumerated while scenes are deleted.
                foreach (var sce in needEraseScene) {
                    DeleteScene(sce, false);
                }
            }

            if (reCheckNewestSceneExist) {// 如果损坏了那就全部重来
                // The list is rebuilt and then saved so the stored list matches the scenes that
                // actually loaded.
                ApplySceneListData(); // 进这个方法主要是与新场景版本有关，如果没载入好那么正常的游戏触发逻辑将失效
                SaveSceneListData();
            }
        }

        protected override void DeleteSceneData(SceneDataModel sdm) {
            sdm.DeleteData();
        }

        #endregion

        //----------------------------仅此类实现自己的新方法

        protected override void DeleteResource(params MediaSourceUrlStruct[] resourceKeys) {
            // Removes the cached files for the given resource keys from CacheManager.
            CacheManager.RemoveItems(resourceKeys.Cast<object>());
        }

        private FileDownloader DownloadResource(object resourceKey, string fileName) {
            // AppManager.instance is passed to CacheManager as the MonoBehaviour host for the
            // download.
            return CacheManager.CacheContent(resourceKey, fileName, AppManager.instance);
        }

        public override string GetMediaSourceMainFilePath(int sourceId, MediaQualityType requireQuality = MediaQualityType.raw, bool withPrefix = false) {
            // Resolves the main URL at the requested quality, then maps it to its cached file
            // path; withPrefix is passed through unchanged.
            return CacheManager.GetCachedFilePath(GetMediaSourceMainUrl(sourceId, requireQuality), withPrefix);
        }
    }
}
