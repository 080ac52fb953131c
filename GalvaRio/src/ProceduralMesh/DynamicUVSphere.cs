/*
 * Builds a longitude/latitude grid mesh around the origin: a full sphere at 360 by 180 degrees, or
 * a wedge or band for smaller spans. GenerateMesh reuses or borrows the mesh and a VertexHelper.
 * ProcessVertexHelper lays out grid vertices row by row, then stitches each cell into two
 * triangles. GeoCoordToLocalPosCoord turns each angle pair into a point at the radius.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.ProceduralMesh
{
    public class DynamicUVSphere : MeshGeneratorBase
    {
        #region Inspector

        /// <summary>
        /// Total longitude span in degrees, centered on the forward axis; sphereYAngle is the
        /// latitude span, centered on the equator.
        /// </summary>
        [Header("DynamicUVSphere")]
        [SerializeField, Range(2, 360)]
        protected int sphereXAngle = 360;

        [SerializeField, Range(2, 180)]
        protected int sphereYAngle = 180;

        [SerializeField, Range(0.5f, 10f)]
        private float radius = 1;

        /// <summary>
        /// Number of angular steps a full 360 degrees would be split into; both spans use that same
        /// step size.
        /// </summary>
        [SerializeField, Range(4, 180)]
        private int quality = 90;

        [SerializeField]
        private bool faceInside = true;

        #endregion

        #region Mesh Generation

        /// <summary>
        /// The mesh object is kept between calls and cleared instead of replaced. FillMesh must run
        /// before RecycleVertexHelper, because recycling clears the helper.
        /// </summary>
        protected override Mesh GenerateMesh()
        {
            VertexHelper vh = CreateNewVertexHelper();

            if (generatedMesh == null)
            {
                generatedMesh = CreateNewMesh();
            }
            else
            {
                generatedMesh.Clear();
            }

            ProcessVertexHelper(vh, sphereXAngle, sphereYAngle, radius, quality, faceInside);

            vh.FillMesh(generatedMesh);
            RecycleVertexHelper(vh);

            return generatedMesh;
        }

        private static void ProcessVertexHelper(VertexHelper vh,
            int _xAngle, int _yAngle, float _radius, int _quality, bool _faceInside)
        {
            // Example: quality 90 gives 4 degrees per step, so 360 by 180 yields 90 by 45 cells
            // and 91 by 46 vertices.
            float rStep = 360f / _quality;
            // Truncation can round the slice count down; xStep is then widened so the last column
            // still lands on the full angle. Each count is kept at one or more so the division
            // below stays valid when quality is below 360 / angle.
            int xSlice = Mathf.Max(1, (int)(_xAngle / rStep));
            int ySlice = Mathf.Max(1, (int)(_yAngle / rStep));
            float xStep = 1f * _xAngle / xSlice;
            float yStep = 1f * _yAngle / ySlice;

            int[,] indexGrid = new int[xSlice + 1, ySlice + 1];

            // Latitude starts at -yAngle/2 and longitude at -xAngle/2. At 360 degrees the first
            // and last columns share a position but get u 0 and u 1, leaving a UV seam.
            float latPos = -_yAngle / 2f;
            for (int yi = 0; yi <= ySlice; yi++)
            {
                float lonPos = -_xAngle / 2f;
                for (int xi = 0; xi <= xSlice; xi++)
                {
                    Vector3 vertPos = GeoCoordToLocalPosCoord(lonPos, latPos, _radius);
                    Vector2 uv = new Vector2((1f * xi) / xSlice, (1f * yi) / ySlice);

                    vh.AddVert(vertPos, Color.white, uv);

                    // currentVertCount - 1 is the index of the vertex just added, so the triangle
                    // pass can address the grid by column and row.
                    indexGrid[xi, yi] = vh.currentVertCount - 1;

                    lonPos += xStep;
                }

                latPos += yStep;
            }

            for (int yi = 0; yi < indexGrid.GetLength(1) - 1; yi++)
            {
                for (int xi = 0; xi < indexGrid.GetLength(0) - 1; xi++)
                {
                    // The two branches use opposite winding orders, so toggling faceInside flips
                    // which side of the surface faces out.
                    if (_faceInside)
                    {
                        vh.AddTriangle(indexGrid[xi, yi], indexGrid[xi, yi + 1], indexGrid[xi + 1, yi + 1]);
                        vh.AddTriangle(indexGrid[xi + 1, yi + 1], indexGrid[xi + 1, yi], indexGrid[xi, yi]);
                    }
                    else
                    {
                        vh.AddTriangle(indexGrid[xi, yi], indexGrid[xi + 1, yi], indexGrid[xi + 1, yi + 1]);
                        vh.AddTriangle(indexGrid[xi + 1, yi + 1], indexGrid[xi, yi + 1], indexGrid[xi, yi]);
                    }
                }
            }
        }

        /// <summary>
        /// Tilts forward by latitude about the negative x axis, so positive latitude points up.
        /// Then turns it by longitude about y, so positive longitude moves toward +x. Finally
        /// scales to distance.
        /// </summary>
        private static Vector3 GeoCoordToLocalPosCoord(float lonPos, float latPos, float distance)
        {
            return Quaternion.AngleAxis(lonPos, Vector3.up)
                   * Quaternion.AngleAxis(latPos, -Vector3.right)
                   * Vector3.forward * distance;
        }

        #endregion
    }
}
