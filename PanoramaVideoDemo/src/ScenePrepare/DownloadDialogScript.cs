/*
 * Shows the download-or-stream prompt before the first scene is prepared, and reports the user's
 * choice through a callback. CreateDialog is called on the prefab. It configures the instance
 * returned by CreateDialogBase: the question text, the size label, which buttons are visible and
 * their labels. When the size is known, the label shows it in MB. When it isn't, a MEC coroutine
 * animates trailing dots after a "calculating" label until SetFileSize is called with a positive
 * size. Awake wires both buttons to OnAnswerClicked, which invokes the callback once and then
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using MEC;
using TMPro;
using PanoramaVideoDemo.UserHUD.HUDDialog;
using UnityEngine;
using GalvaRio;
using GalvaRio.CustomInput;
using PanoramaVideoDemo.UserHUD;


namespace PanoramaVideoDemo.ScenePrepare {

    public class DownloadDialogScript : DialogBase {
        [Header("DownloadDialogScript")]
        [SerializeField] private RendererController dialogBackground = null;
        [SerializeField] private TextMeshPro mainQuestionText = null;
        [SerializeField] private TextMeshPro fileSizeShowText = null;
        [SerializeField] private RayInputReaction buttonDownload = null;
        [SerializeField] private RayInputReaction buttonStream = null;
        [SerializeField] private TextMeshPro buttonDownloadText = null;
        [SerializeField] private TextMeshPro buttonStreamText = null;

        /// <summary>
        /// Label text shown before the animated dots; Start replaces it with the localized
        /// "calculating" string.
        /// </summary>
        private string downloadFileSizeStr;
        /// <summary>
        /// When false, the stream button is hidden and the download button reads OK, so the only
        /// possible answer is true.
        /// </summary>
        private bool enableStream = false;
        private Action<bool> onClickAction;

        /// <summary>
        /// Handle of the running dot animation, kept so that a later SetFileSize can stop it before
        /// starting a new one.
        /// </summary>
        private MEC.CoroutineHandle calculatingCoroutine;
        
        // ---- methods ----

        public DownloadDialogScript CreateDialog(bool _enableStream, float downloadFileSize, Action<bool> clickAction, Transform parent) {
            // Every setting below goes on the new instance rather than on the prefab this method
            // is called on.
            DownloadDialogScript newDialog = (DownloadDialogScript) CreateDialogBase(parent);
            newDialog.enableStream = _enableStream;
            newDialog.onClickAction = clickAction;

            newDialog.dialogBackground.SetColor(DefaultMediaAssetContainer.colorDarkShade);
            newDialog.SetQuestionText();
            newDialog.SetFileSize(downloadFileSize);

            if (!_enableStream) {
                // With streaming off, the stream text is also set to null below, so the hidden
                // button keeps no label.
                newDialog.buttonStream.gameObject.SetActive(false);
            }

            newDialog.buttonDownloadText.text = _enableStream ? LocalizeReader.GetString(LocalizeReader.LCKeys.Menu_Download)
                                                                : LocalizeReader.GetString(LocalizeReader.LCKeys.OK);
            newDialog.buttonStreamText.text = _enableStream ? LocalizeReader.GetString(LocalizeReader.LCKeys.Menu_Streaming)
                                                            : null;
            newDialog.buttonDownloadText.color = DefaultMediaAssetContainer.colorPrimary;
            newDialog.buttonStreamText.color = DefaultMediaAssetContainer.colorPrimary;
            return newDialog;
        }

        protected override void Awake() {
            base.Awake();

            buttonDownload.onConfirmEvent.AddListener(DownloadClicked);
            buttonStream.onConfirmEvent.AddListener(StreamClicked);
        }

        protected override void Start() {
            base.Start();

            // This runs after CreateDialog, so when the size is unknown the dot animation, which
            // reads this field on every tick, shows this label.
            downloadFileSizeStr = LocalizeReader.GetString(LocalizeReader.LCKeys.PrepareScene_DownloadFile_Size_Calculating);
            Debug.LogFormat("DownloadDialogScript created, text={0}", mainQuestionText.text);
        }
         
        private void SetQuestionText() {
            mainQuestionText.text = enableStream ? LocalizeReader.GetString(LocalizeReader.LCKeys.PrepareScene_DownloadFile_Notify_WithStreaming)
                                                 : LocalizeReader.GetString(LocalizeReader.LCKeys.PrepareScene_DownloadFile_Notify);
        }

        public void SetFileSize(float downloadFileSize) {
            // The size is converted to whole MB first; a size that rounds to 0 MB is treated as
            // unknown and goes to the animation branch.
            int downloadFileSizeMB = AppUtility.GetMBIntFromFloat(downloadFileSize);

            // Stopping the old coroutine first ensures at most one animation writes to the label.
            if (calculatingCoroutine.IsValid) {
                Timing.KillCoroutines(calculatingCoroutine);
            }

            if (downloadFileSizeMB > 0) {
                downloadFileSizeStr = LocalizeReader.GetString(LocalizeReader.LCKeys.PrepareScene_DownloadFile_Size, downloadFileSizeMB.ToString());
                fileSizeShowText.text = downloadFileSizeStr;
            }else {
                // CancelWith ties the coroutine to this GameObject, so it stops when the dialog is
                // destroyed.
                calculatingCoroutine = Timing.RunCoroutine(CalculatingIndicator_Coroutine().CancelWith(this.gameObject));
            }
        }

        /// <summary>
        /// Appends 1, 2, then 3 dots, changing every 0.5 s and then wrapping back to 1, so the text
        /// cycles "label.", "label..", "label...". It loops until it is killed or cancelled.
        /// </summary>
        private IEnumerator<float> CalculatingIndicator_Coroutine() {
            int count = 1;
            while (true) {
                fileSizeShowText.text = this.downloadFileSizeStr + new string('.', count);
                yield return Timing.WaitForSeconds(0.5f);
                if (count >= 3) {
                    count = 1;
                }else {
                    count++;
                }
            }
        }

        private void DownloadClicked() {
            // The download button answers true; the stream button answers false.
            OnAnswerClicked(true);
        }

        private void StreamClicked() {
            OnAnswerClicked(false);
        }

        private void OnAnswerClicked(bool agree) {
            Debug.LogFormat("DownloadDialogScript answer clicked, agree={0}", agree);
            // The callback is invoked before CloseDialog, so the caller records the answer while
            // the dialog still exists.
            onClickAction?.Invoke(agree);
            CloseDialog();
        }
    }

}
