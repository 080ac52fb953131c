using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaMesh
{
    /// <summary>
    /// Holds the media mesh prefab of each view type; media scenes instantiate one per scene.
    /// </summary>
    [CreateAssetMenu(fileName = "DefaultMediaMeshAsset", menuName = "Player360/MediaMeshAsset")]
    public class MediaMeshAsset : ScriptableObject
    {
        [SerializeField] private MediaMeshController sphereMeshPrefab;
        [SerializeField] private MediaMeshController cubeMeshPrefab;

        /// <summary>
        /// Cube gives the cube prefab; every other type the sphere.
        /// </summary>
        public MediaMeshController GetPrefab(MediaViewType viewType)
        {
            switch (viewType)
            {
                case MediaViewType.cube:
                    return this.cubeMeshPrefab;
                default:
                    return this.sphereMeshPrefab;
            }
        }
    }
}
