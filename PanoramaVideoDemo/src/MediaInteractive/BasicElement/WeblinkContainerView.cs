/*
 * Poolable container that builds a back button and an open button from one prefab at two marker
 * positions. Confirming the open button opens the stored URL and raises OnWeblinkOpenedEvent.
 * GetRecycleKey returns a fixed key, and ResetValue clears the URL for reuse.
 */
using GalvaRio.ObjectPool;
using PanoramaVideoDemo.Model;
using System;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class WeblinkContainerView : MonoBehaviour, IRecyclableGameObject
	{
		const string RECYCLE_KEY = "MediaInteractive_BasicElement_WeblinkContainerView";
		const string Text_Key_OpenLink = "Open_Link";
		const string Text_Key_Back = "Back";

		[SerializeField] InteractiveMeshButton buttonPrefab;
		[SerializeField] Transform positionBack;
		[SerializeField] Transform positionOpen;

		string targetUrl;
		InteractiveMeshButton closeButton;
		InteractiveMeshButton openButton;

		public event Action OnWeblinkOpenedEvent;
		private void Awake() {
			InitButton();
		}

		private void InitButton() {
			// The null checks make repeated calls create each button only once.
			if(closeButton==null) {
				closeButton = Instantiate(buttonPrefab, positionBack.position, Quaternion.identity, transform);
			}
			if(openButton == null) {
				openButton = Instantiate(buttonPrefab, positionOpen.position, Quaternion.identity, transform);
				// Subscribed only when the button is created, so repeated calls add no duplicate
				// handlers.
				openButton.interactiveConfirmedEvent += OpenLink;
			}
		}

		public void SetUrl(string newUrl) {
			targetUrl = newUrl;
		}

		public string GetRecycleKey() {
			return RECYCLE_KEY;
		}

		public void ResetValue() {
			targetUrl = string.Empty;
		}

		void OpenLink() {
			Application.OpenURL(targetUrl);
			OnWeblinkOpenedEvent?.Invoke();
		}
	}
}
