/*
 * Opens a keyed video in a UI box from the cache or its URL, starts it through a retrying
 * coroutine and pauses it on request. The close button's graphic is hidden while the video loads
 * and is re-enabled when the player reports ReadyToPlay. It raises no events of its own.
 */
using GalvaRio.Network;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class VideoBoxUIView : BaseBoxUIView
	{
		[Header("VideoBoxUIView")]
		[SerializeField] private MediaPlayer player;
		[SerializeField] private AudioSource audioSource;

		bool videoLoaded;
		/// <summary>
		/// Untyped key that CacheManager turns into a URL and also uses to look up a cached file.
		/// </summary>
		object videoKey;
		string videoUrl;

		bool shouldVideoPlay;
		bool finishedPlaying;

		protected override void Awake() {
			base.Awake();
			player.Events.AddListener(PlayerEventCallback);
			videoLoaded = false;
		}

		protected override void OnEnable() {
			base.OnEnable();
			// Reset on each enable, so PlayDelay rewinds only for a finish seen since then.
			finishedPlaying = false;
		}

		protected override void OnDisable() {
			base.OnDisable();
		}

		public override void ResetValue() {
			base.ResetValue();
			UnloadVideo();
			videoUrl = string.Empty;
		}

		public void SetVideoKey(object newVideoKey) {
			videoKey = newVideoKey;
			videoUrl = CacheManager.KeyToUrl(newVideoKey);
		}

		public void SetSpatialize(bool enableSpatial) {
			audioSource.spatialize = enableSpatial;
		}

		public void LoadVideo() {
			player.m_AutoStart = false;
			// Load only if not loaded already
			if(player.Control != null && player.Control.CanPlay() && videoLoaded)
				return;
			var actualPath = videoUrl;
			var downloadedPath = CacheManager.GetCachedFilePath(videoKey, false);
			// A non-empty cached file path replaces the URL.
			if(!string.IsNullOrEmpty(downloadedPath)) {
				actualPath = downloadedPath;
			}
			// Hides the close button graphic until the ReadyToPlay callback restores it.
			closeButton.targetGraphic.enabled = false;
			player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, actualPath, false);
			videoLoaded = true;
			player.Stop();
			Debug.Log("VideoBoxUIView.LoadVideo(): video load called. url=" + actualPath);
		}

		public void UnloadVideo() {
			player.Stop();
			player.CloseVideo();
			videoLoaded = false;
			player.m_VideoPath = string.Empty;
			shouldVideoPlay = videoLoaded = finishedPlaying = false;
		}

		public void SetPlayVideo(bool shouldPlay) {
			Debug.Log("VideoBoxUIView.SetPlayVideo(): shouldPlay=" + shouldPlay + " videoUrl=" + videoUrl);
			shouldVideoPlay = shouldPlay;
			if(shouldPlay) {
				StartCoroutine(PlayDelay());
			} else {
				if(!finishedPlaying) {
					player.Pause();
				}
			}
		}
		/// <summary>
		/// Waits one frame, then until the player can play, then one more frame. It then calls Play
		/// every 30 frames while play is wanted and the player is not playing, and rewinds first if
		/// the video had finished.
		/// </summary>
		IEnumerator PlayDelay() {
			yield return null;
            yield return new WaitUntil(() => (player.Control != null) && player.Control.CanPlay());
			yield return null;
			if(shouldVideoPlay) {
				if(finishedPlaying) {
					player.Control.Seek(0);
					finishedPlaying = false;
				}
				while(shouldVideoPlay && !player.Control.IsPlaying()) {
					player.Play();
					for(int i = 0; i < 30; i++) {
						yield return null;
					}
				}
			}
		}

		private void PlayerEventCallback(MediaPlayer sourcePlayer, MediaPlayerEvent.EventType eventType, ErrorCode code) {
			switch(eventType) {
				case MediaPlayerEvent.EventType.ReadyToPlay: {
					closeButton.targetGraphic.enabled = true;
					break;
				}
				case MediaPlayerEvent.EventType.FinishedPlaying: {
					// Only recorded here; the next PlayDelay seeks back to 0 before replaying.
					finishedPlaying = true;
					break;
				}
			}
		}

		/// <summary>
		/// Pauses or resumes with focus only while play is wanted and the player can play.
		/// </summary>
		private void AppFocusChanged(bool isFocus) {
			if(player == null || player.Control == null || !player.Control.CanPlay())
				return;
			if(shouldVideoPlay) {
				if(isFocus) {
					player.Play();
				} else {
					player.Pause();
				}
			}
		}
	}
}
