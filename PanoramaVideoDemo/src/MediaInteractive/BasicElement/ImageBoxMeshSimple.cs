using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Image panel sized by its width (16:9 until the image arrives), which can then take the
    /// image's own aspect.
    /// </summary>
    public class ImageBoxMeshSimple : ImageBoxMeshPanel
    {
        public void SetSize(float width)
        {
            SetBoxSize(width);
        }

        public Vector2 GetSize()
        {
            return GetBoxSize();
        }

        /// <summary>
        /// Gives the panel the loaded texture's aspect: keepHeight true keeps the height, false
        /// keeps the width. The UVs go back to the whole image. Without a texture nothing changes.
        /// </summary>
        public void SetSizeForTexture(bool keepHeight)
        {
            Texture2D texture = imageStreamer.GetTexture();
            if (texture == null)
                return;

            float aspect = 1f * texture.width / texture.height;
            Vector2 size = GetBoxSize();
            bottomPanel.uvScaleX = 1f;
            bottomPanel.uvScaleY = 1f;
            if (keepHeight)
                SetBoxSize(size.y * aspect, size.y);
            else
                SetBoxSize(size.x, size.x / aspect);
        }
    }
}
