/*
 * Yes/no dialog built on DialogBase: CreateDialog, called on the prefab, fills in a pooled
 * instance's question, button labels and colors, and stores the caller's callback. Either button
 * routes to OnAnswerClicked, which calls the callback with true or false and then starts the
 * animated close. ResetValue drops the callback when the instance goes back to the pool.
 */
using System;
using GalvaRio;
using GalvaRio.CustomInput;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UserHUD.HUDDialog
{
    public class SimpleDialogMesh : DialogBase
    {
        [Header("SimpleDialogMesh")]
        [SerializeField]
        private RendererController dialogBackground;
        [SerializeField]
        private TextMeshPro questionText;
        [SerializeField]
        private GameObject okGroup;
        [SerializeField]
        private GameObject cancelGroup;
        [SerializeField]
        private RayInputReaction okReaction;
        [SerializeField]
        private RayInputReaction cancelReaction;
        [SerializeField]
        private TextMeshPro okText;
        [SerializeField]
        private TextMeshPro cancelText;

        private Action<bool> onClickAction;

        /// <summary>
        /// Every setting goes to newDialog, the pooled instance, not to this prefab. When
        /// isTrueFalse is false only the OK button shows, and a null or empty label falls back to
        /// the localized "OK" or "Cancel" string.
        /// </summary>
        public SimpleDialogMesh CreateDialog(string newQuestion, bool isTrueFalse, string okButtonStr, string cancelButtonStr, Action<bool> clickAction, Transform parent)
        {
            var newDialog = (SimpleDialogMesh)CreateDialogBase(parent);
            newDialog.onClickAction = clickAction;

            newDialog.questionText.text = newQuestion;
            newDialog.cancelGroup.SetActive(isTrueFalse);

            newDialog.dialogBackground.SetColor(DefaultMediaAssetContainer.colorDarkShade);

            if(!String.IsNullOrEmpty(okButtonStr))
            {
                 newDialog.okText.text = okButtonStr;
            }
            else
            {
                newDialog.okText.text = LocalizeReader.GetString("OK");
            }

            if(!String.IsNullOrEmpty(cancelButtonStr))
            {
                 newDialog.cancelText.text = cancelButtonStr;
            }
            else
            {
                newDialog.cancelText.text = LocalizeReader.GetString("Cancel");
            }

            newDialog.okText.color = DefaultMediaAssetContainer.colorPrimary;
            newDialog.cancelText.color = DefaultMediaAssetContainer.colorPrimary;

            return newDialog;
        }

        protected override void Awake()
        {
            base.Awake();
            // Listeners are added once per instance in Awake, so a reused pooled instance keeps
            // them without adding duplicates.
            okReaction.onConfirmEvent.AddListener(OKClicked);
            cancelReaction.onConfirmEvent.AddListener(CancelClicked);
        }

        protected override void Start()
        {
            base.Start();
            Debug.LogFormat("SimpleDialogMesh created, text={0}", questionText.text);
        }

        public override void ResetValue()
        {
            base.ResetValue();
            // Clearing the callback keeps a reused instance from answering to its previous caller.
            onClickAction = null;
        }

        public string GetText()
        {
            return questionText.text;
        }

        private void OKClicked()
        {
            OnAnswerClicked(true);
        }

        private void CancelClicked()
        {
            OnAnswerClicked(false);
        }

        private void OnAnswerClicked(bool agree)
        {
            Debug.LogFormat("SimpleDialogMesh answer clicked, agree={0}", agree);
            // The callback runs before the close starts, while the dialog is still shown.
            onClickAction?.Invoke(agree);
            CloseDialog();
        }
    }
}
