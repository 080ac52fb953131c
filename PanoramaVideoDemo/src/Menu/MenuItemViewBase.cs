/*
 * Base class for a pooled menu entry that tracks whether one scene is available locally and drives
 * its download, update, delete and play actions. SetView stores the item and scene data and sets
 * resetView. StartLoadItem, called from SetView or OnEnable, then asks the subclass for the cover
 * once per SetView. The public InitializeStatus checks playability and updates, and may request
 * the full file size; those callbacks lead to RefreshDownloadStatus or a final status. A download
 * runs a MEC coroutine that passes progress each frame to the subclass and settles the status when
 * the download stops. Errors go to the log and to APICommunicationService, and a chosen set is
 * also shown to the user.
 */
using System;
using System.Collections.Generic;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using UnityEngine;
using GalvaRio;
using GalvaRio.ExComponent;
using GalvaRio.ObjectPool;

namespace PanoramaVideoDemo.Menu
{
    public abstract class MenuItemViewBase : MonoBehaviour, IRecyclableGameObject
    {
        public enum MenuMediaItemStatus
        {
            NotPrepared, //初始化時狀態 (尚未讀取)
            NotValid, //因各種原因該影片不該出現在選單。且因為是剛讀到就判定，所以等同初始化
            NotDownloaded, //未下載狀態
            /// <summary>
            /// Set by DownloadScene_Start while the poll coroutine is running.
            /// </summary>
            Downloading,
            /// <summary>
            /// The scene is playable from local data, or the size lookup failed but local data was
            /// still playable.
            /// </summary>
            Downloaded,
            /// <summary>
            /// Chosen by RefreshDownloadStatus when the scene manager reports an update; it offers
            /// both play and update.
            /// </summary>
            NeedUpdate
        }
        
        protected ObjectInfo info; //for signing and debug use.
        /// <summary>
        /// Copied from the menu item in SetView and used to look up the thumbnail URL.
        /// </summary>
        protected int coverImgSourceId;
        public SceneDataModel sceneObj { get; protected set; }
        public MenuElementItemDataModel menuItemObj { get; protected set; }
        protected Action<int, bool> playAction;
        /// <summary>
        /// True for 30 frames after a play request; CallPlay ignores clicks while it is set.
        /// </summary>
        protected bool playActionCooldown;

        /// <summary>
        /// Whole megabytes from AppUtility.GetMBIntFromFloat. It is reset to 0 in SetView, so it
        /// stays unknown until a size lookup returns.
        /// </summary>
        protected int totalFileSizeMB;
        /// <summary>
        /// Cleared in SetView and set through SetReadyToShow once the subclass's cover fetch
        /// succeeds or fails.
        /// </summary>
        public bool isReadyToShow { get; protected set; }
        public MenuMediaItemStatus currentStatus { get; protected set; }

        /// <summary>
        /// True from SetView until the first StartLoadItem. It limits cover loading to once per
        /// SetView and tells OnEnable whether the data is fresh.
        /// </summary>
        protected bool resetView;

        /// <summary>
        /// Raised when the entry should leave the menu, as after a delete in offline mode.
        /// </summary>
        public event Action<MenuItemViewBase> recycleRequestEvent;
        /// <summary>
        /// Handle of the single progress poller. It is killed before a new one starts and in
        /// ResetValue.
        /// </summary>
        protected CoroutineHandle downloadDetectCoroutine;
        /// <summary>
        /// Only these error codes are shown to the user; every other error is logged and reported
        /// only.
        /// </summary>
        protected static readonly HashSet<int> showErrorCol = new HashSet<int>
        {
            AppErrorConstant.ERROR_PHONE_STORAGE_NOT_ENOUGH
        };
        
        /// <summary>
        /// Delete is offered only when the hub setting allows it and exhibition mode is off.
        /// </summary>
        protected bool systemShowDelete => 
            DataContainer.instance.hubSetting.showDelete
            && !DataContainer.instance.exhibitionMode;

        protected ErrorCallbackDel ErrorCallback => OutputError;

        /// <summary>
        /// Drops any pending cover load and stops the progress poller, so a recycled object stops
        /// polling for its previous scene.
        /// </summary>
        public virtual void ResetValue()
        {
            resetView = false;
            if (downloadDetectCoroutine.IsValid)
            {
                Timing.KillCoroutines(downloadDetectCoroutine);
            }
        }

        protected void InvokeRecycleRequest()
        {
            recycleRequestEvent?.Invoke(this);
        }

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// rebound is read before StartLoadItem clears resetView. If the object is re-enabled
        /// without new data while Downloading and no poller is alive, for example after ResetValue
        /// killed it, DownloadScene_Start requests the download again and restarts polling.
        /// </summary>
        protected void OnEnable()
        {
            var rebound = resetView;
            StartLoadItem();
            if (rebound == false && 
                currentStatus == MenuMediaItemStatus.Downloading &&
                downloadDetectCoroutine.IsValid == false)
            {
                DownloadScene_Start();
            }
        }

        /// <summary>
        /// Picks MIManager.instance when it exists, otherwise this entry, as the MonoBehaviour
        /// passed to the size lookup.
        /// </summary>
        protected MonoBehaviour GetContext()
        {
            if (MIManager.instance != null)
            {
                return MIManager.instance;
            }

            return this;
        }

        /// <summary>
        /// Resets all per-item state for reuse from the pool. If the object is inactive, the cover
        /// fetch waits for OnEnable, which sees resetView still true.
        /// </summary>
        public virtual void SetView(MenuElementItemDataModel menuItemDataModel, SceneDataModel sceneDataModel,
            Action<int, bool> _playAction)
        {
            name = menuItemDataModel.title;
            sceneObj = sceneDataModel;
            menuItemObj = menuItemDataModel;
            coverImgSourceId = menuItemDataModel.coverImageMediaId;
            playAction = _playAction;
            playActionCooldown = false;
            isReadyToShow = false;
            totalFileSizeMB = 0;
            resetView = true;

            // Debug labels on the ObjectInfo component, filled only in the editor when logging
            // allows it.
            if (Application.isEditor && AppFeatureOption.LogOptions.DISABLE_OBJECTINFO == false)
            {
                if (info == null)
                {
                    info = GetComponent<GalvaRio.ExComponent.ObjectInfo>();
                }

                if (info != null && sceneObj != null)
                {
                    info.SetInfo(true, new[] { sceneObj.ToString() });
                    info.SetInfo(false, new[] { "CoverId=" + coverImgSourceId });
                    info.SetInfo(false, new[] { "linkedScenes= " + sceneObj.linkedScenes.EnumerableToString() });
                    var urlSetTemp = DataContainer.instance.sceneDataManager.GetMediaSourceUrlSet(sceneObj);
                    info.SetInfo(false, new[] { "requiredResources = " + urlSetTemp.EnumerableToString() });
                    // The set from GetMediaSourceUrlSet is handed back through RecycleHashSet once
                    // its text has been taken.
                    MediaSourceUrlStruct.RecycleHashSet(urlSetTemp);
                }
            }

            if (gameObject.activeInHierarchy)
            {
                StartLoadItem();
            }

            // With download-all or exhibition mode, a playable scene is marked as user-downloaded
            // and saved. InitializeStatus then takes the downloaded branch for it.
            if (DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart ||
                DataContainer.instance.exhibitionMode)
            {
                if (DataContainer.instance.sceneDataManager.IsScenePlayable(sceneDataModel))
                {
                    if (sceneDataModel.userDownloaded == false)
                    {
                        sceneDataModel.userDownloaded = true;
                        sceneDataModel.SaveData();
                    }
                }
            }
        }

        /// <summary>
        /// Returns early unless SetView has run since the last load. resetView is cleared only
        /// after the subclass hook starts the fetch.
        /// </summary>
        protected void StartLoadItem()
        {
            if (resetView == false)
            {
                return;
            }

            var urlStruct = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(coverImgSourceId,
                MediaQualityType.thumb);
            Debug.LogFormat("MenuMediaItemUIView.StartLoadItem() start retrieve cover! targetSceneId={0}, coverid={1}",
                sceneObj.id, coverImgSourceId);
            StartLoadItem_RetrieveCover(urlStruct);
            resetView = false;
        }

        protected abstract void StartLoadItem_RetrieveCover(MediaSourceUrlStruct urlStruct);

        protected void SetReadyToShow()
        {
            isReadyToShow = true;
        }

        protected virtual void SwitchStatus(MenuMediaItemStatus status)
        {
            currentStatus = status;
        }

        /// <summary>
        /// Cases: playable and downloaded with no update gives Downloaded. With an update while
        /// online, the size is fetched, leading to NeedUpdate. With an update while offline, the
        /// status is Downloaded. Otherwise, online fetches the size, and offline leaves the current
        /// status, which is NotPrepared after SetView.
        /// </summary>
        public void InitializeStatus()
        {
            //檢查本地檔案是否有更新，有的話更新檔案。(需要本地，且Log內有scenedata)
            if (IsScenePlayable() && sceneObj.userDownloaded)
            {
                if (HasSceneUpdate() && DataContainer.instance.offlineMode == false)
                {
                    RetrieveFullSize_Start();
                }
                else
                {
                    SwitchStatus(MenuMediaItemStatus.Downloaded);
                }
            }
            else
            {
                if (DataContainer.instance.offlineMode == false)
                {
                    RetrieveFullSize_Start();
                }
            }
        }

        /// <summary>
        /// If the scene manager still marks this scene as downloading, polling resumes instead of a
        /// status being chosen. Otherwise the status is NeedUpdate or NotDownloaded; playability is
        /// not checked here.
        /// </summary>
        protected void RefreshDownloadStatus()
        {
            if (DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneObj.id))
            {
                Debug.Log("MenuMediaItem.RefreshStatus() DownloadingMark detected, continue download id=" + sceneObj.id);
                DownloadScene_Start();
                return;
            }

            if (HasSceneUpdate())
            {
                SwitchStatus(MenuMediaItemStatus.NeedUpdate);
            }
            else
            {
                SwitchStatus(MenuMediaItemStatus.NotDownloaded);
            }
        }


        /// <summary>
        /// Offline, the entry requests recycling. Online, it returns to NotPrepared and runs
        /// InitializeStatus again, which fetches the size anew.
        /// </summary>
        protected void DeleteSceneClicked()
        {
            Debug.LogFormat("MenuMediaItem.DeleteMedia(): Delete media, id={0}", sceneObj.id);
            DataContainer.instance.sceneDataManager.DeleteScene(sceneObj.id);
            if (DataContainer.instance.offlineMode)
            {
                InvokeRecycleRequest();
            }
            else
            {
                SwitchStatus(MenuMediaItemStatus.NotPrepared);
                InitializeStatus();
            }
        }

        protected void OnDownloadButtonClicked()
        {
            DownloadScene_Start();
        }

        /// <summary>
        /// The poller is killed first so it cannot set a status after the cancel.
        /// RefreshDownloadStatus then picks NeedUpdate or NotDownloaded, or restarts polling if the
        /// manager still reports the download.
        /// </summary>
        protected void CancelDownloadSceneClicked()
        {
            Timing.KillCoroutines(downloadDetectCoroutine);
            DataContainer.instance.sceneDataManager.CancelDownloadScene(sceneObj.id);
            RefreshDownloadStatus();
        }

        protected virtual void OnPlayButtonClicked()
        {
            CallPlay(false);
        }

        protected void OnStreamingButtonClicked()
        {
            CallPlay(true);
        }

        #region Download Progress

        /// <summary>
        /// The callbacks below decide the status: success goes through RefreshDownloadStatus, and
        /// failure picks Downloaded or NotValid.
        /// </summary>
        protected void RetrieveFullSize_Start()
        {
            DataContainer.instance.sceneDataManager.RetrieveFullFileSize(GetContext(), sceneObj,
                RetrieveFullSize_Success, RetrieveFullSize_Failed);
        }

        protected void RetrieveFullSize_Success()
        {
            SetFullFileSize(sceneObj.fullSize);
            RefreshDownloadStatus();
        }

        /// <summary>
        /// The size is set to -1 so the subclass hides the size text. The error is reported, and
        /// playable local data keeps the scene usable as Downloaded; otherwise the entry becomes
        /// NotValid.
        /// </summary>
        protected void RetrieveFullSize_Failed(int errorCode, string userStr, string techStr, string stackTrace = null)
        {
            SetFullFileSize(-1);
            ErrorCallback(errorCode, userStr, techStr, stackTrace);
            if (IsScenePlayable())
            {
                SwitchStatus(MenuMediaItemStatus.Downloaded);
            }
            else
            {
                SwitchStatus(MenuMediaItemStatus.NotValid);
            }
        }

        protected virtual void SetFullFileSize(float _sizeMB)
        {
            totalFileSizeMB = AppUtility.GetMBIntFromFloat(_sizeMB);
        }

        /// <summary>
        /// Order: request the download, kill any old poller, start a new one, then switch to
        /// Downloading. Only one poller runs for the entry.
        /// </summary>
        protected virtual void DownloadScene_Start()
        {
            DataContainer.instance.sceneDataManager.DownloadScene(sceneObj.id, DownloadScene_Success,
                DownloadScene_Failed);
            if (downloadDetectCoroutine.IsValid)
            {
                Timing.KillCoroutines(downloadDetectCoroutine);
            }
            downloadDetectCoroutine = Timing.RunCoroutine(DownloadScene_DetectionCoroutine());
            SwitchStatus(MenuMediaItemStatus.Downloading);
        }

        /// <summary>
        /// Left empty because completion is detected by DownloadScene_DetectionCoroutine.
        /// </summary>
        protected void DownloadScene_Success()
        {
        }

        protected void DownloadScene_Failed(int errorCode, string userMsg, string techMsg, string stackTrace)
        {
            ErrorCallback(errorCode, userMsg, techMsg, stackTrace);
        }
        
        protected abstract void SetDownloadProgress(int progress);

        /// <summary>
        /// Progress is reset to 0 at once, and the downloading flag is first read two frames after
        /// the request. The loop updates progress every frame while the flag is set. One frame
        /// after it clears, a playable scene becomes Downloaded; otherwise RefreshDownloadStatus
        /// chooses again.
        /// </summary>
        protected IEnumerator<float> DownloadScene_DetectionCoroutine()
        {
            SetDownloadProgress(0);
            yield return Timing.WaitForOneFrame;
            yield return Timing.WaitForOneFrame;
            while (DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneObj.id))
            {
                SetDownloadProgress(DataContainer.instance.sceneDataManager.DownloadScene_GetProgress(sceneObj.id));
                yield return Timing.WaitForOneFrame;
            }

            yield return Timing.WaitForOneFrame;
            if (IsScenePlayable())
            {
                SwitchStatus(MenuMediaItemStatus.Downloaded);
            }
            else
            {
                RefreshDownloadStatus();
            }
        }

        #endregion

        #region Basic Method

        public bool IsScenePlayable()
        {
            return DataContainer.instance.sceneDataManager.IsScenePlayable(sceneObj);
        }

        protected bool HasSceneUpdate()
        {
            return DataContainer.instance.sceneDataManager.HasSceneUpdate(sceneObj.id);
        }

        #endregion

        #region PlayButton Logic

        /// <summary>
        /// The scene id and streaming flag go to the play delegate. The cooldown coroutine then
        /// blocks repeated requests.
        /// </summary>
        protected void CallPlay(bool streaming)
        {
            if (playActionCooldown)
            {
                return;
            }

            playAction?.Invoke(sceneObj.id, streaming);
            Timing.RunCoroutine(DisablePlayButtonForShortTime());
        }

        /// <summary>
        /// Counts 30 frames rather than seconds, so the block lasts about half a second at 60 fps.
        /// </summary>
        protected IEnumerator<float> DisablePlayButtonForShortTime()
        {
            playActionCooldown = true;
            for (var i = 0; i < 30; i++)
            {
                yield return Timing.WaitForOneFrame;
            }

            playActionCooldown = false;
        }

        #endregion

        /// <summary>
        /// The log and the report carry the scene id and techMsg. userMsg reaches the user only for
        /// codes in showErrorCol.
        /// </summary>
        protected void OutputError(int errorId, string userMsg, string techMsg = null, string stackTrace = null)
        {
            var outputMsg = string.Format("MenuMediaItem scene id={0}\r\nMsg={1}", sceneObj.id, techMsg);
            Debug.LogError(outputMsg);
            APICommunicationService.ReportError(errorId, userMsg, outputMsg, stackTrace);
            if (showErrorCol.Contains(errorId))
            {
                DataContainer.instance.AddUserMessage(userMsg);
            }
        }
    }
}
