/*
 * Shows a title and multi-line content in a scrollable box, with one Text object per line. The
 * serialized contentTextInitInstance holds the first line and serves as the template that is
 * cloned under contentParent for each further line. Clones are tracked in contentTextList so that
 * ClearContent and ResetValue can destroy them while the template survives.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class TextBoxScrollUIView : BaseBoxUIView
	{
		[Header("TextBoxUIView")]
		[SerializeField] protected Image textBackground;
		[SerializeField] private Text titleText;
		[SerializeField] private RectTransform contentParent;
		[SerializeField] private Text contentTextInitInstance;
		[SerializeField] private ScrollRect boxScrollRect;

		/// <summary>
		/// Holds only cloned lines, never the template, so destroying every entry still leaves one
		/// Text for reuse.
		/// </summary>
		private List<Text> contentTextList = new List<Text>();

		public override void ResetValue() {
			base.ResetValue();
			ResetScrollbar();
			foreach(var content in contentTextList) {
				if(content != null && content.gameObject != null) {
					Destroy(content.gameObject);
				}
			}
			contentTextList.Clear();
			titleText.text = String.Empty;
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
			// The template's colour is set too, so clones made later by SetText inherit it.
			contentTextInitInstance.color = newColor;
			foreach(var content in contentTextList) {
				if(content != null) {
					content.color = newColor;
				}
			}
		}

		public void ClearContent() {
			foreach(var content in contentTextList) {
				if(content != null && content.gameObject != null) {
					Destroy(content.gameObject);
				}
			}
			contentTextList.Clear();
		}

		public void SetText(string newTitleStr, string newContentStr) {
			ClearContent();
			titleText.text = newTitleStr;
			if(newContentStr == null)
				newContentStr = string.Empty;
			// Trimming removes leading and trailing newlines, so no empty line objects are made
			// for them.
			newContentStr = newContentStr.Trim();
			var isFirst = false;
			// Example: "A\nB\nC" puts A in the template and clones two Texts for B and C. An empty
			// string leaves the template's text empty and makes no clones.
			var lines = newContentStr.Split('\n');
			foreach(var line in lines) {
				if(!isFirst) {
					contentTextInitInstance.text = line;
					isFirst = true;
				} else {

					// Instantiating with a parent appends the clone as the last child, which keeps
					// the lines in order.
					var contentTextObj = Instantiate(contentTextInitInstance, contentParent);
					contentTextObj.text = line;
					contentTextList.Add(contentTextObj);

				}
			}
		}

		public void ResetScrollbar() {
			// A value of 1 is the top of the vertical scroll range.
			boxScrollRect.verticalNormalizedPosition = 1;
		}
	}
}
