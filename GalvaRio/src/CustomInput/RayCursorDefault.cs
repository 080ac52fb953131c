/*
 * Places a cursor marker along a ray cone. While hovering a target, the marker moves to just
 * before the hit point and scales with distance; otherwise it sits at a fixed default distance. On
 * enter, the marker is drawn in the target's sorting layer one order above the target surface. On
 * exit it returns to the default layer at order 0. Press, approach and gaze-click calls do nothing
 * here.
 */
using GalvaRio;
using UnityEngine;

namespace GalvaRio.CustomInput
{
    public class RayCursorDefault : RayCursorBase
    {
        /// <summary>
        /// The marker is pulled back by this amount from the hit point so it sits in front of the
        /// surface.
        /// </summary>
        protected const float HOVER_OBJECT_DISTANCE = 0.05f;
        protected const float RAY_FULL_SCALE = 0.25f;

        [SerializeField]
        protected Transform rayCone;
        [SerializeField]
        protected Transform rayEndCursor;
        [SerializeField]
        protected float defaultCursorDistance = 5.0f;
        [SerializeField]
        protected float defaultCursorEndScale = 0.04f;

        /// <summary>
        /// Fetched in Awake from rayEndCursor, so that field must be assigned in the Inspector
        /// before Awake runs.
        /// </summary>
        protected Renderer rayEndCursorRenderer;


        protected virtual void Awake()
        {
            rayEndCursorRenderer = rayEndCursor.GetComponent<Renderer>();
        }

        public override void DisableCursor() { gameObject.SetActive(false); }
        public override void EnableCursor()
        {
            this.gameObject.SetActive(true);
            SetCursorDistance(defaultCursorDistance);
        }

        public override void CursorDown() { }
        public override void CursorUp() { }

        public override void CursorApproaching() { }
        public override void CursorDistancing() { }


        public override void CursorEnter(RayInputReaction targetReaction, Vector3 intersectionPosition, bool isInteractive)
        {
            if (null != rayEndCursorRenderer)
            {
                rayEndCursorRenderer.sortingLayerID = targetReaction.SurfaceSortingLayer;
                // One order above the target so the marker draws over the surface it hits.
                rayEndCursorRenderer.sortingOrder = targetReaction.surfaceSortingOrder + 1;
            }
            // Reuses CursorStay so the marker is already placed on the first hover frame.
            CursorStay(targetReaction, intersectionPosition, isInteractive);
        }

        public override void CursorExit(RayInputReaction targetReaction)
        {
            if (null != rayEndCursorRenderer)
            {
                rayEndCursorRenderer.sortingLayerName = InputConstant.Name_DefaultSortingLayer;
                rayEndCursorRenderer.sortingOrder = 0;
            }
            SetCursorDistance(defaultCursorDistance);
        }

        public override void CursorStay(RayInputReaction targetReaction, Vector3 intersectionPosition, bool isInteractive)
        {
            // The distance runs from the ray cone's world position to the world hit point, and
            // SetCursorDistance then uses it as the marker's local z position.
            SetCursorDistance(Vector3.Distance(rayCone.position, intersectionPosition));
        }


        protected virtual void SetCursorDistance(float distance)
        {
            distance -= HOVER_OBJECT_DISTANCE;

            rayEndCursor.localPosition = rayEndCursor.localPosition.SetOneValue(
                MethodExtend.CoordinateAxis.z,
                distance);

            // Scale grows linearly with distance. At the default distance of 5.0, the shifted
            // distance is 4.95, which gives 4.95 * 0.04 = 0.198 on each axis.
            rayEndCursor.localScale = distance * defaultCursorEndScale * Vector3.one;
        }

        public override void StartGazeClickDelay() { }
        public override void StartGazeClickDelay(int customDelayTimeMS) { }
        public override void StopGazeClickDelay() { }
    }
}
