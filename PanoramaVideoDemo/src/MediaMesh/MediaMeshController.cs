using UnityEngine;

namespace PanoramaVideoDemo.MediaMesh
{
    /// <summary>
    /// The surface a media scene shows its image or video on, with a black blocker in front of it
    /// that the scene fade drives.
    /// </summary>
    public class MediaMeshController : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private MeshRenderer mainRenderer;
        [SerializeField] private MeshRenderer blockerRenderer;
        [SerializeField] private Material monoMaterial;
        [SerializeField] private Material stereoMaterial;
        #endregion Inspector

        public MeshRenderer GetMainRenderer()
        {
            return mainRenderer;
        }

        public MeshRenderer GetMediaBlockerRenderer()
        {
            return blockerRenderer;
        }

        /// <summary>
        /// The surface stays hidden until the media is loaded and the scene opens.
        /// </summary>
        public void SetMediaOpen(bool open)
        {
            mainRenderer.enabled = open;
        }

        public void SetMediaMaterial(bool isStereo)
        {
            mainRenderer.sharedMaterial = isStereo ? stereoMaterial : monoMaterial;
        }

        public void SetMediaRendererTexture(Texture2D texture)
        {
            mainRenderer.material.mainTexture = texture;
        }

        /// <summary>
        /// Hands the texture size and the media's view angle (x horizontal, y vertical, degrees) to
        /// the mesh modifier on the surface, which fits the mesh to that span.
        /// </summary>
        public void SetMediaMeshParameter(Vector2 textureSize, Vector2 viewAngle)
        {
            Debug.LogFormat("MediaMeshController.SetMediaMeshParameter(): textureSize={0} viewAngle={1}", textureSize, viewAngle);

            IMediaMeshModifier modifier = mainRenderer.GetComponent<IMediaMeshModifier>();
            if (modifier != null)
            {
                modifier.SetMeshParameter(textureSize, viewAngle);
            }
        }
    }
}
