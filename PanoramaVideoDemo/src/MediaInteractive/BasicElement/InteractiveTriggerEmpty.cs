using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    /// <summary>
    /// Invisible trigger: only a BoxCollider and a RayInputReaction, used to widen a marker's
    /// hover area.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class InteractiveTriggerEmpty : InteractiveTriggerBase
    {
        /// <summary>
        /// Depth stays as set on the prefab.
        /// </summary>
        public void SetSize(Vector2 newSize)
        {
            BoxCollider boxCollider = GetComponent<BoxCollider>();
            boxCollider.size = new Vector3(newSize.x, newSize.y, boxCollider.size.z);
        }
    }
}
