/*
 * Builds flat UI meshes in a VertexHelper from quads, triangles, quarter-ellipse fans and quarter
 * rings, all at one depth z. GetUVCoord maps a point linearly from a position rectangle into a UV
 * rectangle, and the arc shapes use the bounding box of their two arc ends as that position
 * rectangle. Each builder reads currentVertCount before adding vertices, so its triangle indices
 * point at the vertices it just added and shapes can be appended one after another into the same
 * helper.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.ProceduralMesh
{
    /// <summary>
    /// Writes 2-D shapes at depth z into a VertexHelper. Squares and triangles keep the caller's
    /// vertex order; the corner pieces turn their triangles so front faces are clockwise seen from -z.
    /// </summary>
    public static class VertexHelperUtil
    {
        /// <summary>
        /// The point's fraction across posRect becomes the same fraction across uvRect, e.g. pos
        /// (5, 0) in posRect (0,0,10,10) with uvRect (0,0,1,1) gives (0.5, 0).
        /// </summary>
        public static Vector2 GetUVCoord(Vector2 pos, Rect posRect, Rect uvRect)
        {
            return new Vector2(uvRect.xMin + (pos.x - posRect.xMin) / posRect.width * uvRect.width,
                uvRect.yMin + (pos.y - posRect.yMin) / posRect.height * uvRect.height);
        }

        /// <summary>
        /// Maps the min and max corners of subRect, so a subRect covering the left half of posRect
        /// gets the left half of uvRect.
        /// </summary>
        public static Rect GetUVRect(Rect subRect, Rect posRect, Rect uvRect)
        {
            Vector2 min = GetUVCoord(new Vector2(subRect.xMin, subRect.yMin), posRect, uvRect);
            Vector2 max = GetUVCoord(new Vector2(subRect.xMax, subRect.yMax), posRect, uvRect);
            return new Rect(min, max - min);
        }

        public static void AddSquare(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float z,
            Vector2 uvA, Vector2 uvB, Vector2 uvC, Vector2 uvD, Color32 color, VertexHelper vh)
        {
            AddSquare(a, b, c, d, z, uvA, uvB, uvC, uvD, color, color, color, color, vh);
        }

        /// <summary>
        /// The two triangles a-b-c and c-d-a share the diagonal a-c, and indices are offset from
        /// start so content already in vh is untouched.
        /// </summary>
        public static void AddSquare(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float z,
            Vector2 uvA, Vector2 uvB, Vector2 uvC, Vector2 uvD,
            Color32 colorA, Color32 colorB, Color32 colorC, Color32 colorD, VertexHelper vh)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(a.x, a.y, z), colorA, uvA);
            vh.AddVert(new Vector3(b.x, b.y, z), colorB, uvB);
            vh.AddVert(new Vector3(c.x, c.y, z), colorC, uvC);
            vh.AddVert(new Vector3(d.x, d.y, z), colorD, uvD);
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }

        public static void AddSquare(Rect rect, float z, Rect uvRect, Color32 color, VertexHelper vh)
        {
            // Bottom-right, bottom-left, top-left, top-right: the winding of the callers' quads.
            AddSquare(new Vector2(rect.xMax, rect.yMin), new Vector2(rect.xMin, rect.yMin),
                new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMax), z,
                new Vector2(uvRect.xMax, uvRect.yMin), new Vector2(uvRect.xMin, uvRect.yMin),
                new Vector2(uvRect.xMin, uvRect.yMax), new Vector2(uvRect.xMax, uvRect.yMax), color, vh);
        }

        public static void AddTriangle(Vector2 a, Vector2 b, Vector2 c, float z,
            Vector2 uvA, Vector2 uvB, Vector2 uvC,
            Color32 colorA, Color32 colorB, Color32 colorC, VertexHelper vh)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(a.x, a.y, z), colorA, uvA);
            vh.AddVert(new Vector3(b.x, b.y, z), colorB, uvB);
            vh.AddVert(new Vector3(c.x, c.y, z), colorC, uvC);
            vh.AddTriangle(start, start + 1, start + 2);
        }

        /// <summary>
        /// Fan from center over the quarter ellipse from sidePoint (t = 0) to capPoint (t = 90 degrees).
        /// </summary>
        public static void AddQuarterRound(Vector2 center, Vector2 sidePoint, Vector2 capPoint, float z, int quality,
            Vector2 centerUV, Rect arcUVRect, Color32 centerColor, Color32 edgeColor, VertexHelper vh)
        {
            // A quality below 1 still draws one segment; quality 8 adds 1 center vertex, 9 arc
            // vertices and 8 triangles.
            int segments = Mathf.Max(1, quality);
            // Arc UVs are placed relative to the box spanned by the two arc ends, while the
            // center's UV is passed in separately.
            Rect arcRect = GetBoundingRect(sidePoint, capPoint);
            bool counterClockwise = IsCounterClockwise(center, sidePoint, capPoint);

            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(center.x, center.y, z), centerColor, centerUV);
            for (int i = 0; i <= segments; i++)
            {
                Vector2 point = GetArcPoint(center, sidePoint - center, capPoint - center, i, segments);
                vh.AddVert(new Vector3(point.x, point.y, z), edgeColor, GetUVCoord(point, arcRect, arcUVRect));
            }

            for (int i = 1; i <= segments; i++)
            {
                // Swaps the last two indices when the arc turns counterclockwise, so the front
                // face stays clockwise in whichever quadrant the corner lies.
                if (counterClockwise)
                    vh.AddTriangle(start, start + i + 1, start + i);
                else
                    vh.AddTriangle(start, start + i, start + i + 1);
            }
        }

        /// <summary>
        /// Quarter ring around (capPoint.x, sidePoint.y): the outer arc runs through sidePoint and
        /// capPoint, the inner arc ringWidth closer to the center.
        /// </summary>
        public static void AddQuarterRing(Vector2 sidePoint, Vector2 capPoint, float z, int quality, float ringWidth,
            Vector2 centerUV, Rect arcUVRect, Color32 innerColor, Color32 outerColor, VertexHelper vh)
        {
            int segments = Mathf.Max(1, quality);
            // The center takes x from capPoint and y from sidePoint, so the axes are axis-aligned
            // and perpendicular: sidePoint (10,0) and capPoint (0,5) give center (0,0) with axes
            // of length 10 and 5.
            Vector2 center = new Vector2(capPoint.x, sidePoint.y);
            Vector2 sideAxis = sidePoint - center;
            Vector2 capAxis = capPoint - center;
            // Each inner axis is the outer one shortened by ringWidth and clamped at zero, e.g.
            // ringWidth 2 turns lengths 10 and 5 into 8 and 3.
            Vector2 innerSideAxis = sideAxis.normalized * Mathf.Max(0f, sideAxis.magnitude - ringWidth);
            Vector2 innerCapAxis = capAxis.normalized * Mathf.Max(0f, capAxis.magnitude - ringWidth);
            Rect arcRect = GetBoundingRect(sidePoint, capPoint);
            bool counterClockwise = IsCounterClockwise(center, sidePoint, capPoint);

            // Each step adds the outer point, then the inner point.
            int start = vh.currentVertCount;
            for (int i = 0; i <= segments; i++)
            {
                Vector2 outer = GetArcPoint(center, sideAxis, capAxis, i, segments);
                Vector2 inner = GetArcPoint(center, innerSideAxis, innerCapAxis, i, segments);
                vh.AddVert(new Vector3(outer.x, outer.y, z), outerColor, GetUVCoord(outer, arcRect, arcUVRect));
                vh.AddVert(new Vector3(inner.x, inner.y, z), innerColor, GetUVCoord(inner, arcRect, arcUVRect));
            }

            // Vertices alternate outer and inner, so step i owns start+2i and start+2i+1 and the
            // next step's pair follows directly.
            for (int i = 0; i < segments; i++)
            {
                int outer0 = start + i * 2;
                int inner0 = outer0 + 1;
                int outer1 = outer0 + 2;
                int inner1 = outer0 + 3;
                if (counterClockwise)
                {
                    vh.AddTriangle(outer1, outer0, inner0);
                    vh.AddTriangle(inner0, inner1, outer1);
                }
                else
                {
                    vh.AddTriangle(outer0, outer1, inner1);
                    vh.AddTriangle(inner1, inner0, outer0);
                }
            }
        }

        private static Vector2 GetArcPoint(Vector2 center, Vector2 sideAxis, Vector2 capAxis, int step, int segments)
        {
            // t runs from 0 to pi/2, so step 0 returns center + sideAxis and the last step center
            // + capAxis; with 2 segments the middle point sits at 45 degrees.
            float t = Mathf.PI / 2f * step / segments;
            return center + sideAxis * Mathf.Cos(t) + capAxis * Mathf.Sin(t);
        }

        private static bool IsCounterClockwise(Vector2 center, Vector2 sidePoint, Vector2 capPoint)
        {
            Vector2 side = sidePoint - center;
            Vector2 cap = capPoint - center;
            // Sign of the 2-D cross product: side (1,0) and cap (0,1) give 1, a counterclockwise
            // turn.
            return side.x * cap.y - side.y * cap.x > 0f;
        }

        private static Rect GetBoundingRect(Vector2 a, Vector2 b)
        {
            return new Rect(new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y)),
                new Vector2(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y)));
        }
    }
}
