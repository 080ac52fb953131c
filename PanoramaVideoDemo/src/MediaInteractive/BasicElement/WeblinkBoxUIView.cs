/*
 * Box view holding one URL. Its button opens that URL with Application.OpenURL, raises
 * OnWeblinkOpenedEvent and then requests closing through the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PanoramaVideoDemo.Model;
using GalvaRio;
using System;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class WeblinkBoxUIView : BaseBoxUIView
	{
		[Header("WeblinkBoxUIView")]
		[SerializeField] private Button openLinkButton;
		[SerializeField] private Canvas subCanvas;

		public event Action OnWeblinkOpenedEvent;
		private string targetUrl;

		protected override void Awake() {
			base.Awake();
			openLinkButton.onClick.AddListener(OpenLink);
			// overrideSorting makes the sub-canvas use its own sort order instead of its parent's.
			subCanvas.overrideSorting = true;
		}

		public override void ResetValue() {
			base.ResetValue();
			targetUrl = string.Empty;
		}

		public void SetUrl(string newUrl) {
			targetUrl = newUrl;
		}

		void OpenLink() {
			Application.OpenURL(targetUrl);
			if(OnWeblinkOpenedEvent != null) {
				OnWeblinkOpenedEvent();
			}
			OnCloseRequestTriggered();
		}
    }
}
