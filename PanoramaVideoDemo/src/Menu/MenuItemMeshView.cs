/*
 * Shows one menu entry as 3D text meshes: a cover image, title, subtitle, status groups and up to
 * two action buttons. SetView clears the cover streamer and hands the data to the base class. The
 * base class then asks StartLoadItem_RetrieveCover for the cover, and CoverRetrieved fits it to a
 * 16:9 frame and marks the item ready. Base status changes reach the SwitchStatus override, which
 * toggles the loading, downloading, size and delete groups. It then calls SetActionLayout, which
 * places the buttons and reconnects their confirm listeners. The base download poller feeds
 * SetDownloadProgress, which resizes the progress bar and writes the percentage and megabyte text.
 */
using System.Text;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.Network;
using GalvaRio.ProceduralMesh;

namespace PanoramaVideoDemo.Menu
{
    public class MenuItemMeshView : MenuItemViewBase
    {
        /// <summary>
        /// Picks which action buttons are visible and where they go: none hides both, half shows
        /// both at the side anchors, and leftOnly or rightOnly shows one button at the centre
        /// anchor.
        /// </summary>
        enum ActionLayout
        {
            none,
            half,
            leftOnly,
            rightOnly
        }

        [Header("MenuItemMeshView")]
        [SerializeField] private TextMeshPro titleText;
        [SerializeField] private TextMeshPro descriptionText;

        /// <summary>
        /// Fetches the cover texture; the render controller below receives its colour, texture and
        /// scale.
        /// </summary>
        [SerializeField] private StreamerMeshImage imageStreamer;
        [SerializeField] private RendererController imageRenderController;
        [SerializeField] private MeshRenderer imageRenderer;

        [Header("Groups")]
        [SerializeField] private GameObject loadingGroup;
        [SerializeField] private GameObject downloadingGroup;
        [SerializeField] private GameObject deleteGroup;
        [SerializeField] private GameObject sizeGroup;

        [Header("ActionGroup")]
        [SerializeField] private GameObject centerPosGO;
        [SerializeField] private GameObject leftPosGO;
        [SerializeField] private GameObject rightPosGO;

        [SerializeField] private GameObject actionGroupLeft;
        [SerializeField] private RayInputReaction actionButtonLeft;
        [SerializeField] private TextMeshPro actionTextLeft;

        [SerializeField] private GameObject actionGroupRight;
        [SerializeField] private RayInputReaction actionButtonRight;
        [SerializeField] private TextMeshPro actionTextRight;

        [Header("SizeGroup")]
        [SerializeField]
        private TextMeshPro sizeText;

        [Header("DownloadGroup")]
        [SerializeField] private RoundCornerQuad progressBarBottom;
        [SerializeField] private RoundCornerQuad progressBarTop;
        [SerializeField] private TextMeshPro percentText;
        [SerializeField]
        private RayInputReaction cancelDownloadButton;
        [SerializeField] private TextMeshPro cancelText;

        [Header("DeleteGroup")]
        [SerializeField] private InteractiveMeshButton deleteButton;

        private MaterialPropertyBlock imageMatBlock;
        private StringBuilder progressTextStringBuilder;

        /// <summary>
        /// These listeners are added once for the object's lifetime, unlike the action buttons,
        /// whose listeners are replaced on every status change.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            cancelText.text = LocalizeReader.GetString("Cancel");
            cancelDownloadButton.onConfirmEvent.AddListener(CancelDownloadSceneClicked);
            deleteButton.interactiveConfirmedEvent += DeleteSceneClicked;
        }

        /// <summary>
        /// The streamer is cleared and given its context before base.SetView, because base.SetView
        /// can start the cover fetch at once when the object is active. A recycled item would
        /// otherwise keep the previous cover. The dark shade stays as a placeholder until
        /// CoverRetrieved sets white.
        /// </summary>
        public override void SetView(MenuElementItemDataModel menuItemDataModel, SceneDataModel sceneDataModel,
            System.Action<int, bool> _playAction)
        {
            imageStreamer.ClearContent();
            imageStreamer.SetContext(MIManager.instance ?? (MonoBehaviour) this);
            imageRenderController.SetColor(DefaultMediaAssetContainer.colorDarkShade);
            
            base.SetView(menuItemDataModel, sceneDataModel, _playAction);

            titleText.text = menuItemDataModel.title;
            descriptionText.text = menuItemDataModel.subtitle;

            // Every new item starts in NotPrepared, which shows only the loading group. The real
            // status comes later from InitializeStatus and the file-size callbacks.
            SwitchStatus(MenuMediaItemStatus.NotPrepared);

            if (systemShowDelete == false)
            {
                deleteGroup.SetActive(false);
            }
        }

        /// <summary>
        /// The failure callback also marks the item ready. A failed cover therefore leaves the dark
        /// placeholder shade, but the item still counts as ready to show.
        /// </summary>
        protected override void StartLoadItem_RetrieveCover(MediaSourceUrlStruct urlStruct)
        {
            imageStreamer.StartRetrieveImage(urlStruct, urlStruct.fileName, CoverRetrieved, msg =>
            {
                SetReadyToShow(); // set even error.
            });
        }

        /// <summary>
        /// Runs when the streamer finishes. It reads the texture back and fits it to the 16:9
        /// display frame, using the Expand match mode.
        /// </summary>
        private void CoverRetrieved()
        {
            var coverTexture = imageStreamer.GetTexture();
            if (coverTexture != null)
            {
                // The 1f factor forces float division. For example, 1024x768 gives 1.333 and
                // 1920x1080 gives 1.777; with integer division 1024/768 would be 1.
                var aspectRatio = 1f * coverTexture.width / coverTexture.height;
                var targetAspectRatio = (float)(16.0 / 9.0);
                var finalTextureScale =
                    GalvaRioUtility.ScaleContainerToTargetAspectRatio(targetAspectRatio, aspectRatio,
                        CanvasScaler.ScreenMatchMode.Expand);

                if (imageMatBlock == null)
                {
                    imageMatBlock = new MaterialPropertyBlock();
                }

                // White replaces the dark placeholder tint set in SetView, so the texture shows in
                // its own colours.
                imageRenderController.SetColor(Color.white);
                imageRenderController.SetTexture(coverTexture);
                imageRenderController.SetTextureScale(finalTextureScale);
            }

            // This runs even when GetTexture returned null, so readiness does not depend on a
            // texture existing.
            SetReadyToShow();
        }

        /// <summary>
        /// The size text is blanked when a download starts, until SetDownloadProgress writes the
        /// "downloaded / total MB" text.
        /// </summary>
        protected override void DownloadScene_Start()
        {
            base.DownloadScene_Start();
            sizeText.text = string.Empty;
        }

        /// <summary>
        /// The base class stores the rounded whole-megabyte value first, and the text is rebuilt
        /// from that stored value.
        /// </summary>
        protected override void SetFullFileSize(float _sizeMB)
        {
            base.SetFullFileSize(_sizeMB);
            SetFileSizeTextView();
        }

        /// <summary>
        /// Shows the total only when it is positive. The value is 0 after SetView, and a failed
        /// size lookup passes -1, so unknown sizes leave the text empty.
        /// </summary>
        private void SetFileSizeTextView()
        {
            if (totalFileSizeMB > 0)
            {
                sizeText.text = totalFileSizeMB + " MB";
            }
            else
            {
                sizeText.text = string.Empty;
            }
        }

        /// <summary>
        /// Progress is a percentage from 0 to 100. For a track width of 2 at progress 25, the bar
        /// width is 0.5 and positionX is -(1 - 0.25) = -0.75. The bar's left edge then sits at -1,
        /// aligned with the track's left edge, given both quads are centred on the same x.
        /// </summary>
        protected override void SetDownloadProgress(int progress)
        {
            percentText.text = progress + "%";

            var progressBarBase = progressBarBottom.quadSize.x;
            var progressBarWidth = progressBarBase * 0.01f * progress;
            var positionX = -(progressBarBase / 2 - progressBarWidth / 2);
            progressBarTop.transform.localPosition = progressBarTop.transform.localPosition.SetOneValue(
                MethodExtend.CoordinateAxis.x, positionX);
            progressBarTop.quadSize = new Vector2(progressBarWidth, progressBarTop.quadSize.y);
            // Changing quadSize alone does not rebuild the geometry; UpdateMesh applies the new
            // width.
            progressBarTop.UpdateMesh();

            // Created on first use and reused on every progress update instead of being allocated
            // each frame.
            if (progressTextStringBuilder == null)
            {
                progressTextStringBuilder = new StringBuilder(16);
            }

            if (totalFileSizeMB > 0)
            {
                // The downloaded amount is truncated to whole megabytes: progress 40 with a 250 MB
                // total gives 100.
                var downloadedMB = (int) (progress * 1f / 100f * totalFileSizeMB);
                progressTextStringBuilder.Clear();
                progressTextStringBuilder.AppendFormat("{0} / {1} MB", downloadedMB, totalFileSizeMB);
                sizeText.text = progressTextStringBuilder.ToString();
            }
            else
            {
                sizeText.text = string.Empty;
            }
        }

        /// <summary>
        /// base.SwitchStatus runs first so currentStatus is already updated. Each case sets all
        /// four groups explicitly, so nothing visible carries over from the previous status.
        /// </summary>
        protected override void SwitchStatus(MenuMediaItemStatus status)
        {
            base.SwitchStatus(status);
            switch (status)
            {
                case MenuMediaItemStatus.NotPrepared:
                    deleteGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(true);
                    sizeGroup.SetActive(false);
                    // With the none layout, SetActionLayout hides both buttons without removing
                    // their listeners.
                    SetActionLayout(ActionLayout.none, null, null, null, null);
                    break;
                case MenuMediaItemStatus.NotValid:
                    deleteGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    sizeGroup.SetActive(false);
                    SetActionLayout(ActionLayout.none, null, null, null, null);
                    break;
                case MenuMediaItemStatus.NotDownloaded:
                    deleteGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    sizeGroup.SetActive(true);
                    SetFileSizeTextView();
                    // With streaming enabled, the left button streams and the right one downloads.
                    // Otherwise only the download button shows, centred, and the streaming label
                    // is passed but not displayed.
                    SetActionLayout(
                        DataContainer.instance.enableStreaming ? ActionLayout.half : ActionLayout.rightOnly,
                        LocalizeReader.GetString("Menu_Streaming"),
                        LocalizeReader.GetString("Menu_Download"),
                        OnStreamingButtonClicked, OnDownloadButtonClicked);
                    break;
                // While downloading, both the loading and the downloading groups are visible, and
                // the size group shows the "x / y MB" text.
                case MenuMediaItemStatus.Downloading:
                    deleteGroup.SetActive(false);
                    downloadingGroup.SetActive(true);
                    loadingGroup.SetActive(true);
                    sizeGroup.SetActive(true);
                    SetActionLayout(ActionLayout.none, null, null, null, null);
                    break;
                // Delete appears only when systemShowDelete allows it. Play is the only action and
                // sits at the centre anchor.
                case MenuMediaItemStatus.Downloaded:
                    deleteGroup.SetActive(systemShowDelete);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    sizeGroup.SetActive(false);
                    SetActionLayout(ActionLayout.leftOnly, LocalizeReader.GetString("Menu_Play"), string.Empty,
                        OnPlayButtonClicked, null);
                    break;
                // Play uses the local copy, while Update starts a new download through
                // OnDownloadButtonClicked.
                case MenuMediaItemStatus.NeedUpdate:
                    deleteGroup.SetActive(systemShowDelete);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    sizeGroup.SetActive(false);
                    SetActionLayout(ActionLayout.half, LocalizeReader.GetString("Menu_Play"),
                        LocalizeReader.GetString("Menu_Update"),
                        OnPlayButtonClicked, OnDownloadButtonClicked);
                    break;
            }
        }

        /// <summary>
        /// Listeners are removed before new ones are added; without this, going from Downloaded to
        /// NeedUpdate would leave two play handlers on the left button. For none, the old listeners
        /// stay until the next visible layout clears them.
        /// </summary>
        private void SetActionLayout(ActionLayout layout, string leftStr, string rightStr, UnityAction leftAction,
            UnityAction rightAction)
        {
            if (layout != ActionLayout.none)
            {
                actionButtonLeft.onConfirmEvent.RemoveAllListeners();
                actionButtonRight.onConfirmEvent.RemoveAllListeners();
            }

            switch (layout)
            {
                case ActionLayout.none:
                    actionGroupLeft.SetActive(false);
                    actionGroupRight.SetActive(false);
                    break;
                case ActionLayout.half:
                    actionGroupLeft.SetActive(true);
                    actionGroupRight.SetActive(true);
                    actionGroupLeft.transform.localPosition = leftPosGO.transform.localPosition;
                    actionGroupRight.transform.localPosition = rightPosGO.transform.localPosition;
                    actionTextLeft.text = leftStr;
                    actionTextRight.text = rightStr;
                    actionButtonLeft.onConfirmEvent.AddListener(leftAction);
                    actionButtonRight.onConfirmEvent.AddListener(rightAction);
                    break;
                case ActionLayout.leftOnly:
                    actionGroupLeft.SetActive(true);
                    actionGroupRight.SetActive(false);
                    actionGroupLeft.transform.localPosition = centerPosGO.transform.localPosition;
                    actionTextLeft.text = leftStr;
                    actionButtonLeft.onConfirmEvent.AddListener(leftAction);
                    break;
                // Only the right button gets a listener here, because the left group is hidden.
                case ActionLayout.rightOnly:
                    actionGroupLeft.SetActive(false);
                    actionGroupRight.SetActive(true);
                    actionGroupRight.transform.localPosition = centerPosGO.transform.localPosition;
                    actionTextRight.text = rightStr;
                    actionButtonRight.onConfirmEvent.AddListener(rightAction);
                    break;
            }
        }
    }
}
