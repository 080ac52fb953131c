/*
 * Applies the first non-null texture from textureArray to the renderer's material in Start.
 * SetInitTexture only replaces the array, so it takes effect only when called before Start.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
    public class DefaultSphereTextureSetter : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private Texture2D[] textureArray;
        #endregion Inspector

        private void Start()
        {
            foreach (var texture in textureArray)
            {
                if (texture != null)
                {
                    // Renderer.material gives this renderer its own material instance. The loop
                    // stops at the first non-null entry.
                    meshRenderer.material.mainTexture = texture;
                    break;
                }
            }
        }

        public void SetInitTexture(params Texture2D[] newTextureArray)
        {
            textureArray = newTextureArray;
        }
    }
}
