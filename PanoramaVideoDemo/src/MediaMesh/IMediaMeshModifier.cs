using UnityEngine;

namespace PanoramaVideoDemo.MediaMesh
{
    /// <summary>
    /// Called once texture size and view angle are known, so the mesh fits the media.
    /// </summary>
    public interface IMediaMeshModifier
    {
        /*Set from PlayerVideo, play.image.prepareDone and MediaData for correct parameter*/
        void SetMeshParameter(Vector2 textureSize, Vector2 sightFieldAngle);
    }//End of class
}
