/*
 * Shows a single image that holds both eye views, split top/bottom or side by side, as a stereo
 * scene. After the base class loads the media, the stereo material setter is pointed at the mesh's
 * main renderer and configured with the media source's stereo type. The loaded texture is set to
 * repeat wrapping before being handed back as the only scene texture.
 */
using GalvaRio;
using GalvaRio.Network;
using MEC;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;

namespace PanoramaVideoDemo.SceneImage
{
    /// <summary>
    /// 用於3D上下或左右拆分的雙眼圖片，可讓一般圖片也具有3D場景，與雙視角圖片場景結合時可用於Mars等相異場景之重合
    /// </summary>
    public class Image3DSceneScript : ImageSceneScriptBase
    {
        [Header("Image3DSceneScript")]
        [SerializeField] private AVProStereoMaterialSetter stereoMatSetter;

        protected override bool isStereo { get { return true; } }

        protected override void LoadSceneMedia()
        {
            base.LoadSceneMedia();

            if (stereoMatSetter != null)
            {
                // The renderer must be set before SetupStereo.
                stereoMatSetter.SetMeshRenderer(meshController.GetMainRenderer());
                // Runs only when a setter is assigned; without one the image is shown with no
                // stereo split.
                stereoMatSetter.SetupStereo(usedMediaSource.stereoType);
            }
        }

        protected override Texture2D[] ProcessMediaImage(Texture2D loadedTexture)
        {
            // Repeat wrapping makes UV coordinates outside 0–1 tile the image instead of clamping
            // to the edge pixels.
            loadedTexture.wrapMode = TextureWrapMode.Repeat;
            loadedTexture.Apply();

            return new Texture2D[] { loadedTexture };
        }
    }
}
