/*
 * Each frame, once the VideoPlayer on this object has a texture, copies it to the main texture of
 * every listed MeshRenderer.
 */
using UnityEngine;
using UnityEngine.Video;

namespace PanoramaVideoDemo.Playback
{
    [RequireComponent(typeof(VideoPlayer))]
    public class TextureApplyer : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer[] targetMeshRenderer;

        VideoPlayer player;

        private void Awake()
        {
            player = GetComponent<VideoPlayer>();
        }

        void Update()
        {
            if (player.texture != null)
            {
                UpdateTexture();
            }
        }

        private void UpdateTexture()
        {
            foreach (MeshRenderer renderer in targetMeshRenderer)
            {
                // Reading renderer.material gives each renderer its own material instance, so the
                // shared material asset is not changed.
                renderer.material.mainTexture = player.texture;
            }
        }
    }
}
