/*
 * Builds a soft shadow mesh shaped as a rounded rectangle, with a solid center fading out toward
 * the edges. GenerateMesh centers a rect of quadSize on the origin and reuses or creates the
 * base-class mesh. It gets a VertexHelper from CreateNewVertexHelper, lets ProcessVertexHelper add
 * all the geometry, fills the mesh, and then hands the helper back through RecycleVertexHelper.
 * The geometry has three layers: a four-triangle fan from the origin to an inset rect, four strips
 * between that inset rect and the outer edges, and four corner pieces that fill the gaps between
 * the strips.
 */
using UnityEngine;
using GalvaRio;
using GalvaRio.ProceduralMesh;
using UnityEngine.UI;

namespace PanoramaVideoDemo.Menu
{
	public class MenuShadowRoundQuad : MeshGeneratorBase
	{
		/// <summary>
		/// Full width and height; the rect spans from minus half to plus half of each around the
		/// origin.
		/// </summary>
		[Header("MenuShadowRoundQuad")] public Vector2 quadSize = Vector2.one;
		/// <summary>
		/// Depth of the fade band on each axis, clamped in ProcessVertexHelper to half the quad
		/// size.
		/// </summary>
		public Vector2 cornerSize = new Vector2(0.1f, 0.1f);
		/// <summary>
		/// Passed to each of the four corner pieces as their quality.
		/// </summary>
		[Range(0, 64)] public int roundQuality = 16;
		/// <summary>
		/// The center color fills the fan's apex, edgeInsideColor marks the inner border of the
		/// fade, and edgeOutsideColor marks the outer rim.
		/// </summary>
		public Color centerColor = Color.black;
		public Color edgeInsideColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		public Color edgeOutsideColor = Color.clear;

		protected override Mesh GenerateMesh()
		{
			var vh = CreateNewVertexHelper();
			var quadRect = new Rect(-quadSize / 2f, quadSize);
			// The mesh is kept between rebuilds and cleared instead of being allocated again each
			// time.
			if (generatedMesh == null)
			{
				generatedMesh = CreateNewMesh();
			}
			else
			{
				generatedMesh.Clear();
			}

			ProcessVertexHelper(vh, quadRect, cornerSize, roundQuality, centerColor, edgeInsideColor,
				edgeOutsideColor);
			// FillMesh takes the vertices out before the helper is handed back.
			vh.FillMesh(generatedMesh);
			RecycleVertexHelper(vh);
			return generatedMesh;
		}

		/// <summary>
		/// The fan apex is Vector2.zero, which is the center of the rect when targetRect is
		/// centered on the origin, as GenerateMesh builds it.
		/// </summary>
		public static void ProcessVertexHelper
		(VertexHelper vh, Rect targetRect, Vector2 cornerSize, int roundQuality,
			Color32 vertexColor_Center = default(Color32),
			Color32 vertexColor_EdgeIn = default(Color32), Color32 vertexColor_EdgeOut = default(Color32))
		{
			var rect = targetRect;
			var cornerOffsetRect = rect;
			var outerRect = rect;
			// Because outerRect equals rect, both InverseLerp calls return 0 and uv1Rect is (0, 0,
			// 1, 1); it goes with outerRect into every UV lookup below.
			var uv1Rect = new Rect(
				Mathf.InverseLerp(outerRect.xMin, outerRect.xMax, rect.xMin),
				Mathf.InverseLerp(outerRect.yMin, outerRect.yMax, rect.yMin),
				1.0f, 1.0f
			);
			// cornerSize is a struct parameter, so clamping it leaves the caller's value
			// unchanged. Each axis is capped at half the rect size so that opposite insets cannot
			// cross; for example, a 2 x 1 rect with a corner of (0.4, 0.8) becomes (0.4, 0.5).
			// Negative values become 0.
			if (cornerSize.sqrMagnitude > 0f)
			{
				if (cornerSize.x > rect.width / 2f)
				{
					cornerSize.x = rect.width / 2f;
				}
				else if (cornerSize.x < 0f)
				{
					cornerSize.x = 0f;
				}

				if (cornerSize.y > rect.height / 2f)
				{
					cornerSize.y = rect.height / 2f;
				}
				else if (cornerSize.y < 0f)
				{
					cornerSize.y = 0f;
				}
			}

			// Insets the rect by cornerSize on each side; a 2 x 1 rect with a corner of (0.2, 0.2)
			// gives x from -0.8 to 0.8 and y from -0.3 to 0.3.
			cornerOffsetRect.xMin += cornerSize.x;
			cornerOffsetRect.yMin += cornerSize.y;
			cornerOffsetRect.yMax -= cornerSize.y;
			cornerOffsetRect.xMax -= cornerSize.x;
			// Inner corners by coordinate: rt is (xMin, yMin), rb is (xMax, yMin), lt is (xMin,
			// yMax) and lb is (xMax, yMax) of the inset rect.
			var rt_pos = new Vector2(cornerOffsetRect.xMin, cornerOffsetRect.yMin);
			var rb_pos = new Vector2(cornerOffsetRect.xMax, cornerOffsetRect.yMin);
			var lt_pos = new Vector2(cornerOffsetRect.xMin, cornerOffsetRect.yMax);
			var lb_pos = new Vector2(cornerOffsetRect.xMax, cornerOffsetRect.yMax);
			// Points on the outer yMax and yMin edges at the inset x values; in the example, olt
			// is (-0.8, 0.5) and orb is (0.8, -0.5).
			var olt_pos = new Vector2(cornerOffsetRect.xMin, outerRect.yMax);
			var olb_pos = new Vector2(cornerOffsetRect.xMax, outerRect.yMax);
			var ort_pos = new Vector2(cornerOffsetRect.xMin, outerRect.yMin);
			var orb_pos = new Vector2(cornerOffsetRect.xMax, outerRect.yMin);
			// Points on the outer xMin and xMax edges at the inset y values; in the example, ols
			// is (-1, 0.3) and orb_pos_straight is (1, -0.3).
			var ols_pos = new Vector2(outerRect.xMin, cornerOffsetRect.yMax);
			var ort_pos_straight = new Vector2(outerRect.xMin, cornerOffsetRect.yMin);
			var olb_pos_straight = new Vector2(outerRect.xMax, cornerOffsetRect.yMax);
			var orb_pos_straight = new Vector2(outerRect.xMax, cornerOffsetRect.yMin);

			//Add inner quads in fan method
			VertexHelperUtil.AddTriangle(
				Vector2.zero, lt_pos, lb_pos, 0f, VertexHelperUtil.GetUVCoord(Vector2.zero, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lb_pos, outerRect, uv1Rect), vertexColor_Center, vertexColor_EdgeIn,
				vertexColor_EdgeIn,
				vh);
			// With the triangle above, these four fan triangles cover the inset rect, with the
			// center color at the apex and the inside color at its corners.
			VertexHelperUtil.AddTriangle(
				Vector2.zero, lb_pos, rb_pos, 0f, VertexHelperUtil.GetUVCoord(Vector2.zero, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rb_pos, outerRect, uv1Rect), vertexColor_Center, vertexColor_EdgeIn,
				vertexColor_EdgeIn,
				vh);
			VertexHelperUtil.AddTriangle(
				Vector2.zero, rb_pos, rt_pos, 0f, VertexHelperUtil.GetUVCoord(Vector2.zero, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rt_pos, outerRect, uv1Rect), vertexColor_Center, vertexColor_EdgeIn,
				vertexColor_EdgeIn,
				vh);
			VertexHelperUtil.AddTriangle(
				Vector2.zero, rt_pos, lt_pos, 0f, VertexHelperUtil.GetUVCoord(Vector2.zero, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lt_pos, outerRect, uv1Rect), vertexColor_Center, vertexColor_EdgeIn,
				vertexColor_EdgeIn,
				vh);

			//Add gradient outer quads using outerRect
			VertexHelperUtil.AddSquare(
				orb_pos, ort_pos, rt_pos, rb_pos, 0f, VertexHelperUtil.GetUVCoord(orb_pos,
					outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(ort_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rb_pos, outerRect, uv1Rect), vertexColor_EdgeOut, vertexColor_EdgeOut,
				vertexColor_EdgeIn, vertexColor_EdgeIn, vh);
			// Together with the strip above along outer yMin, these strips cover outer yMax, xMin
			// and xMax. The outer vertices take the outside color and the inner ones take the
			// inside color; in the example, the yMax strip runs from y 0.5 down to 0.3.
			VertexHelperUtil.AddSquare(
				olt_pos, olb_pos, lb_pos, lt_pos, 0f, VertexHelperUtil.GetUVCoord(olt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(olb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lt_pos, outerRect, uv1Rect), vertexColor_EdgeOut, vertexColor_EdgeOut,
				vertexColor_EdgeIn, vertexColor_EdgeIn, vh);
			VertexHelperUtil.AddSquare(
				ort_pos_straight, ols_pos, lt_pos, rt_pos, 0f, VertexHelperUtil.GetUVCoord(ort_pos_straight, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(ols_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rt_pos, outerRect, uv1Rect), vertexColor_EdgeOut,
				vertexColor_EdgeOut, vertexColor_EdgeIn, vertexColor_EdgeIn, vh);
			VertexHelperUtil.AddSquare(
				olb_pos_straight, orb_pos_straight, rb_pos, lb_pos, 0f, VertexHelperUtil.GetUVCoord(olb_pos_straight, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(orb_pos_straight, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(rb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVCoord(lb_pos, outerRect, uv1Rect), vertexColor_EdgeOut, vertexColor_EdgeOut,
				vertexColor_EdgeIn,
				vertexColor_EdgeIn, vh);

			//Add rounding edges
			var olu_cornerVertex = new Vector2(outerRect.xMin, cornerOffsetRect.yMin);
			// Each corner piece is centered on an inset corner and spans between the ends of its
			// two adjoining strips, here (outer xMin, inset yMin) and ort_pos on outer yMin, which
			// in the example are (-1, -0.3) and (-0.8, -0.5).
			var olu_fromVertex = ort_pos;
			// The UV rect is the bounding box of those two points, which in the example has min
			// (-1, -0.5) and size (0.2, 0.2), equal to cornerSize.
			Rect olu_uvRect = new Rect(
				new Vector2(Mathf.Min(olu_cornerVertex.x, olu_fromVertex.x),
					Mathf.Min(olu_cornerVertex.y, olu_fromVertex.y)),
				new Vector2(Mathf.Abs(olu_cornerVertex.x - olu_fromVertex.x),
					Mathf.Abs(olu_cornerVertex.y - olu_fromVertex.y))
			);
			// The inside color sits at the center and the outside color at the far side, matching
			// the strips it joins.
			VertexHelperUtil.AddQuarterRound(rt_pos, olu_cornerVertex, olu_fromVertex,
				0f, roundQuality, VertexHelperUtil.GetUVCoord(rt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVRect(olu_uvRect, outerRect, uv1Rect), vertexColor_EdgeIn,
				vertexColor_EdgeOut, vh);

			// Same construction for the inset corner at (xMax, yMin), between the xMax strip and
			// the yMin strip.
			var oru_cornerVertex = new Vector2(outerRect.xMax, cornerOffsetRect.yMin);
			var oru_fromVertex = orb_pos;
			Rect oru_uvRect = new Rect(
				new Vector2(Mathf.Min(oru_cornerVertex.x, oru_fromVertex.x),
					Mathf.Min(oru_cornerVertex.y, oru_fromVertex.y)),
				new Vector2(Mathf.Abs(oru_cornerVertex.x - oru_fromVertex.x),
					Mathf.Abs(oru_cornerVertex.y - oru_fromVertex.y))
			);
			VertexHelperUtil.AddQuarterRound(rb_pos, oru_cornerVertex, oru_fromVertex,
				0f, roundQuality, VertexHelperUtil.GetUVCoord(rb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVRect(oru_uvRect, outerRect, uv1Rect), vertexColor_EdgeIn,
				vertexColor_EdgeOut, vh);

			// Same construction for the inset corner at (xMin, yMax), between the xMin strip and
			// the yMax strip.
			var olb_cornerVertex = new Vector2(outerRect.xMin, cornerOffsetRect.yMax);
			var olb_fromVertex = olt_pos;
			Rect olb_uvRect = new Rect(
				new Vector2(Mathf.Min(olb_cornerVertex.x, olb_fromVertex.x),
					Mathf.Min(olb_cornerVertex.y, olb_fromVertex.y)),
				new Vector2(Mathf.Abs(olb_cornerVertex.x - olb_fromVertex.x),
					Mathf.Abs(olb_cornerVertex.y - olb_fromVertex.y))
			);
			VertexHelperUtil.AddQuarterRound(lt_pos, olb_cornerVertex, olb_fromVertex,
				0f, roundQuality, VertexHelperUtil.GetUVCoord(lt_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVRect(olb_uvRect, outerRect, uv1Rect), vertexColor_EdgeIn,
				vertexColor_EdgeOut, vh);

			// Same construction for the inset corner at (xMax, yMax), between the xMax strip and
			// the yMax strip.
			var orb_cornerVertex = new Vector2(outerRect.xMax, cornerOffsetRect.yMax);
			var orb_fromVertex = olb_pos;
			Rect orb_uvRect = new Rect(
				new Vector2(Mathf.Min(orb_cornerVertex.x, orb_fromVertex.x),
					Mathf.Min(orb_cornerVertex.y, orb_fromVertex.y)),
				new Vector2(Mathf.Abs(orb_cornerVertex.x - orb_fromVertex.x),
					Mathf.Abs(orb_cornerVertex.y - orb_fromVertex.y))
			);
			VertexHelperUtil.AddQuarterRound(lb_pos, orb_cornerVertex, orb_fromVertex,
				0f, roundQuality, VertexHelperUtil.GetUVCoord(lb_pos, outerRect, uv1Rect),
				VertexHelperUtil.GetUVRect(orb_uvRect, outerRect, uv1Rect), vertexColor_EdgeIn,
				vertexColor_EdgeOut, vh);
		}
	}
}
