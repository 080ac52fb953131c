/*
 * Drives one media entry in the menu: it fills the title, subtitle and cover image, then shows the
 * set of UI groups that matches each download status. Button clicks wired in Awake go to the
 * base-class handlers. The overridden protected hooks (cover retrieval, full size, progress,
 * download start, status) update only the widgets held here. SetView prepares the item for each
 * reuse: it clears the cover streamer, resets the status to NotPrepared and re-enables the play
 * button. The delete group exists only when the base flag systemShowDelete is set, so every later
 * use checks it for null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.UI;
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.Network;
using GalvaRio.UI.Effect;

namespace PanoramaVideoDemo.Menu
{
    public class MenuMediaItemUIView : MenuItemViewBase
    {
        [Header("MenuMediaItemUIView")]
        [SerializeField] Text titleText;

        [SerializeField] Text descriptionText;

        [SerializeField] RawImage backgroundImage;

        /// <summary>
        /// Streams the cover image; CoverRetrieved then reads the resulting texture from
        /// backgroundImage.
        /// </summary>
        [SerializeField] StreamerUIRawImage backgroundImageStreamer;

        /// <summary>
        /// Receives the UV scale that CoverRetrieved computes from the card's and the texture's
        /// aspect ratios.
        /// </summary>
        [SerializeField] private CornerCutEffect cornerEffect;

        /// <summary>
        /// Visible only in the Downloaded and NeedUpdate states.
        /// </summary>
        [SerializeField]
        GameObject deleteGroup;
        [SerializeField]
        Button deleteButton;

        [Header("Groups")] [SerializeField] GameObject fileSizeGroup;

        [SerializeField] GameObject playReadyGroup;

        [SerializeField] GameObject downloadReadyGroup;

        [SerializeField] GameObject downloadingGroup;

        [SerializeField] GameObject loadingGroup;

        [Header("DownloadReadyGroup")]

        [SerializeField] GameObject downloadButtonGO;
        [SerializeField] Button downloadButton;
        [SerializeField] RayInputReaction downloadButtonRayInputReaction;
        [SerializeField] Text downloadButtonText;

        /// <summary>
        /// Shown only when DataContainer.instance.enableStreaming is set.
        /// </summary>
        [SerializeField] GameObject streamingButtonGO;
        [SerializeField] Button streamingButton;
        [SerializeField] Text totalDataSizeText;

        [Header("downloadingGroup")] [SerializeField]
        RectTransform progressBarPercent;

        [SerializeField] Text percentText;
        [SerializeField] Button cancalLoadButton;
        /// <summary>
        /// Shows only the downloaded megabytes followed by " / "; the total is shown separately in
        /// totalDataSizeText.
        /// </summary>
        [SerializeField] Text downloadedDataSizeText;

        [Header("ReadyToPlay Group")] [SerializeField]
        Button playButton;

        [SerializeField] RayInputReaction playButtonRayInputReaction;

        #region Unity Lefecycle

        protected override void Awake()
        {
            base.Awake();
            playButton.onClick.AddListener(OnPlayButtonClicked);
            downloadButton.onClick.AddListener(OnDownloadButtonClicked);
            streamingButton.onClick.AddListener(OnStreamingButtonClicked);
            cancalLoadButton.onClick.AddListener(CancelDownloadSceneClicked);
            deleteButton.onClick.AddListener(DeleteSceneClicked);
            // Removing the group when deletion is not allowed means SwitchStatus can never show
            // it; the field is nulled so later checks see that it is gone.
            if (!systemShowDelete && deleteGroup != null)
            {
                Destroy(deleteGroup);
                deleteGroup = null;
            }
        }

        #endregion

        #region MenuMediaItemUIView

        public override void SetView(MenuElementItemDataModel menuItemDataModel, SceneDataModel sceneDataModel,
            Action<int, bool> _playAction)
        {
            // Cleared and given its context before base.SetView runs, so a reused item starts
            // without the cover of the entry it showed before.
            backgroundImageStreamer.ClearContent();
            backgroundImageStreamer.SetContext(MIManager.instance);
            base.SetView(menuItemDataModel, sceneDataModel, _playAction);
            titleText.text = menuItemDataModel.title;
            descriptionText.text = menuItemDataModel.subtitle;
            // Undoes any disable left by DisableActionButtonForShortTime from an earlier click.
            playButton.enabled = true;
            // Starts each fresh view in NotPrepared, which shows only the loading group.
            SwitchStatus(MenuMediaItemStatus.NotPrepared);
            // Both optional buttons are null-checked, so a prefab without them still works.
            if (streamingButtonGO != null)
            {
                streamingButtonGO.SetActive(DataContainer.instance.enableStreaming);
            }

            if (downloadButtonGO != null)
            {
                downloadButtonGO.SetActive(true);
            }
        }

        protected override void StartLoadItem_RetrieveCover(MediaSourceUrlStruct urlStruct)
        {
            // On failure the error message is ignored and SetReadyToShow is still called, so the
            // item becomes ready with or without a cover.
            backgroundImageStreamer.StartRetrieveImage(
                urlStruct, urlStruct.fileName, CoverRetrieved,
                (msg) => SetReadyToShow());
        }

        void CoverRetrieved()
        {
            // Aspect ratios as width over height, with the 1f factor forcing float division; for
            // example, a 400x200 card gives 2.0 and a 1920x1080 texture about 1.78.
            var ratio = 1f * backgroundImage.rectTransform.rect.width / backgroundImage.rectTransform.rect.height;
            var imageRatio = 1f * backgroundImage.texture.width / backgroundImage.texture.height;
            // Both ratios go to GalvaRioUtility in Expand mode, and the resulting scale is applied
            // per axis to the corner-cut effect before readiness is signalled.
            var uvScale =
                GalvaRioUtility.ScaleContainerToTargetAspectRatio(ratio, imageRatio,
                    CanvasScaler.ScreenMatchMode.Expand);
            cornerEffect.uvScaleX = uvScale.x;
            cornerEffect.uvScaleY = uvScale.y;
            SetReadyToShow();
        }

        protected override void SetDownloadProgress(int progress)
        {
            // progress is a percentage: 45 with totalFileSizeMB 200 gives a rate of 0.45, a bar
            // anchorMax of (0.45, 1) and the text "90 / ", with the megabytes truncated by the int
            // cast.
            percentText.text = progress + @"%";
            var progressRate = 1f * progress / 100f;
            progressBarPercent.anchorMax = new Vector2(progressRate, 1);
            downloadedDataSizeText.text = (int)(progressRate * totalFileSizeMB) + " / ";
        }

        protected override void SwitchStatus(MenuMediaItemStatus status)
        {
            // Each case sets every group explicitly, so the result does not depend on the previous
            // status. Downloading keeps the loading group on next to the progress group. A status
            // with no case here changes nothing beyond the base call.
            base.SwitchStatus(status);
            switch (status)
            {
                case MenuMediaItemStatus.NotPrepared:
                    fileSizeGroup.SetActive(false);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(true);
                    downloadedDataSizeText.enabled = false;
                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }
                    break;
                case MenuMediaItemStatus.NotValid:
                    fileSizeGroup.SetActive(false);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;
                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }
                    break;
                case MenuMediaItemStatus.NotDownloaded:
                    fileSizeGroup.SetActive(true);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(true);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;
                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }

                    downloadButtonText.text = LocalizeReader.GetString("Menu_Download");
                    break;
                case MenuMediaItemStatus.Downloading:
                    fileSizeGroup.SetActive(true);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(true);
                    loadingGroup.SetActive(true);
                    downloadedDataSizeText.enabled = true;
                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }

                    break;
                case MenuMediaItemStatus.Downloaded:
                    fileSizeGroup.SetActive(false);
                    playReadyGroup.SetActive(true);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;
                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(true);
                    }

                    break;
                // Shares downloadReadyGroup with NotDownloaded and differs only in showing the
                // delete group and in the localized button label.
                case MenuMediaItemStatus.NeedUpdate:
                    fileSizeGroup.SetActive(true);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(true);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;
                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(true);
                    }

                    downloadButtonText.text = LocalizeReader.GetString("Menu_Update");
                    break;
            }
        }

        protected override void DownloadScene_Start()
        {
            base.DownloadScene_Start();
            // Resets the downloaded amount to zero before any progress arrives.
            downloadedDataSizeText.text = @"0 / ";
        }

        protected override void SetFullFileSize(float _sizeMB)
        {
            base.SetFullFileSize(_sizeMB);
            // Sizes of zero or less leave the previous text in place. The value shown is
            // totalFileSizeMB from the base class, not _sizeMB itself.
            if (_sizeMB > 0)
            {
                totalDataSizeText.text = totalFileSizeMB + @" MB";
            }
        }

        protected override void OnPlayButtonClicked()
        {
            // The play button is disabled before the base handler runs, which blocks repeated
            // clicks; CancelWith ties the coroutine to this GameObject.
            Timing.RunCoroutine(DisableActionButtonForShortTime().CancelWith(gameObject));
            base.OnPlayButtonClicked();
        }

        protected IEnumerator<float> DisableActionButtonForShortTime()
        {
            playButton.enabled = false;
            // MEC treats float.NegativeInfinity as a wait of one frame, so the button stays
            // disabled for 30 frames, about half a second at 60 fps.
            for (int i = 0; i < 30; i++)
            {
                yield return float.NegativeInfinity;
            }

            playButton.enabled = true;
        }

        #endregion
    }
}
