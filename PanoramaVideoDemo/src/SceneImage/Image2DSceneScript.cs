/*
 * Wraps the loaded image unchanged in a one-element array, so a plain 2D image fills the scene
 * with no stereo setup.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace PanoramaVideoDemo.SceneImage
{
    public class Image2DSceneScript : ImageSceneScriptBase
    {
        protected override void Awake()
        {
            base.Awake();
        }

        protected override Texture2D[] ProcessMediaImage(Texture2D loadedTexture)
        {
            return new Texture2D[] { loadedTexture };
        }
    }
}
