/*
 * Generates a filled rectangle in the XY plane, centered on the origin, with each corner either
 * rounded or left square. The static ProcessVertexHelper clamps cornerSize and shrinks an inner
 * rectangle only on sides touching a cut corner. It then adds a full-width middle band, optional
 * bottom and top bands, and a quarter round for each cut corner. uvScale widens a virtual grid
 * around the quad so the quad covers only part of the texture range. UpdateMesh rebuilds through
 * the base class and then fits an attached BoxCollider to quadSize.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.ProceduralMesh
{
    public class RoundCornerQuad : MeshGeneratorBase
    {
        #region Inspector
        [Header("RoundCornerQuad")]
        public bool AutoApplyColliderSize = true;

        public Vector2 quadSize = Vector2.one;

        public Vector2 cornerSize = new Vector2(0.1f, 0.1f);

        /// <summary>
        /// Values above 1 shrink the UV range the quad covers; see the gridRect step in
        /// ProcessVertexHelper.
        /// </summary>
        [Range(1f, 3f)]
        public float uvScaleX = 1f;
        [Range(1f, 3f)]
        public float uvScaleY = 1f;
        [Range(0, 64)]
        public int roundQuality = 32;

        /// <summary>
        /// Each cut flag rounds one corner. A cleared flag leaves that corner square at the full
        /// rect edge.
        /// </summary>
        [SerializeField]
        private bool cutUL = true;
        [SerializeField]
        private bool cutUR = true;
        [SerializeField]
        private bool cutLL = true;
        [SerializeField]
        private bool cutLR = true;

        [ContextMenu("Update Mesh Now")]
        public override void UpdateMesh()
        {
            base.UpdateMesh();

            if (AutoApplyColliderSize)
            {
                // 콜라이더가 존재하면 트랜스폼 scale 까진 확보를 못했으니, 설정된 quadSize 에 맞게 사이즈를 적용시키도록 한다.
                if (m_Collider == null)
                {
                    // Cached lookup; it repeats only while no BoxCollider has been found.
                    m_Collider = GetComponent<BoxCollider>();
                }

                if (m_Collider != null)
                {
                    // Only x and y follow quadSize; the collider's depth is kept.
                    m_Collider.size = new Vector3(quadSize.x, quadSize.y, m_Collider.size.z);
                }
            }
        }
        #endregion

        #region Mesh Generation Impl
        private BoxCollider m_Collider;

        protected override Mesh GenerateMesh()
        {
            VertexHelper vh = CreateNewVertexHelper();

            // The rect is centered on the origin, e.g. quadSize (1,1) spans -0.5 to 0.5 on both
            // axes.
            Rect targetRect = new Rect(-quadSize / 2, quadSize);

            if (generatedMesh == null)
            {
                generatedMesh = CreateNewMesh();
            }
            else
            {
                generatedMesh.Clear();
            }

            ProcessVertexHelper(vh, targetRect, new Vector2(uvScaleX, uvScaleY), cornerSize, roundQuality, Color.white,
                cutUL, cutUR, cutLL, cutLR);

            vh.FillMesh(generatedMesh);
            RecycleVertexHelper(vh);

            return generatedMesh;
        }

        #region Static Methods

        public static void ProcessVertexHelper(VertexHelper vh, Rect targetRect, Vector2 uvScale, Vector2 cornerSize, int roundQuality, Color32 vertexColor,
            bool cutUL, bool cutUR, bool cutLL, bool cutLR)
        {

            float uvScaleX = uvScale.x;
            float uvScaleY = uvScale.y;

            Rect fullRect = targetRect;
            Rect emptyRect = fullRect;
            Rect gridRect = fullRect;

            // gridRect grows by the scale around the same center. uvRect then starts where
            // fullRect's min falls inside the grid and has size 1/scale. Example: width 1 with
            // uvScaleX 2 gives a grid from -1 to 1, InverseLerp 0.25 and width 0.5, so u spans
            // 0.25 to 0.75. With both scales at 1, uvRect is (0,0,1,1).
            if (uvScaleX > 1f || uvScaleY > 1f)
            {
                gridRect.width *= uvScaleX;
                gridRect.height *= uvScaleY;

                gridRect.center = fullRect.center;
            }

            Rect uvRect = new Rect(Mathf.InverseLerp(gridRect.xMin, gridRect.xMax, fullRect.xMin),
                Mathf.InverseLerp(gridRect.yMin, gridRect.yMax, fullRect.yMin),
                1f / uvScaleX, 1f / uvScaleY);

            Color32 color = vertexColor;

            // Each flag combines two corners. hasAnyCutInUL is either top corner (top band).
            // hasAnyCutInLL is either bottom corner (bottom band). hasAnyCutInLR is either left
            // corner (moves xMin). hasAnyCutInUR is either right corner (moves xMax).
            bool hasAnyCutInUL = cutUL || cutUR;
            bool hasAnyCutInLL = cutLL || cutLR;
            bool hasAnyCutInLR = cutLL || cutUL;
            bool hasAnyCutInUR = cutLR || cutUR;

            #region Modify size
            // Same clamp as the ring: each component is kept between 0 and half the matching side,
            // skipped when both are zero.
            if (cornerSize.sqrMagnitude > 0)
            {
                if (cornerSize.x > fullRect.width / 2)
                {
                    cornerSize.x = fullRect.width / 2;
                }
                else if (cornerSize.x < 0)
                {
                    cornerSize.x = 0;
                }

                if (cornerSize.y > fullRect.height / 2)
                {
                    cornerSize.y = fullRect.height / 2;
                }
                else if (cornerSize.y < 0)
                {
                    cornerSize.y = 0;
                }
            }
            #endregion

            #region Initial Position
            // The inset applies only on sides that touch a cut corner. Example: only cutUL,
            // quadSize 1, cornerSize 0.1 gives xMin -0.4 and yMax 0.4, while yMin and xMax stay at
            // -0.5 and 0.5.
            if (hasAnyCutInLR)
            {
                emptyRect.xMin += cornerSize.x;
            }

            if (hasAnyCutInLL)
            {
                emptyRect.yMin += cornerSize.y;
            }

            if (hasAnyCutInUL)
            {
                emptyRect.yMax -= cornerSize.y;
            }

            if (hasAnyCutInUR)
            {
                emptyRect.xMax -= cornerSize.x;
            }

            // A cut corner's edge point starts at emptyRect's side, leaving room for the round. An
            // uncut one sits at the full corner so its band reaches the edge. Continuing the
            // example: topLeft is (-0.4,0.5) and topRight is (0.5,0.5).
            Vector2 topLeft = new Vector2(cutUL ? emptyRect.xMin : fullRect.xMin, fullRect.yMax);
            Vector2 topRight = new Vector2(cutUR ? emptyRect.xMax : fullRect.xMax, fullRect.yMax);
            Vector2 bottomLeft = new Vector2(cutLL ? emptyRect.xMin : fullRect.xMin, fullRect.yMin);
            Vector2 bottomRight = new Vector2(cutLR ? emptyRect.xMax : fullRect.xMax, fullRect.yMin);

            // Area 5
            Rect centerRect = new Rect(fullRect.xMin, emptyRect.yMin, fullRect.width, emptyRect.height);
            #endregion

            #region Add Center Square
            // The middle band spans the full width and emptyRect's height. With no cuts emptyRect
            // equals fullRect, so this single square is the whole mesh.
            VertexHelperUtil.AddSquare(centerRect, 0,
                VertexHelperUtil.GetUVRect(centerRect, fullRect, uvRect), color, vh);
            #endregion

            #region Add Lower Square
            // Added only when a bottom corner is cut; otherwise the middle band already reaches
            // yMin. The band runs between bottomLeft and bottomRight, stopping short of a cut
            // corner and reaching the edge at an uncut one.
            if (hasAnyCutInLL)
            {
                // 3. Square
                // =================
                // ||       ||     ||
                // ||       ||     ||
                // LL-------LR-----||

                Vector2 lowerLeft = new Vector2(bottomLeft.x, emptyRect.yMin);
                Vector2 lowerRight = new Vector2(bottomRight.x, emptyRect.yMin);

                VertexHelperUtil.AddSquare(bottomRight, bottomLeft, lowerLeft, lowerRight, 0f,
                    VertexHelperUtil.GetUVCoord(bottomRight, fullRect, uvRect), VertexHelperUtil.GetUVCoord(bottomLeft, fullRect, uvRect), VertexHelperUtil.GetUVCoord(lowerLeft, fullRect, uvRect), VertexHelperUtil.GetUVCoord(lowerRight, fullRect, uvRect),
                    color, vh);

                // lowerLeft is the inner corner of the cut, and topLeft2 and pivot are where the
                // corner cell meets the left and bottom edges. cornerRect is the cell between
                // fullRect's corner and lowerLeft, e.g. (-0.5,-0.5) to (-0.4,-0.4) with 0.1
                // corners.
                if (cutLL)
                {
                    // Add LL CornerRound
                    Vector2 topLeft2 = new Vector2(fullRect.xMin, emptyRect.yMin);
                    Vector2 pivot = bottomLeft;
                    Rect cornerRect = new Rect(new Vector2(Mathf.Min(topLeft2.x, pivot.x), Mathf.Min(topLeft2.y, pivot.y)), new Vector2(Mathf.Abs(topLeft2.x - pivot.x), Mathf.Abs(topLeft2.y - pivot.y)));
                    VertexHelperUtil.AddQuarterRound(lowerLeft, topLeft2, pivot, 0, roundQuality,
                        VertexHelperUtil.GetUVCoord(lowerLeft, fullRect, uvRect), VertexHelperUtil.GetUVRect(cornerRect, fullRect, uvRect),
                        color, color,
                        vh);
                }

                // Mirror of the lower-left case, using emptyRect.xMax and fullRect.xMax.
                if (cutLR)
                {
                    // Add LR CornerRound
                    Vector2 topRight2 = new Vector2(fullRect.xMax, emptyRect.yMin);
                    Vector2 pivot = bottomRight;
                    Rect cornerRect3 = new Rect(new Vector2(Mathf.Min(topRight2.x, pivot.x), Mathf.Min(topRight2.y, pivot.y)), new Vector2(Mathf.Abs(topRight2.x - pivot.x), Mathf.Abs(topRight2.y - pivot.y)));
                    VertexHelperUtil.AddQuarterRound(lowerRight, topRight2, pivot, 0, roundQuality,
                        VertexHelperUtil.GetUVCoord(lowerRight, fullRect, uvRect), VertexHelperUtil.GetUVRect(cornerRect3, fullRect, uvRect),
                        color, color, vh);
                }
            }
            #endregion

            #region Add Upper Square
            // The top band mirrors the bottom one, from fullRect.yMax down to emptyRect.yMax; it
            // exists only when a top corner is cut.
            if (hasAnyCutInUL)
            {
                // 2. Square
                // UL-------UR-----||
                // ||       ||     ||
                // ||       ||     ||
                // ||       ||     ||
                Vector2 upperRight = new Vector2(topRight.x, emptyRect.yMax);
                Vector2 upperLeft = new Vector2(topLeft.x, emptyRect.yMax);

                VertexHelperUtil.AddSquare(topLeft, topRight, upperRight, upperLeft, 0,
                    VertexHelperUtil.GetUVCoord(topLeft, fullRect, uvRect), VertexHelperUtil.GetUVCoord(topRight, fullRect, uvRect), VertexHelperUtil.GetUVCoord(upperRight, fullRect, uvRect), VertexHelperUtil.GetUVCoord(upperLeft, fullRect, uvRect),
                    color, vh);

                // 4. UL CornerRound
                if (cutUL)
                {
                    // topLeft2 is on the left edge at emptyRect.yMax, and pivot is on the top
                    // edge. In the cutUL example the cell is (-0.5,0.4) to (-0.4,0.5).
                    Vector2 topLeft2 = new Vector2(fullRect.xMin, emptyRect.yMax);
                    Vector2 pivot = topLeft;
                    Rect cornerRect1 = new Rect(new Vector2(Mathf.Min(topLeft2.x, pivot.x), Mathf.Min(topLeft2.y, pivot.y)), new Vector2(Mathf.Abs(topLeft2.x - pivot.x), Mathf.Abs(topLeft2.y - pivot.y)));
                    VertexHelperUtil.AddQuarterRound(upperLeft, topLeft2, pivot, 0, roundQuality,
                        VertexHelperUtil.GetUVCoord(upperLeft, fullRect, uvRect), VertexHelperUtil.GetUVRect(cornerRect1, fullRect, uvRect),
                        color, color,
                        vh);
                }

                // 5. UR CornerRound 
                if (cutUR)
                {
                    // Mirror of the upper-left case on the right side.
                    Vector2 topRight2 = new Vector2(fullRect.xMax, emptyRect.yMax);
                    Vector2 pivot = topRight;
                    Rect cornerRect2 = new Rect(new Vector2(Mathf.Min(topRight2.x, pivot.x), Mathf.Min(topRight2.y, pivot.y)), new Vector2(Mathf.Abs(topRight2.x - pivot.x), Mathf.Abs(topRight2.y - pivot.y)));
                    VertexHelperUtil.AddQuarterRound(upperRight, topRight2, pivot, 0, roundQuality,
                        VertexHelperUtil.GetUVCoord(upperRight, fullRect, uvRect), VertexHelperUtil.GetUVRect(cornerRect2, fullRect, uvRect),
                        color, color,
                        vh);
                }
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
