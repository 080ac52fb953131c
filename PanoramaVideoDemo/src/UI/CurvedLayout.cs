/*
 * Lays out the child RectTransforms of a UI layout group on a centred grid, then can bend that
 * grid around a view centre as a cylinder or a hemisphere. In Unity's layout rebuild,
 * CalculateLayoutInputHorizontal pins every child's pivot and anchors to the centre and marks them
 * driven. Both SetLayout passes then run ProcessLayout, which first writes flat grid positions
 * with no rotation. When curving is on, it reads those world positions back and maps them onto the
 * curved surface. CalculateGridParam fills rowCount and columnCount for the flat pass, and
 * SetCurveLayout fills viewCenter for the curve methods, so each must run before the code that
 * reads it.
 */
using GalvaRio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GalvaRio.MethodExtend;

namespace PanoramaVideoDemo.UI
{
    public class CurvedLayout : LayoutGroup
    {
        private enum CurveMode
        {
            Cylinder,
            Hemisphere,
        }
        [Header("CurvedLayout")]
        [SerializeField] private bool enableCurve;

        [SerializeField] private CurveMode curveMode;

        /// <summary>
        /// When set, each curved item's local Z euler angle is zeroed after its forward is
        /// assigned, which removes any roll that assignment introduced.
        /// </summary>
        [SerializeField] private bool itemZEulerReset;

        /// <summary>
        /// Used only when lookatViewCenter is off; otherwise the bend radius is the actual distance
        /// from the layout to the chosen view centre.
        /// </summary>
        [Range(0.1f, 9f)]
        [SerializeField] private float curveRadius = 4f;
        
        [Header("Grid")]
        [SerializeField] private UILayoutMode m_layoutMode;
        /// <summary>
        /// With fewer children than this, the layoutMode property ignores m_layoutMode and uses a
        /// single horizontal row.
        /// </summary>
        [SerializeField] private int minItemRequirement;
        [SerializeField] private int itemXDistance;
        [SerializeField] private int itemYDistance;
        /// <summary>
        /// Values of zero or less are rewritten to 1 by CalculateGridParam.
        /// </summary>
        [SerializeField] private int maxRows;

        [Header("Center")]
        [SerializeField] private bool lookatViewCenter;

        [SerializeField] private Transform viewCenterObject;

        /// <summary>
        /// In cylinder mode this chooses whether items face away from the single view centre or
        /// from the axis point of their own row.
        /// </summary>
        [SerializeField] private bool itemLookAtCenter;

        private UILayoutMode layoutMode
        {
            get
            {
                if (rectChildren.Count >= minItemRequirement)
                    return m_layoutMode;
                else
                    return UILayoutMode.Horizontal;
            }
        }
        
        /// <summary>
        /// Bend centre in world space, written by SetCurveLayout and read by both curve methods in
        /// the same pass.
        /// </summary>
        Vector3 viewCenter;

        protected int columnCount;
        protected int rowCount;

        /// <summary>
        /// The curve step treats the layout's local origin, its pivot, as the flat centre, so the
        /// pivot is forced to the middle, where the children's centre anchors put the grid's
        /// centre.
        /// </summary>
        protected override void OnEnable()
        {
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            if (rectTransform.pivot != pivot)
                rectTransform.pivot = pivot;
            base.OnEnable();
        }

        /// <summary>
        /// The base call refreshes rectChildren, and the children are then re-pinned on each
        /// rebuild so that newly added items are centred and tracked before positions are set.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            SetChildren();
        }

        /// <summary>
        /// Reports no vertical size input, because child positions come from fixed item distances
        /// rather than from sizes.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            return;
        }
        
        private void SetChildren()
        {
            foreach (RectTransform t in rectChildren)
            {
                //3rd tackle: auto anchored to center no matter what first
                t.pivot = new Vector2(0.5f, 0.5f);
                t.anchorMax = new Vector2(0.5f, 0.5f);
                t.anchorMin = new Vector2(0.5f, 0.5f);
                
                // Registering anchors, 3D anchored position, pivot and rotation marks them as
                // driven by this group, while sizeDelta is left to each child.
                m_Tracker.Add(this, t,
                    DrivenTransformProperties.Anchors |
                    DrivenTransformProperties.AnchoredPosition3D |
                    DrivenTransformProperties.Pivot |
                    DrivenTransformProperties.Rotation
                    );
            }
        }

        /// <summary>
        /// Both axis passes run the full layout. Each run starts again from the flat grid, so
        /// running twice does not accumulate rotation or offset.
        /// </summary>
        public override void SetLayoutHorizontal() => ProcessLayout();
        public override void SetLayoutVertical() => ProcessLayout();

        private void ProcessLayout()
        {
            // The flat pass must come first: it resets rotation and writes anchoredPosition3D, and
            // the curve pass reads the world positions that result.
            SetFlatLayout();

            if (enableCurve)
            {
                SetCurveLayout();
            }
        }

        private void SetFlatLayout()
        {
            CalculateGridParam();

            // The centre indices are the grid's midpoint, e.g. 3 columns and 2 rows give (1, 0.5),
            // so a full grid is symmetric about the layout's origin.
            Vector2 centerIndexRef = new Vector2((columnCount - 1) / 2f, (rowCount - 1) / 2f);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                //anchor center at RectTransform 1st tackle: position location related to the center
                rectChildren[i].anchoredPosition3D = CalculateFlatPosition(i, centerIndexRef).ToVector3();
                
                //2nd tackle: rotation
                rectChildren[i].localRotation = Quaternion.identity;
            }
        }

        private void CalculateGridParam()
        {
            // This writes back to the serialized field, so later checks see at least one row.
            if (maxRows <= 0) maxRows = 1;
            int itemCount = rectChildren.Count;
            switch (layoutMode)
            {
                // Builds a near-square grid: 7 items give round(sqrt 7) = 3 rows and ceil(7/3) = 3
                // columns, leaving one item in the last row.
                case UILayoutMode.Grid:
                    //minimum squre
                    rowCount = Mathf.RoundToInt(Mathf.Sqrt(itemCount));
                    //corresponding this row which column, e.g. 3x3 item at row 1 -> 1*3 rectangle
                    columnCount = Mathf.CeilToInt(itemCount * 1f / rowCount);
                    break;
                case UILayoutMode.Horizontal:
                    rowCount = 1;
                    columnCount = itemCount;
                    break;
                case UILayoutMode.Vertical:
                    rowCount = itemCount;
                    columnCount = 1;
                    break;

            }

            //layout split with multiple rows
            if (rowCount > maxRows)
            {
                // Excess rows fold into extra columns, e.g. Vertical with 5 items and maxRows 2
                // becomes 2 rows by ceil(5/2) = 3 columns. Horizontal never reaches this branch,
                // because maxRows is at least 1.
                rowCount = maxRows;
                columnCount = Mathf.CeilToInt(itemCount * 1f / rowCount);
            }
        }

        /// <summary>
        /// Places items row-major: the row is index / columnCount and the column is index %
        /// columnCount. Y decreases with the row, so the first row is on top. A partial last row
        /// starts at the left column, e.g. item 6 of 7 in a 3x3 grid lands at (-itemXDistance,
        /// -itemYDistance).
        /// </summary>
        private Vector2 CalculateFlatPosition(int itemIndex, Vector2 centerIndexRef)
        {
            int indexY = itemIndex / columnCount;

            float posX = (itemIndex % columnCount - centerIndexRef.x) * itemXDistance;
            float posY = (centerIndexRef.y - indexY) * itemYDistance;
            return new Vector2(posX, posY);
        }


        /// <summary>
        /// An assigned viewCenterObject wins as the bend centre, then the world origin inside the
        /// editor, otherwise the user position from UserRigManager. The layout is then turned so
        /// its forward points away from that centre. Without lookatViewCenter, the centre sits
        /// curveRadius units behind the layout along its current forward.
        /// </summary>
        private void SetCurveLayout()
        {
            //find rotate center
            if (lookatViewCenter)
            {
                //override user center search 
                if (viewCenterObject != null)
                {
                    viewCenter = viewCenterObject.position;
                }
                else if (Application.isEditor)
                {
                    viewCenter = Vector3.zero;
                }
                else
                {
                    viewCenter = UserRigManager.GetUserCenterPosition();
                }
                rectTransform.forward = rectTransform.position - viewCenter;
            }
            else
                viewCenter = rectTransform.position - rectTransform.forward * curveRadius;

            switch (curveMode)
            {
                case CurveMode.Cylinder:
                    SetCurveCylinderLayout();
                    break;
                case CurveMode.Hemisphere:
                    SetCurveHemisphereLayout();
                    break;
            }
        }

        /// <summary>
        /// Bends each row separately. planeCenter is the point on the layout's local Y axis at the
        /// item's height, and sphereCenter is that point moved to the view centre's local depth, so
        /// only the horizontal offset is curved and the item keeps its height.
        /// </summary>
        private void SetCurveCylinderLayout()
        {
            foreach (RectTransform t in rectChildren)
            {
                //current position
                Vector3 sourcePosition = t.position;

                //plane center
                Vector3 planeCenter = 
                    rectTransform.TransformPoint(Vector3.zero.SetOneValue(CoordinateAxis.Y, t.localPosition.y));

                //sphere center
                Vector3 sphereCenter =
                    rectTransform.TransformPoint(new Vector3(0, t.localPosition.y, rectTransform.InverseTransformPoint(viewCenter).z));
                
                //cylinder
                t.position = TransformPositionFromPlaneToSphere(sourcePosition, planeCenter, sphereCenter);
                
                //item's look at rule
                if (itemLookAtCenter)
                    t.forward = t.position - viewCenter;
                else
                    t.forward = t.position - sphereCenter;
                if (itemZEulerReset) t.localEulerAngles = t.localEulerAngles.SetOneValue(CoordinateAxis.Z, 0f);
            }
        }

        /// <summary>
        /// Maps every item onto one sphere around viewCenter, measuring the flat distance from the
        /// layout's own position in any direction, so rows and columns both curve. Items face away
        /// from viewCenter whatever itemLookAtCenter says.
        /// </summary>
        private void SetCurveHemisphereLayout()
        {
            foreach (RectTransform t in rectChildren)
            {
                //hemisphere
                t.position = TransformPositionFromPlaneToSphere(t.position, rectTransform.position, viewCenter);
                t.forward = t.position - viewCenter;
                if (itemZEulerReset) t.localEulerAngles = t.localEulerAngles.SetOneValue(CoordinateAxis.Z, 0f);
            }
        }

        /// <summary>
        /// Maps a flat point onto a sphere while keeping arc length. d is the flat distance from
        /// planeCenter, r is the plane-to-centre distance, and theta = d / r radians. The radial
        /// vector is rotated by theta toward the flat offset, stopping if it reaches that
        /// direction, then rescaled to length r. E.g. d = 2 and r = 4 give theta 0.5 rad, about
        /// 28.6 degrees from the radial direction, at distance 4 from sphereCenter.
        /// </summary>
        public static Vector3 TransformPositionFromPlaneToSphere(Vector3 sourcePosition, Vector3 planeCenter, Vector3 sphereCenter)
        {
            //vector for current distance
            //plane center = theta = 0
            float d = (sourcePosition - planeCenter).magnitude;

            //radius
            float r = Vector3.Distance(planeCenter, sphereCenter);
            //current angle
            float theta = d / r;

            Vector3 pos = Vector3.RotateTowards(planeCenter - sphereCenter, sourcePosition - planeCenter,
                    (theta), 1f)
                    .normalized * r;


            // Past one radian the result is recomputed: it starts from the flat offset direction
            // and rotates by theta minus π/2 toward the direction from planeCenter to
            // sphereCenter.
            if (theta > 1f)
            {
                theta -= Mathf.PI / 2;
                pos = Vector3.RotateTowards(sourcePosition - planeCenter, sphereCenter - planeCenter,
                        (theta), 1f)
                    .normalized * r;
            }

            return sphereCenter + pos;
        }
    }
}
