/*
 * Generates a flat rectangular outline with rounded corners in the XY plane, centered on the
 * origin and sized by quadSize. GenerateMesh borrows a VertexHelper and reuses or borrows the
 * mesh. The static ProcessVertexHelper clamps corner and ring sizes, derives outer-edge points and
 * points stepped inward by ringWidth, and adds four straight edge strips plus four quarter rings.
 * UpdateMesh runs the base rebuild, then optionally fits an attached BoxCollider to quadSize.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.ProceduralMesh
{
    public class RingQuad : MeshGeneratorBase
    {
        #region Inspector
        [Header("RingQuad")]
        public bool AutoApplyColliderSize = true;

        public Vector2 quadSize = Vector2.one;

        public Vector2 cornerSize = new Vector2(0.1f, 0.1f);
        [Range(0, 64)]
        public int roundQuality = 32;
        /// <summary>
        /// Thickness of the outline, measured inward from the outer edge; ProcessVertexHelper
        /// clamps it to the rect's smaller half-extent.
        /// </summary>
        public float ringWidth = 0.01f;

        [ContextMenu("Update Mesh Now")]
        public override void UpdateMesh()
        {
            base.UpdateMesh();

            if (AutoApplyColliderSize)
            {
                // 콜라이더가 존재하면 트랜스폼 scale 까진 확보를 못했으니, 설정된 quadSize 에 맞게 사이즈를 적용시키도록 한다.
                if (m_Collider == null)
                {
                    // The collider lookup is cached and repeats only while no BoxCollider has been
                    // found; without one, the resize is skipped.
                    m_Collider = GetComponent<BoxCollider>();
                }

                if (m_Collider != null)
                {
                    // Only x and y follow quadSize; the collider's existing depth is kept.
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

            // The rect is centered on the origin: quadSize (1,1) gives corners (-0.5,-0.5) and
            // (0.5,0.5).
            Rect targetRect = new Rect(-quadSize / 2, quadSize);

            if (generatedMesh == null)
            {
                generatedMesh = CreateNewMesh();
            }
            else
            {
                generatedMesh.Clear();
            }

            ProcessVertexHelper(vh, targetRect, cornerSize, roundQuality, ringWidth, Color.white);

            vh.FillMesh(generatedMesh);
            RecycleVertexHelper(vh);

            return generatedMesh;
        }

        #region Static Methods

        public static void ProcessVertexHelper(VertexHelper vh,
            Rect targetRect, Vector2 cornerSize, int roundQuality, float ringWidth,
            Color32 vertexColor)
        {
            #region Rect Variables
            Rect fullRect = targetRect;
            Rect emptyRect = fullRect;
            Rect gridRect = fullRect;

            // gridRect equals fullRect here, so both InverseLerp calls return 0 and uvRect is
            // always (0,0,1,1).
            Rect uvRect = new Rect(Mathf.InverseLerp(gridRect.xMin, gridRect.xMax, fullRect.xMin),
                Mathf.InverseLerp(gridRect.yMin, gridRect.yMax, fullRect.yMin),
                1, 1);
            #endregion

            #region Other Primitives
            Color32 color = vertexColor;
            #endregion

            #region Modify size
            // Each corner component is clamped to between 0 and half the matching side, so insets
            // from opposite sides cannot cross. Example: width 1 with cornerSize.x 0.8 becomes
            // 0.5. The block is skipped when both components are zero.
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

            // ringWidth 값 제한 처리
            {
                // Negative widths become 0. A width beyond either half-extent becomes the smaller
                // half-extent: a 2 by 1 rect with ringWidth 0.8 gets 0.5.
                if (ringWidth < 0)
                {
                    ringWidth = 0;
                }
                else if (ringWidth > targetRect.height / 2 || ringWidth > targetRect.width / 2)
                {
                    ringWidth = Mathf.Min(targetRect.width / 2, targetRect.height / 2);
                }
            }
            #endregion

            #region Initial Position
            // emptyRect is fullRect inset by cornerSize on every side, and D1 to D4 are its
            // corners. Example: quadSize 1 with cornerSize 0.1 gives emptyRect from -0.4 to 0.4.
            emptyRect.xMin += cornerSize.x;
            emptyRect.yMin += cornerSize.y;
            emptyRect.yMax -= cornerSize.y;
            emptyRect.xMax -= cornerSize.x;

            Vector2 D1 = new Vector2(emptyRect.xMin, emptyRect.yMin);
            Vector2 D2 = new Vector2(emptyRect.xMax, emptyRect.yMin);
            Vector2 D3 = new Vector2(emptyRect.xMin, emptyRect.yMax);
            Vector2 D4 = new Vector2(emptyRect.xMax, emptyRect.yMax);
            // A points lie on the top edge and C points on the bottom edge, at the x positions
            // where the straight strips meet the corner cells.
            Vector2 A1 = new Vector2(emptyRect.xMin, fullRect.yMax);
            Vector2 A2 = new Vector2(emptyRect.xMax, fullRect.yMax);
            Vector2 C1 = new Vector2(emptyRect.xMin, fullRect.yMin);
            Vector2 C2 = new Vector2(emptyRect.xMax, fullRect.yMin);

            // MoveTowards steps each edge point inward by ringWidth but never past its D point. So
            // if ringWidth exceeds cornerSize, the strip's inner edge stops at emptyRect. Example:
            // C1 (-0.4,-0.5) toward D1 (-0.4,-0.4) with ringWidth 0.01 gives B1 (-0.4,-0.49).
            Vector2 B1 = Vector2.MoveTowards(C1, D1, ringWidth);
            Vector2 B2 = Vector2.MoveTowards(C2, D2, ringWidth);
            Vector2 U1 = Vector2.MoveTowards(A1, D3, ringWidth);
            Vector2 U2 = Vector2.MoveTowards(A2, D4, ringWidth);

            // L and R points sit on the left and right edges at emptyRect's heights. LU1, LD1, RU1
            // and RD1 step inward from them the same way.
            Vector2 L1 = new Vector2(fullRect.xMin, emptyRect.yMax);
            Vector2 L2 = new Vector2(fullRect.xMin, emptyRect.yMin);
            Vector2 R1 = new Vector2(fullRect.xMax, emptyRect.yMax);
            Vector2 R2 = new Vector2(fullRect.xMax, emptyRect.yMin);

            Vector2 LU1 = Vector2.MoveTowards(L1, D3, ringWidth);
            Vector2 LD1 = Vector2.MoveTowards(L2, D1, ringWidth);
            Vector2 RU1 = Vector2.MoveTowards(R1, D4, ringWidth);
            Vector2 RD1 = Vector2.MoveTowards(R2, D2, ringWidth);
            #endregion

            #region Add Square
            // 테두리
            VertexHelperUtil.AddSquare(C2, C1, B1, B2, 0f,
                VertexHelperUtil.GetUVCoord(C2, fullRect, uvRect), VertexHelperUtil.GetUVCoord(C1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(B1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(B2, fullRect, uvRect),
                color, vh);
            // Each strip spans one side between the two corner cells, from the outer edge to the
            // stepped-in points. Every vertex UV comes from GetUVCoord with fullRect and uvRect.
            VertexHelperUtil.AddSquare(A1, A2, U2, U1, 0,
                VertexHelperUtil.GetUVCoord(A1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(A2, fullRect, uvRect), VertexHelperUtil.GetUVCoord(U2, fullRect, uvRect), VertexHelperUtil.GetUVCoord(U1, fullRect, uvRect),
                color, vh);
            VertexHelperUtil.AddSquare(L2, L1, LU1, LD1, 0f,
                VertexHelperUtil.GetUVCoord(L2, fullRect, uvRect), VertexHelperUtil.GetUVCoord(L1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(LU1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(LD1, fullRect, uvRect),
                color, vh);
            VertexHelperUtil.AddSquare(R1, R2, RD1, RU1, 0f,
                VertexHelperUtil.GetUVCoord(R1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(R2, fullRect, uvRect), VertexHelperUtil.GetUVCoord(RD1, fullRect, uvRect), VertexHelperUtil.GetUVCoord(RU1, fullRect, uvRect),
                color, vh);
            #endregion

            #region Round Quad Corner
            // Here topLeft is (fullRect.xMin, emptyRect.yMin) and ld1 is C1, the two points where
            // the lower-left corner cell meets the left and bottom strips. ldRect is the box they
            // span, from fullRect's corner to D1: (-0.5,-0.5) to (-0.4,-0.4) in the example.
            Vector2 topLeft = new Vector2(fullRect.xMin, emptyRect.yMin);
            Vector2 ld1 = C1;
            Rect ldRect = new Rect(new Vector2(Mathf.Min(topLeft.x, ld1.x), Mathf.Min(topLeft.y, ld1.y)), new Vector2(Mathf.Abs(topLeft.x - ld1.x), Mathf.Abs(topLeft.y - ld1.y)));
            VertexHelperUtil.AddQuarterRing(topLeft, ld1, 0, roundQuality, ringWidth,
                VertexHelperUtil.GetUVCoord(D1, fullRect, uvRect), VertexHelperUtil.GetUVRect(ldRect, fullRect, uvRect),
                color, color,
                vh);

            // Same pattern for the lower-right cell, from R2's height and C2 toward D2.
            Vector2 topRight = new Vector2(fullRect.xMax, emptyRect.yMin);
            Vector2 rd1 = C2;
            Rect rdRect = new Rect(new Vector2(Mathf.Min(topRight.x, rd1.x), Mathf.Min(topRight.y, rd1.y)), new Vector2(Mathf.Abs(topRight.x - rd1.x), Mathf.Abs(topRight.y - rd1.y)));
            VertexHelperUtil.AddQuarterRing(topRight, rd1, 0, roundQuality, ringWidth,
                VertexHelperUtil.GetUVCoord(D2, fullRect, uvRect), VertexHelperUtil.GetUVRect(rdRect, fullRect, uvRect),
                color, color,
                vh);

            // bottomLeft lies at emptyRect.yMax, so this is the upper-left cell since y grows
            // upward; it pairs with A1 and D3.
            Vector2 bottomLeft = new Vector2(fullRect.xMin, emptyRect.yMax);
            Vector2 lu1 = A1;
            Rect luRect = new Rect(new Vector2(Mathf.Min(bottomLeft.x, lu1.x), Mathf.Min(bottomLeft.y, lu1.y)), new Vector2(Mathf.Abs(bottomLeft.x - lu1.x), Mathf.Abs(bottomLeft.y - lu1.y)));
            VertexHelperUtil.AddQuarterRing(bottomLeft, lu1, 0, roundQuality, ringWidth,
                VertexHelperUtil.GetUVCoord(D3, fullRect, uvRect), VertexHelperUtil.GetUVRect(luRect, fullRect, uvRect),
                color, color,
                vh);

            // The upper-right cell, pairing (fullRect.xMax, emptyRect.yMax) with A2 around D4.
            Vector2 bottomRight = new Vector2(fullRect.xMax, emptyRect.yMax);
            Vector2 ru1 = A2;
            Rect ruRect = new Rect(new Vector2(Mathf.Min(bottomRight.x, ru1.x), Mathf.Min(bottomRight.y, ru1.y)), new Vector2(Mathf.Abs(bottomRight.x - ru1.x), Mathf.Abs(bottomRight.y - ru1.y)));
            VertexHelperUtil.AddQuarterRing(bottomRight, ru1, 0, roundQuality, ringWidth,
                VertexHelperUtil.GetUVCoord(D4, fullRect, uvRect), VertexHelperUtil.GetUVRect(ruRect, fullRect, uvRect),
                color, color,
                vh);
            #endregion
        }
        #endregion
        #endregion
    }
}
