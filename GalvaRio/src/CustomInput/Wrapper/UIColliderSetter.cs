/*
 * Keeps a trigger BoxCollider sized to its RectTransform's rect, with a depth of 1. The size is
 * recomputed at Start and whenever the rect's dimensions change, so the collider follows the rect
 * as the layout shifts.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(BoxCollider))]
    public class UIColliderSetter : UIBehaviour
    {
        BoxCollider boxCollider;
        RectTransform rectTransform;
        protected override void Awake()
        {
            boxCollider = GetComponent<BoxCollider>();
            rectTransform = GetComponent<RectTransform>();
        }

        protected override void Start()
        {
            base.Start();

            boxCollider.isTrigger = true;

            AdjustBoxCollider();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            AdjustBoxCollider();
        }

        [ContextMenu("Apply Collider Size Now")]
        private void AdjustBoxCollider()
        {
            // Re-fetched here because the context-menu entry can run in the editor before Awake
            // has set these fields.
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();
            if (boxCollider == null)
                boxCollider = GetComponent<BoxCollider>();

            var rectSize = rectTransform.rect.size;
            var newSize = new Vector3(rectSize.x, rectSize.y, 1f);
            if (!boxCollider.size.Equals(newSize))
                boxCollider.size = newSize;

            // Each pivot component, in its 0..1 range, goes through MethodExtend.Mapping toward a
            // range from half the size to minus half the size, offsetting the center according to
            // the pivot.
            boxCollider.center = new Vector3(
                MethodExtend.Mapping(rectTransform.pivot.x, 0, 1, rectSize.x / 2, -rectSize.x / 2),
                MethodExtend.Mapping(rectTransform.pivot.y, 0, 1, rectSize.y / 2, -rectSize.y / 2),
                0);
        }
    }
}
