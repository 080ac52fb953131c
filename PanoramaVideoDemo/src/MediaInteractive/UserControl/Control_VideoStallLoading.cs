/*
 * Shows a loading indicator while the current video stalls. On load it creates the indicator once,
 * fits it to this object, hides it and subscribes to the player's stalled and unstalled events,
 * which show and hide it. Unload unsubscribes and drops the cached player, while the indicator
 * stays as a child and is reused on the next load.
 */
using System.Collections.Generic;
using UnityEngine;
using GalvaRio.ObjectPool;
using MEC;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;

namespace PanoramaVideoDemo.MediaInteractive.UserControl
{
    public class Control_VideoStallLoading : MIControlElementBase
    {
        // prefab
        [SerializeField]
        private GameObject loadingIndicatorPrefab;

        // gameobject's ref
        private GameObject loadingIndicator;

        protected PlaybackControllerBase _player;
        protected PlaybackControllerBase player
        {
            get
            {
                if (_player == null)
                    _player = VideoSceneScriptBase.GetCurrentPlayer();
                return _player;
            }
        }

        /// <summary>
        /// Empty, so no command is read and sceneCommand stays unset for this control.
        /// </summary>
        protected override void SetAdditionalData(Dictionary<string, object> additionalData) { }

        protected override void Load_Step_Immediate()
        {
            // loadingIndicator取得
            if (loadingIndicator == null)
            {
                // instantiate
                loadingIndicator = Instantiate(loadingIndicatorPrefab, this.transform, false);
                // Created only on the first load and kept for later loads.
                loadingIndicator.transform.localPosition = Vector3.zero;
            }
            RectTransform containerRect = this.GetComponent<RectTransform>();
            RectTransform targetRect = loadingIndicator.GetComponent<RectTransform>();
            // Inside a RectTransform the indicator stretches to fill the container through full
            // anchors and zero offsets; otherwise it is scaled by initialSize.
            if (containerRect != null && targetRect != null)
            {
                // 以容器rect為大小
                targetRect.anchorMin = Vector2.zero;
                targetRect.anchorMax = Vector2.one;
                targetRect.offsetMin = Vector2.zero;
                targetRect.offsetMax = Vector2.zero;
            }
            else
            {
                loadingIndicator.transform.localScale = initialSize;
            }

            // visible呼叫
            PlaybackUnstalled();

            // player event
            if (player != null)
            {
                // The indicator starts hidden; only the stalled event shows it.
                player.onStalledEvent += PlaybackStalled;
                player.onUnstalledEvent += PlaybackUnstalled;
            }
        }

        public override void SetTransparent(float newAlpha) { }

        public override void SetInteractable(bool interactable) { }

        public override void Unload()
        {
            base.Unload();

            // player event
            if (player != null)
            {
                // Mirrors the two subscriptions from load so a pooled instance stops reacting.
                player.onStalledEvent -= PlaybackStalled;
                player.onUnstalledEvent -= PlaybackUnstalled;
            }
            _player = null;    
        }

        /// <summary>
        /// 影片重新播放時
        /// </summary>
        private void PlaybackUnstalled()
        {
            // loadingIndicator exists here because Load_Step_Immediate creates it before
            // subscribing.
            loadingIndicator.SetActive(false);
        }

        /// <summary>
        /// 影片影片stall
        /// </summary>
        private void PlaybackStalled()
        {
            loadingIndicator.SetActive(true);
        }
    }
}
