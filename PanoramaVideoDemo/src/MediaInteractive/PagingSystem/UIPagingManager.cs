/*
 * Paging manager for UI, whose parent, left and right positions are RectTransforms set in the
 * inspector.
 */
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.PagingSystem
{
    public class UIPagingManager : PagingManagerBase
    {
        [Header("UIPagingManager")]
        [SerializeField] private RectTransform parent = null;
        /// <summary>
        /// Hidden pages before the current one wait at sourceLeft, and pages after it wait at
        /// sourceRight.
        /// </summary>
        [SerializeField] private RectTransform sourceLeft = null;
        [SerializeField] private RectTransform sourceRight = null;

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
