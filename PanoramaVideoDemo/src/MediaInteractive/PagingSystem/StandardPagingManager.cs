/*
 * Paging manager whose parent, left and right positions are plain Transforms set in the inspector.
 */
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public class StandardPagingManager : PagingManagerBase
    {
        [Header("StandardPagingManager")]
        [SerializeField] private Transform parent = null;
        /// <summary>
        /// Hidden pages before the current one wait at sourceLeft, and pages after it wait at
        /// sourceRight.
        /// </summary>
        [SerializeField] private Transform sourceLeft = null;
        [SerializeField] private Transform sourceRight = null;

        protected override Transform GetPageParent()
        {
            return parent;
        }

        protected override Transform GetPageLeftTransform()
        {
            return sourceLeft;
        }

        protected override Transform GetPageRightTransform()
        {
            return sourceRight;
        }
    }
}
