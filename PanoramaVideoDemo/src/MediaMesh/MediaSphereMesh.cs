using GalvaRio.ProceduralMesh;
using UnityEngine;

namespace PanoramaVideoDemo.MediaMesh
{
    /// <summary>
    /// The media sphere: a DynamicUVSphere whose span follows the media's view angle.
    /// </summary>
    public class MediaSphereMesh : DynamicUVSphere, IMediaMeshModifier
    {
        /// <summary>
        /// A zero angle (2-D media carries none) keeps the span set on the inspector.
        /// </summary>
        public void SetMeshParameter(Vector2 textureSize, Vector2 sightFieldAngle)
        {
            if (sightFieldAngle.x > 0)
            {
                sphereXAngle = Mathf.RoundToInt(sightFieldAngle.x);
            }
            if (sightFieldAngle.y > 0)
            {
                sphereYAngle = Mathf.RoundToInt(sightFieldAngle.y);
            }

            UpdateMesh();
        }
    }
}
