using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.Playback
{
    /// <summary>
    /// Sets the stereo keywords of the media's stereo material (the AVPro VR shader keywords), so
    /// each eye samples its own half of a still texture: top/bottom or left/right; none shows the
    /// whole texture to both eyes.
    /// </summary>
    public class AVProStereoMaterialSetter : MonoBehaviour
    {
        private const string KEYWORD_MONOSCOPIC = "MONOSCOPIC";
        private const string KEYWORD_TOP_BOTTOM = "STEREO_TOP_BOTTOM";
        private const string KEYWORD_LEFT_RIGHT = "STEREO_LEFT_RIGHT";

        private Renderer targetRenderer;

        /// <summary>
        /// Must be called before SetupStereo.
        /// </summary>
        public void SetMeshRenderer(Renderer newRenderer)
        {
            targetRenderer = newRenderer;
        }

        public void SetupStereo(MediaStereoType stereoType)
        {
            Material material = targetRenderer.material;
            material.DisableKeyword(KEYWORD_MONOSCOPIC);
            material.DisableKeyword(KEYWORD_TOP_BOTTOM);
            material.DisableKeyword(KEYWORD_LEFT_RIGHT);

            switch (stereoType)
            {
                case MediaStereoType.topBottom:
                    material.EnableKeyword(KEYWORD_TOP_BOTTOM);
                    break;
                case MediaStereoType.leftRight:
                    material.EnableKeyword(KEYWORD_LEFT_RIGHT);
                    break;
                default:
                    material.EnableKeyword(KEYWORD_MONOSCOPIC);
                    break;
            }

            Debug.LogFormat("AVProStereoMaterialSetter.SetupStereo(): stereoType={0}", stereoType);
        }
    }
}
