/*
 * Mesh play/pause button for the current video player that keeps its icon in step with playback.
 * On load it subscribes to the player's play, pause and end events and runs RefreshDelay, which
 * waits until the player is ready and then sets the icon from the current state. A playing video
 * shows the pause icon, a paused or ended one shows play. Unload unsubscribes and drops the cached
 * player so the next load looks it up again.
 */
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;
using GalvaRio.ObjectPool;
using GalvaRio;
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
    public class Control_MainMediaPlayPauseMesh : Control_CommandMesh
    {
        #region Fields
        protected PlaybackControllerBase _player;
        /// <summary>
        /// Looked up from the scene on first use and cached until Unload; while no player exists it
        /// stays null and loading skips every player hookup.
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
                // Tied to this GameObject, so the coroutine stops along with it.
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
                // Loops with no timeout until the player reports ready.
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
        /// The icon shows the action a press would take, so playing shows pause.
        /// </summary>
        protected void OnStatusToPlay()
        {
            // 圖示轉換為pause
            triggerIcon.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.pause));
        }

        protected void OnStatusToPause()
        {
            // 圖示轉換為play
            triggerIcon.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play));
        }

        protected void OnStatusToEnd()
        {
            // 圖示轉換為play
            triggerIcon.SetTexture(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play));
        }

        #region IRecyclableGameObject
        public override void Unload()
        {
            base.Unload();

            // player
            if (player != null)
            {
                // Mirrors the subscriptions made at load, so a pooled control stops reacting to
                // the old player.
                player.onPlayEvent -= OnStatusToPlay;
                player.onPauseEvent -= OnStatusToPause;
                player.onEndEvent -= OnStatusToEnd;
            }
            // Cleared so a later load fetches whichever player is current then.
            _player = null;
        }
        #endregion
    }
}
