using TMPro;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Mesh twin of TextBoxUIView: a rounded panel with a title row on top and the content below.
    /// </summary>
    public class TextBoxMeshPanel : ContentRoundMeshBoxBase
    {
        /// <summary>
        /// Gap between the panel edge and the texts, and the height of the title row.
        /// </summary>
        private const float TEXT_PADDING = 0.1f;
        private const float TITLE_HEIGHT = 0.3f;

        [Header("TextBoxMeshPanel")]
        [SerializeField] private RendererController backgroundRenderer;
        [SerializeField] private TextMeshPro titleText;
        [SerializeField] private TextMeshPro contentText;

        public override void ResetValue()
        {
            base.ResetValue();
            // Clears both texts and shows the title again, so a reused panel starts blank.
            titleText.text = contentText.text = string.Empty;
            titleText.gameObject.SetActive(true);
        }

        public void SetEnableTitle(bool enableTitle)
        {
            titleText.gameObject.SetActive(enableTitle);
        }

        public void SetBackgroundColor(Color newColor)
        {
            backgroundRenderer.SetColor(newColor);
        }

        public void SetTitleTextColor(Color newColor)
        {
            titleText.color = newColor;
        }

        public void SetContentTextColor(Color newColor)
        {
            contentText.color = newColor;
        }

        public void SetText(string newTitleStr, string newContentStr)
        {
            titleText.text = newTitleStr;
            contentText.text = newContentStr;
        }

        /// <summary>
        /// Fits the text areas into the panel: the title row along the top edge and the content
        /// in the rest, which is the whole inner area when the title is off. Depths stay as on
        /// the prefab.
        /// </summary>
        public override void SetBoxSize(float sizeX, float sizeY)
        {
            base.SetBoxSize(sizeX, sizeY);

            float innerWidth = sizeX - TEXT_PADDING * 2;
            float titleRowHeight = titleText.gameObject.activeSelf ? TITLE_HEIGHT : 0f;
            RectTransform titleRect = titleText.rectTransform;
            RectTransform contentRect = contentText.rectTransform;

            titleRect.sizeDelta = new Vector2(innerWidth, TITLE_HEIGHT);
            titleRect.localPosition = new Vector3(0f, sizeY / 2 - TEXT_PADDING - TITLE_HEIGHT / 2, titleRect.localPosition.z);

            contentRect.sizeDelta = new Vector2(innerWidth, sizeY - TEXT_PADDING * 2 - titleRowHeight);
            contentRect.localPosition = new Vector3(0f, -titleRowHeight / 2, contentRect.localPosition.z);
        }
    }
}
