/*
 * Fills a box with one title Text and one content Text, and sets their colours and the
 * background's.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class TextBoxUIView : BaseBoxUIView
	{
		[Header("TextBoxUIView")]
		[SerializeField] protected Image textBackground;
		[SerializeField] private Text titleText;
		[SerializeField] private Text contentText;

		public override void ResetValue() {
			base.ResetValue();
			// Clears both texts and re-shows the title, which SetEnableTitle may have hidden, so a
			// reused box starts with a visible title.
			titleText.text = contentText.text = string.Empty;
			titleText.gameObject.SetActive(true);
		}

		public void SetEnableTitle(bool enableTitle) {
			titleText.gameObject.SetActive(enableTitle);
		}

		public void SetBackgroundColor(Color newColor) {
			textBackground.color = newColor;
		}

		public void SetTitleTextColor(Color newColor) {
			titleText.color = newColor;
		}

		public void SetContentTextColor(Color newColor) {
			contentText.color = newColor;
		}

		public void SetText(string newTitleStr, string newContentStr) {
			titleText.text = newTitleStr;
			contentText.text = newContentStr;
		}
	}
}
