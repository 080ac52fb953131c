using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace PanoramaVideoDemo
{
    // Assign a video player's movie texture for a rawimage
    public class UIMovieTextureApply : MonoBehaviour
    {
        [SerializeField]
        private VideoPlayer player;

        [SerializeField]
        private RawImage rawImage;

        /// <summary>
        /// Disabling here keeps Update from dereferencing missing references every frame.
        /// </summary>
        void Start()
        {
            //If components are empty disable script
            if (player == null || rawImage == null)
                enabled = false;
        }

        void Update()
        {
            // The video texture can be null until the player has prepared, so the image keeps its
            // old texture meanwhile.
            if (player.texture != null)
                rawImage.texture = player.texture;
        }
    }
}
