/*
 * Stands in for a real scene data manager by keeping all download state in memory: nothing is
 * loaded from disk, and the save methods only log. A scene download either completes at once, when
 * no MonoBehaviour has been given through SetCoroutineMB, or is simulated by one shared coroutine
 * that advances a progress value for each scene every frame. Finishing a download adds the scene
 * id to sceneDownloadedList and its media sources to mediaSourceDownloadedList, and the playable
 * checks read only that set. The three downloading dictionaries are keyed by scene id and filled
 * together by DownloadScene, and the coroutine clears a finished id from all three.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalvaRio;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo
{
    public class SceneDataManagerTest : SceneDataManagerBase
    {
        /// <summary>
        /// Ids of scenes whose download has finished, on either the synchronous or the coroutine
        /// path.
        /// </summary>
        public HashSet<int> sceneDownloadedList { get; private set; }
        /// <summary>
        /// Media sources counted as present; the playable checks test membership here, and
        /// DeleteResource removes keys from it.
        /// </summary>
        public HashSet<MediaSourceUrlStruct> mediaSourceDownloadedList { get; private set; }

        /// <summary>
        /// When null, downloads complete synchronously; once set, DownloadScene takes the simulated
        /// asynchronous path.
        /// </summary>
        private MonoBehaviour coroutineGO;
        /// <summary>
        /// Handle of the running download coroutine, null when none runs, so DownloadScene starts
        /// at most one at a time.
        /// </summary>
        private Coroutine downloadingCoroutine;
        /// <summary>
        /// Progress per scene id, from 0 up to 100 or a little past it; an entry exists only while
        /// the scene is downloading.
        /// </summary>
        private Dictionary<int, float> sceneDownloadingList;
        private Dictionary<int, SceneDataModel> sceneDownloadingDict;
        /// <summary>
        /// Success callback per scene id; a later DownloadScene call for the same id replaces the
        /// earlier callback.
        /// </summary>
        private Dictionary<int, Action> sceneDownloadCallbackDict;

        public static SceneDataManagerTest CreateInstance(string _hubName = null)
        {
            return new SceneDataManagerTest(_hubName);
        }

        public SceneDataManagerTest(string _hubName = null) : base(_hubName)
        {

        }

        /// <summary>
        /// Creates empty download bookkeeping after the base initialisation, so the manager starts
        /// with nothing downloaded.
        /// </summary>
        protected override void InitManager()
        {
            base.InitManager();
            sceneDownloadedList = new HashSet<int>();
            mediaSourceDownloadedList = new HashSet<MediaSourceUrlStruct>();
            sceneDownloadingList = new Dictionary<int, float>();
            sceneDownloadingDict = new Dictionary<int, SceneDataModel>();
            sceneDownloadCallbackDict = new Dictionary<int, Action>();
        }

        /// <summary>
        /// Must be called before DownloadScene to get the coroutine path; requests made earlier
        /// have already completed synchronously.
        /// </summary>
        public void SetCoroutineMB(MonoBehaviour newCoroutineHelper)
        {
            coroutineGO = newCoroutineHelper;
        }

        public IEnumerable<int> GetSceneDataIdList()
        {
            return sceneDataDict.Keys;
        }

        public IEnumerable<int> GetNewSceneDataIdList()
        {
            return newSceneDataDict.Keys;
        }

        public IEnumerable<MediaSourceUrlStruct> GetDownloadedMediaSourceUrlStructList()
        {
            return mediaSourceDownloadedList;
        }

        public int GetStartSceneId()
        {
            return sceneListSaveData.startScene;
        }

        public int GetNewStartSceneId()
        {
            return sceneListSaveData.newStartScene;
        }

        /// <summary>
        /// True only if every source gathered for all scenes is in mediaSourceDownloadedList; an
        /// empty gathered set yields true.
        /// </summary>
        public override bool AreAllScenesPlayable(bool trySearchNewScene = false)
        {
            foreach (var source in GetAllMediaSourceUrlSet(trySearchNewScene))
            {
                if (!mediaSourceDownloadedList.Contains(source))
                {
                    return false;
                }
            }
            return true;
        }

        public override void DownloadScene(int sceneId, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            Debug.LogFormat("SceneDataManagerTest.DownloadScene(): download scene. id={0}", sceneId);
            var newSceneData = GetSceneData(sceneId, SceneExist(sceneId, true));
            if (coroutineGO == null)
            {
                //download is none interrupted operation
                mediaSourceDownloadedList.UnionWith(GetMediaSourceUrlSet(newSceneData, true));
                // The scene's sources were added to mediaSourceDownloadedList just before, so they
                // are already marked when successCallback runs.
                DownloadScene_CompleteSuccess(newSceneData);
                sceneDownloadedList.Add(sceneId);
                if (successCallback != null)
                {
                    successCallback();
                }
            }
            else
            {
                //download is an asynchronous process that requires a coroutine
                if (!sceneDownloadingList.ContainsKey(sceneId))
                {
                    // A repeated request for a scene that is already downloading keeps its current
                    // progress instead of restarting at 0.
                    sceneDownloadingList.Add(sceneId, 0);
                }
                if (downloadingCoroutine == null)
                {
                    // A scene requested while the coroutine is running is picked up by its next
                    // pass over sceneDownloadingList.
                    downloadingCoroutine = coroutineGO.StartCoroutine(DownloadScene_Coroutine());
                }
                // These are set after StartCoroutine, which runs the body up to its first yield at
                // once; that first pass only raises a new entry's progress from 0, so the data and
                // callback are in place before completion reads them.
                sceneDownloadingDict[sceneId] = newSceneData;
                sceneDownloadCallbackDict[sceneId] = successCallback;
            }
        }

        /// <summary>
        /// Each frame adds 0.1 to every scene's progress, so a scene needs roughly 1000 frames,
        /// about 17 seconds at 60 fps, to reach 100. On the pass after that it completes, its
        /// callback runs and its id leaves all three dictionaries. The loop ends once no scene is
        /// left.
        /// </summary>
        System.Collections.IEnumerator DownloadScene_Coroutine()
        {
            while (sceneDownloadingList.Count > 0)
            {
                // Iterates over a snapshot, so entries can be changed or removed during the pass.
                foreach (var pair in sceneDownloadingList.ToArray())
                {
                    if (pair.Value < 100)
                    {
                        sceneDownloadingList[pair.Key] += 0.1f;
                    }
                    else
                    {
                        DownloadScene_CompleteSuccess(sceneDownloadingDict[pair.Key]);
                        sceneDownloadedList.Add(pair.Key);
                        mediaSourceDownloadedList.UnionWith(GetMediaSourceUrlSet(sceneDownloadingDict[pair.Key], true));
                        sceneDownloadCallbackDict[pair.Key]?.Invoke();
                        sceneDownloadingList.Remove(pair.Key);
                        sceneDownloadingDict.Remove(pair.Key);
                        sceneDownloadCallbackDict.Remove(pair.Key);
                    }
                }
                yield return null;
            }
            // Cleared so that the next DownloadScene starts a fresh coroutine.
            downloadingCoroutine = null;
        }

        /// <summary>
        /// Without a coroutine helper downloads finish at once, so 100 is reported. Otherwise the
        /// float progress is truncated, for example 42.97 gives 42. The id must still be
        /// downloading, because the dictionary indexer is used directly.
        /// </summary>
        public override int DownloadScene_GetProgress(int sceneId)
        {
            if (coroutineGO == null)
            {
                return 100;
            }
            return (int)sceneDownloadingList[sceneId];
        }

        /// <summary>
        /// True from DownloadScene until the coroutine completes the scene or CancelDownloadScene
        /// removes it; the synchronous path never registers the id.
        /// </summary>
        public override bool IsSceneDownloading(int sceneId, bool indirect = false)
        {
            if (sceneDownloadingList.ContainsKey(sceneId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the progress entry, which takes the scene out of the coroutine's loop so
        /// that it never completes.
        /// </summary>
        public override void CancelDownloadScene(int sceneId)
        {
            sceneDownloadingList.Remove(sceneId);
        }

        /// <summary>
        /// Same membership test as AreAllScenesPlayable, limited to one scene's sources.
        /// </summary>
        public override bool IsScenePlayable(SceneDataModel sceneData, bool trySearchNewScene = false)
        {
            foreach (var source in GetMediaSourceUrlSet(sceneData, trySearchNewScene))
            {
                if (!mediaSourceDownloadedList.Contains(source))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports success at once without measuring anything.
        /// </summary>
        public override void RetrieveFullFileSize(MonoBehaviour context, SceneDataModel sceneData, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            if (successCallback != null)
            {
                successCallback();
            }
        }

        public override string ToString()
        {
            return string.Format("sceneDataList= {0}\r\n " +
                "newSceneDataList= {1}\r\n " +
                "startScene= {2} newStartScene= {3}\r\n " +
                "mediaSourceDownloadedList=\r\n {4}",
                GetSceneDataIdList().EnumerableToString(),
                GetNewSceneDataIdList().EnumerableToString(),
                GetStartSceneId(), GetNewStartSceneId(),
                GetDownloadedMediaSourceUrlStructList().EnumerableToString(true));
        }

        /// <summary>
        /// Only removes the keys from mediaSourceDownloadedList, so scenes that use them stop
        /// counting as playable; no files are touched.
        /// </summary>
        protected override void DeleteResource(params MediaSourceUrlStruct[] resourceKeys)
        {
            foreach (var resource in resourceKeys)
            {
                mediaSourceDownloadedList.RemoveWhere(x => x.Equals(resource));
            }
        }

        /// <summary>
        /// Persistence is replaced by a log line; nothing is stored.
        /// </summary>
        protected override void SaveSceneData(SceneDataModel sdm)
        {
            Debug.LogFormat("SceneDataManagerTest.SaveSceneData(): scene data saved. id={0}", sdm.id);
        }

        protected override void SaveSceneListData()
        {
            Debug.LogFormat("SceneDataManagerTest.SaveSceneListData(): " +
                "scene list data saved. " +
                "\r\n startScene={0}, newStartScene={1} " +
                "\r\n sceneList={2} " +
                "\r\n newSceneList={3}",
                sceneListSaveData.startScene,
                sceneListSaveData.newStartScene,
                sceneListSaveData.sceneList.EnumerableToString(),
                sceneListSaveData.newSceneList.EnumerableToString());
        }

        /// <summary>
        /// Starts with an empty media source collection whose dictionary is created, so it is never
        /// null.
        /// </summary>
        protected override Model.UserData.MediaSourceDataCollection LoadMediaSourceData()
        {
            return new Model.UserData.MediaSourceDataCollection()
            {
                dataDict = new Dictionary<int, MediaSourceData>(),
            };
        }

        protected override Model.UserData.SceneListData LoadSceneListData()
        {
            return new Model.UserData.SceneListData();
        }

        /// <summary>
        /// No local files exist here, so every source yields an empty path.
        /// </summary>
        public override string GetMediaSourceMainFilePath(int sourceId, MediaQualityType requireQuality = MediaQualityType.raw, bool withPrefix = false)
        {
            return string.Empty;
        }

        #region no use methods, just in order to make code compile.
        protected override void DeleteSceneData(SceneDataModel sdm)
        {

        }

        protected override void LoadAllSceneData()
        {
            
        }

        protected override void SaveMediaSourceData()
        {
            
        }

        #endregion
    }
}
