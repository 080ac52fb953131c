/*
 * Builds a UV sphere of the given radius from raw vertex, normal, UV and index arrays: one vertex
 * at each pole and nbLat rings of nbLong+1 vertices between them. Positions come first, then
 * normals and UVs per vertex. The triangles then connect the top pole to the first ring, each ring
 * to the next, and the last ring to the bottom pole.
 */
using UnityEngine;

namespace GalvaRio.ProceduralMesh
{
    public class SphereGenerator : MeshGeneratorBase
    {
        [Header("SphereGenerator")]
        [SerializeField]
        protected float radius = 1f;
        [Range(3, 128), SerializeField]
        protected int nbLong = 24;
        [Range(3, 128), SerializeField]
        protected int nbLat = 16;
        [SerializeField]
        protected bool invertTexture = true; // 위/아래가 뒤집혀있는 이미지를 규격화.
        [SerializeField]
        protected bool invertNormal = false; // 노말을 뒤집음
        protected override Mesh GenerateMesh()
        {
            // Unlike the other generators, this one creates the mesh with new rather than from the
            // pool; an existing mesh is cleared and refilled.
            if (generatedMesh == null)
            {
                generatedMesh = new Mesh();
            }
            else
            {
                generatedMesh.Clear();
            }

            #region Vertices

            // Two pole vertices plus the rings; nbLong 24 and nbLat 16 give 25 times 16 plus 2,
            // which is 402.
            Vector3[] vertices = new Vector3[(nbLong + 1) * nbLat + 2];
            float _pi = Mathf.PI;
            float _2pi = _pi * 2f;

            vertices[0] = Vector3.up * radius;
            for (int lat = 0; lat < nbLat; lat++)
            {
                // Polar angle measured from the top pole as (lat+1)/(nbLat+1) of pi, so rings
                // avoid 0 and pi where the poles sit. nbLat 16 steps by pi/17.
                float a1 = _pi * (lat + 1) / (nbLat + 1);
                float sin1 = Mathf.Sin(a1);
                float cos1 = Mathf.Cos(a1);

                for (int lon = 0; lon <= nbLong; lon++)
                {
                    // The last column reuses angle 0: it has the same position as column 0 but is
                    // a separate vertex, so its u can be 1.
                    float a2 = _2pi * (lon == nbLong ? 0 : lon) / nbLong;
                    float sin2 = Mathf.Sin(a2);
                    float cos2 = Mathf.Cos(a2);

                    // Ring lat starts at lat*(nbLong+1)+1, because index 0 is the top pole.
                    vertices[lon + lat * (nbLong + 1) + 1] = new Vector3(sin1 * cos2, cos1, sin1 * sin2) * radius;
                }
            }
            vertices[vertices.Length - 1] = Vector3.up * -radius;
            #endregion

            #region Normales
            Vector3[] normales = new Vector3[vertices.Length];
            for (int n = 0; n < vertices.Length; n++)
            {
                if (!invertNormal)
                {
                    // The normal is the outward direction of the position. invertNormal negates
                    // it; triangle winding is not changed.
                    normales[n] = vertices[n].normalized;
                }
                else
                {
                    normales[n] = -vertices[n].normalized;
                }
            }
            #endregion

            #region UVs
            Vector2[] uvs = new Vector2[vertices.Length];
            uvs[0] = invertTexture ? Vector2.up : Vector2.zero;
            uvs[uvs.Length - 1] = invertTexture ? Vector2.zero : Vector2.up;
            for (int lat = 0; lat < nbLat; lat++)
                for (int lon = 0; lon <= nbLong; lon++)
                {
                    if (invertTexture)
                    {
                        // Both branches space v like the ring angles; this one runs v from 1 at
                        // the top pole down to 0.
                        uvs[lon + lat * (nbLong + 1) + 1] = new Vector2((float)lon / nbLong, 1f - (float)(lat + 1) / (nbLat + 1));
                    }
                    else
                    {
                        uvs[lon + lat * (nbLong + 1) + 1] = new Vector2((float)lon / nbLong, (float)(lat + 1) / (nbLat + 1));
                    }
                }
            #endregion

            #region Triangles
            int nbFaces = vertices.Length;
            int nbTriangles = nbFaces * 2;
            int nbIndexes = nbTriangles * 3;
            int[] triangles = new int[nbIndexes];

            //Top Cap
            int i = 0;
            // Each top cap triangle joins pole 0 to two neighbouring vertices of the first ring
            // (indices 1 to nbLong+1).
            for (int lon = 0; lon < nbLong; lon++)
            {
                triangles[i++] = lon + 2;
                triangles[i++] = lon + 1;
                triangles[i++] = 0;
            }

            //Middle
            for (int lat = 0; lat < nbLat - 1; lat++)
            {
                for (int lon = 0; lon < nbLong; lon++)
                {
                    int current = lon + lat * (nbLong + 1) + 1;
                    // next is the same column one ring further down, since each ring holds
                    // nbLong+1 vertices.
                    int next = current + nbLong + 1;

                    triangles[i++] = current;
                    triangles[i++] = current + 1;
                    triangles[i++] = next + 1;

                    triangles[i++] = current;
                    triangles[i++] = next + 1;
                    triangles[i++] = next;
                }
            }

            //Bottom Cap

            for (int lon = 0; lon < nbLong; lon++)
            {
                // With L the vertex count, the bottom cap walks the last ring backward: lon 0 uses
                // L-3 and L-2, and lon nbLong-1 reaches the ring's first vertex.
                triangles[i++] = vertices.Length - 1;
                triangles[i++] = (vertices.Length - (lon + 2)) - 1;
                triangles[i++] = (vertices.Length - (lon + 1)) - 1;
            }
            #endregion

            // Vertices are assigned first because Unity rejects triangle indices beyond the
            // current vertex count, which is 0 after Clear. Normals and UVs match that count.
            generatedMesh.vertices = vertices;
            generatedMesh.normals = normales;
            generatedMesh.uv = uvs;
            generatedMesh.triangles = triangles;

            return generatedMesh;
        }
    }
}
