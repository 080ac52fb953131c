/*
 * Applies an inspector-chosen sorting layer ID and order to the MeshRenderer once, in Start; later
 * changes to the fields are not reapplied.
 */
using UnityEngine;
using GalvaRio.ExProperty;

namespace GalvaRio.ExComponent
{
    [RequireComponent(typeof(MeshRenderer))]
    public class MeshRenderSortingLayerSetter : MonoBehaviour
    {
        /// <summary>
        /// Holds a sorting layer ID, not a layer index, which is why IDToName is used to resolve
        /// it.
        /// </summary>
        [SerializeField] [SortingLayer] private int sortingLayerId = 0;
        [SerializeField] private int sortingLayerOrder = 0;

        private MeshRenderer targetMeshRenderer;
        
        private void Awake()
        {
            targetMeshRenderer = GetComponent<MeshRenderer>();
        }

        private void Start()
        {
            targetMeshRenderer.sortingLayerID = sortingLayerId;
            targetMeshRenderer.sortingOrder = sortingLayerOrder;
        }

        [ContextMenu("Debug_PrintLayerId")]
        private void Debug_PrintLayerId()
        {
            // IDToName resolves the stored ID, showing whether it still names a layer.
            Debug.LogFormat("sortingLayerId={0} name={1}",
                sortingLayerId, SortingLayer.IDToName(sortingLayerId));
        }
    }
}
