/*
 * Plays one video on a mesh panel through an AVPro MediaPlayer, preferring a cached local file
 * over the stream URL. The order is SetVideoKey, then LoadVideo, which opens the video stopped.
 * SetPlayVideo(true) then starts a coroutine that waits until the player can play and retries Play
 * until it reports playing. finishedPlaying is set by the player's finish event or by seeking past
 * the end; it makes isPlaying false and makes the next play restart from 0. Update polls isPlaying
 * to raise videoPlayStatusChangedEvent, and focus changes pause or resume a video that is meant to
 * play.
 */
using GalvaRio.Network;
using PanoramaVideoDemo.Model;
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
	public class VideoBoxMeshPanel : ContentRoundMeshBoxBase
	{
		[Header("VideoBoxMeshPanel")]
		[SerializeField] private MediaPlayer player;
		[SerializeField] private AudioSource audioSource;
		[SerializeField] private MeshRenderer meshRenderer;

		public event Action videoPlayFinishedEvent;
		public event Action videoPlayStatusChangedEvent;
		bool videoLoaded;
		MediaSourceUrlStruct videoKey;
		string videoUrl;

		/// <summary>
		/// False once playback has finished, even if the backend still reports playing.
		/// </summary>
		public bool isPlaying {
			get {
				return (player.Control != null) && ( player.Control.IsPlaying() && !finishedPlaying );
			}
		}
		/// <summary>
		/// Last value seen by Update, so status events fire only when isPlaying changes.
		/// </summary>
		bool lastIsPlaying;
		/// <summary>
		/// The requested play state, read by PlayDelay and AppFocusChanged.
		/// </summary>
		bool shouldVideoPlay;
		bool finishedPlaying;

		protected override void Awake() {
			base.Awake();
			player.Events.AddListener(PlayerEventCallback);
			videoLoaded = false;
		}

		protected override void Start() {
			base.Start();
			lastIsPlaying = isPlaying;
		}

		protected override void OnEnable() {
			base.OnEnable();
			finishedPlaying = false;
			// Subscribed here and removed in OnDisable, so a disabled panel does not react to
			// focus changes.
			AppManager.onAppFocusEvent += AppFocusChanged;
		}

		protected override void OnDisable() {
			AppManager.onAppFocusEvent -= AppFocusChanged;
			base.OnDisable();
		}

		public override void ResetValue() {
			base.ResetValue();
			UnloadVideo();
			videoUrl = string.Empty;
			// Drops every subscriber, so a reused panel does not notify its previous owners.
			videoPlayFinishedEvent = null;
			videoPlayStatusChangedEvent = null;
		}

		private void Update() {
			if(isPlaying != lastIsPlaying) {
				videoPlayStatusChangedEvent?.Invoke();
				lastIsPlaying = isPlaying;
			}
		}

		public void SetVideoKey(MediaSourceUrlStruct newVideoKey) {
			videoKey = newVideoKey;
			videoUrl = videoKey.url;
		}

		public void SetSpatialize(bool enableSpatial) {
			audioSource.spatialize = enableSpatial;
		}

		public void LoadVideo() {
			player.m_AutoStart = false;
			// Load only if not loaded already
			if((player.Control != null) && player.Control.CanPlay() && videoLoaded)
				return;
			var actualPath = videoUrl;
			// A non-empty cached path replaces the stream URL taken from the key.
			var downloadedPath = CacheManager.GetCachedFilePath(videoKey, false);
			if(!string.IsNullOrEmpty(downloadedPath)) {
				actualPath = downloadedPath;
			}
			// The final false opens the video without autoplay, and the Stop below keeps it parked
			// until SetPlayVideo.
			player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, actualPath, false);
			videoLoaded = true;
			player.Stop();
			Debug.Log("VideoBoxMeshPanel.LoadVideo(): video load called. url=" + actualPath);
		}

		public void UnloadVideo() {
			player.Stop();
			player.CloseVideo();
			videoLoaded = false;
			player.m_VideoPath = string.Empty;
			shouldVideoPlay = videoLoaded = finishedPlaying = false;
		}

		public void SetVolume(float volumePercent) {
			// Converts a 0–100 percentage to the player's 0–1 volume, so 75 becomes 0.75. This
			// does nothing while no control exists.
			player.Control?.SetVolume(volumePercent / 100f);
		}

		public void SetPlayVideo(bool shouldPlay) {
			Debug.LogFormat("VideoBoxMeshPanel.SetPlayVideo(): shouldPlay={0}\r\n videoUrl={1}", shouldPlay, videoUrl);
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
		/// Waits one frame, then until the control exists and can play, then one more frame. If
		/// play is still wanted, it rewinds a finished video to 0 and calls Play every 30 frames
		/// until the player reports playing or play is cancelled. Each SetPlayVideo(true) starts
		/// another copy of this coroutine.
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

		/// <summary>
		/// deltaTime is in milliseconds and is added to the current time, with the result clamped
		/// to between 0 and duration minus 1. Example: at 58000 of a 60000 ms video, +5000 targets
		/// 63000, which is clamped to 59999, marks the video finished and raises both events. A
		/// negative step clears the finished flag. Nothing happens while a seek is in progress.
		/// </summary>
		public void SetForward(float deltaTime) {
			if(player.Control.IsSeeking())
				return;
			if(deltaTime < 0) {
				finishedPlaying = false;
			}
			var targetTimeMs = player.Control.GetCurrentTimeMs() + deltaTime;
			if(targetTimeMs < 0) {
				targetTimeMs = 0;
			}
			else if(targetTimeMs > player.Info.GetDurationMs()) {
				targetTimeMs = player.Info.GetDurationMs() - 1;
				finishedPlaying = true;
				videoPlayFinishedEvent?.Invoke();
				videoPlayStatusChangedEvent?.Invoke();
			}
			player.Control.Seek(targetTimeMs);
		}

		private void PlayerEventCallback(MediaPlayer sourcePlayer, MediaPlayerEvent.EventType eventType, ErrorCode code) {
			switch(eventType) {
				case MediaPlayerEvent.EventType.ReadyToPlay: {
					break;
				}
				case MediaPlayerEvent.EventType.FinishedPlaying: {
					// This is the same state change that seeking past the end makes in SetForward.
					finishedPlaying = true;
					videoPlayFinishedEvent?.Invoke();
					videoPlayStatusChangedEvent?.Invoke();
					Debug.Log("VideoBoxMeshPanel.PlayerEventCallback() Finished Playing.");
					break;
				}
			}
		}

		/// <summary>
		/// Ignored until the player can play. After that, focus is mirrored onto Play or Pause only
		/// while play is wanted.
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
