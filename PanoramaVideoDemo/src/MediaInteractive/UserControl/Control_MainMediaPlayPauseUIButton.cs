/*
 * uGUI counterpart of the mesh play/pause control: it subscribes to the current player's play,
 * pause and end events on load, syncs topImage once the player is ready and unsubscribes on
 * Unload. Playing swaps the icon to pause; paused or ended swaps it to play.
 */
using PanoramaVideoDemo.SceneVideo;
using UnityEngine;
using GalvaRio.ObjectPool;
using System.Collections.Generic;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;

namespace PanoramaVideoDemo.MediaInteractive.UserControl
{
    /// <summary>
    /// 主畫面播放/暫停按鈕
    /// </summary>
    public class Control_MainMediaPlayPauseUIButton : Control_CommandUI
    {
        #region Fields
        protected PlaybackControllerBase _player;
        /// <summary>
        /// Cached lookup of the scene's current player; when null there is nothing to follow and
        /// the button keeps its command icon.
        /// </summary>
        protected PlaybackControllerBase player
        {
            get
            {
                if (_player == null)
                    _player = VideoSceneScriptBase.GetCurrentPlayer();
                return _player;
            }
        }
        #endregion

        #region Public && Protected

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            // player
            if (player != null)
            {
                player.onPlayEvent += OnStatusToPlay;
                player.onPauseEvent += OnStatusToPause;
                player.onEndEvent += OnStatusToEnd;
                // Bound to this GameObject's lifetime.
                Timing.RunCoroutine(RefreshDelay().CancelWith(this.gameObject));
            }
        }


        private IEnumerator<float> RefreshDelay()
        {
            // get ref
            if (player == null)
                yield break;

            // wait1:讓corout控制coroutHandle生效(因可能會直接stop/kill)
            yield return Timing.WaitForOneFrame;

            // wait2:toggle其他控件render的時間
            yield return Timing.WaitForOneFrame;

            // wait3:可能player仍Loading
            while (!player.isPlayReady)
            {
                // Polls every frame until the player is ready, without a limit.
                yield return Timing.WaitForOneFrame;
            }

            // wait4:避免取得狀態會因為延遲變成end
            yield return Timing.WaitForOneFrame;

            // result
            if (player.isPlaying)
                OnStatusToPlay();
            else if (player.isEnd)
                OnStatusToEnd();
            else
                OnStatusToPause();
        }
        #endregion

        /// <summary>
        /// Runs on the player's play event and from RefreshDelay.
        /// </summary>
        protected void OnStatusToPlay()
        {
            // 圖示轉換為pause
            topImage.texture = DefaultMediaAssetContainer.GetTextureByCommand(CommandType.pause);
        }

        protected void OnStatusToPause()
        {
            // 圖示轉換為play
            topImage.texture = DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play);
        }

        protected void OnStatusToEnd()
        {
            // 圖示轉換為play
            topImage.texture = DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play);
        }

        #region IRecyclableGameObject
        public override void Unload()
        {
            base.Unload();

            // player
            if (player != null)
            {
                // Removes exactly the three handlers added at load.
                player.onPlayEvent -= OnStatusToPlay;
                player.onPauseEvent -= OnStatusToPause;
                player.onEndEvent -= OnStatusToEnd;
            }

            // Forces a fresh player lookup on the next load.
            _player = null;
        }
        #endregion
    }
}
