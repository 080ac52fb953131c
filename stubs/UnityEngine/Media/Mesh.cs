// Stand-in for UnityEngine.Mesh / MeshFilter: vertex data kept in memory with real bounds and normals math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Vector2[] m_Uv2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];

        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = Copy(value); } }
        public Vector2[] uv2 { get { return (Vector2[])m_Uv2.Clone(); } set { m_Uv2 = Copy(value); } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = Copy(value); } }

        public Color32[] colors32
        {
            get { return Array.ConvertAll(m_Colors, c => (Color32)c); }
            set { m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
        }

        /// <summary>Setting triangles recalculates the bounds, as in Unity.</summary>
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                // No index is checked against the vertex count here; Unity rejects a triangle list
                // that points past the vertices and logs an error.
                m_Triangles = Copy(value);
                RecalculateBounds();
            }
        }

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored: the list replaces the mesh's single set of triangles,
        /// whereas Unity writes it to the given submesh.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) { triangles = inTriangles; }
        public void SetTriangles(List<int> inTriangles, int submesh) { triangles = inTriangles.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channels 0 and 1 are stored, and any other channel is silently dropped, whereas
            // Unity accepts UV channels 0 to 7.
            if (channel == 0) uv = uvs.ToArray();
            else if (channel == 1) uv2 = uvs.ToArray();
        }

        public void MarkDynamic() { }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0];
            m_Uv2 = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted average of the face normals around each vertex.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal Mesh Duplicate()
        {
            Mesh m = new Mesh { name = name + " Instance" };
            m.m_Vertices = m_Vertices;
            m.m_Normals = m_Normals;
            m.m_Tangents = m_Tangents;
            m.m_Uv = m_Uv;
            m.m_Uv2 = m_Uv2;
            m.m_Colors = m_Colors;
            m.m_Triangles = m_Triangles;
            m.bounds = bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;
        [NonSerialized] private Mesh ownMesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        /// <summary>This filter's own mesh: a shared mesh is duplicated on first access, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (ownMesh == null || ownMesh != m_Mesh)
                    ownMesh = m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Duplicate();
                return m_Mesh;
            }
            set { ownMesh = m_Mesh = value; }
        }
    }
}
