/*
 * Plays stereo video by adding stereo setup to the base video scene. After the base loads the
 * media, the player is told its content is stereo with the media source's layout, defaulting to
 * top/bottom. When the mesh loads, its main renderer is also handed to the stereo material
 * updater.
 */
using GalvaRio;
using GalvaRio.Network;
using MEC;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace PanoramaVideoDemo.SceneVideo
{
    /// <summary>
    /// 影片播放器專用腳本。負責初始化影片並將影片輸出套用於目標layer或圖片物件渲染元件上
    /// 播放器固定放於System layer，播放結果以工具方式送到畫面上渲染
    /// 目前已知，MediaPlayer.OutputMaterial.renderer.material不能直接更改，若要使用renderer.material的功能，需先將該元件串到player上
    /// </summary>
    public class StereoVideoSceneScript : VideoSceneScriptBase
    {
        [Header("StereoVideoSceneScript")]
        [SerializeField] protected UpdateStereoMaterial stereoUpdater;
        protected override bool isStereo { get { return true; } }

        //================================================================================
        #region overrides

        protected override void LoadSceneMedia()
        {
            base.LoadSceneMedia();
            InitStereoScene();
        }

        protected override void LoadMediaMesh()
        {
            base.LoadMediaMesh();
            // Set after the base creates the mesh, since the main renderer only exists once
            // LoadMediaMesh has run.
            stereoUpdater._renderer = meshController.GetMainRenderer(); 
        }

        #endregion

        //================================================================================
        #region private methods

        private void InitStereoScene()
        {
            // Used when no scene is set, so the player is still switched to stereo.
            MediaStereoType stereoType = MediaStereoType.topBottom;

            if (usedScene == null)
            {
                Debug.LogError("StereoVideoSceneScript.InitStereoScene(): usedMedia is null, it's not set???");
            }
            else
            {
                stereoType = usedMediaSource.stereoType;
            }

            player.SetStereoContent(true, stereoType);
        }

        #endregion
    }
}
