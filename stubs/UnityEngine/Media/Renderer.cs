// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SpriteRenderer, LineRenderer) plus TextMesh, Light,
// Animator and Grid: they keep their settings; bounds and grid positions are real math, drawing is renderer work.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        private int m_SortingLayerID;
        private int m_SortingOrder;
        [NonSerialized] private bool instanced;
        [NonSerialized] private MaterialPropertyBlock block;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }

        /// <summary>Through the project's sorting layers; an unknown name gives the Default layer.</summary>
        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(m_SortingLayerID); }
            set { m_SortingLayerID = SortingLayer.NameToID(value); }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>This renderer's own copies of its materials, made on first access (a default material when none is set).</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    if (m_Materials.Length == 0) m_Materials = new Material[1];
                    for (int i = 0; i < m_Materials.Length; i++)
                    {
                        Material src = m_Materials[i];
                        m_Materials[i] = src == null ? new Material(Shader.Find("Standard")) : new Material(src) { name = src.name + " (Instance)" };
                    }
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                instanced = true;
            }
        }

        public Material material
        {
            get { return materials[0]; }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }

        public bool HasPropertyBlock() { return block != null && !block.isEmpty; }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            if (properties != null) block.values = new Dictionary<int, object>(properties.values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values = block == null ? new Dictionary<int, object>() : new Dictionary<int, object>(block.values);
        }

        /// <summary>World-space AABB of what this renderer draws (local bounds through the transform).</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!GetLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = local.min, max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                }
                return world;
            }
        }

        internal virtual bool GetLocalBounds(out Bounds local)
        {
            local = new Bounds();
            return false;
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override bool GetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                local = filter.sharedMesh.bounds;
                return true;
            }
            TextMesh text = GetComponent<TextMesh>();
            if (text != null)
            {
                local = text.LocalBounds();
                return true;
            }
            return base.GetLocalBounds(out local);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        internal override bool GetLocalBounds(out Bounds local)
        {
            if (m_Sprite != null)
            {
                local = m_Sprite.bounds;
                return true;
            }
            return base.GetLocalBounds(out local);
        }
    }

    /// <summary>
    /// Empty in this stub: Unity's line settings such as positions and widths do not exist here,
    /// and its bounds fall back to a zero-size box at the transform's position.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
    }

    /// <summary>Stand-in for UnityEngine.TextMesh: text settings; its size comes from a fixed-pitch font model (no font files).</summary>
    public sealed class TextMesh : Component
    {
        private string m_Text = "";
        private Color m_Color = Color.white;
        private int m_FontSize;
        private float m_CharacterSize = 1f;

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public float characterSize { get { return m_CharacterSize; } set { m_CharacterSize = value; } }

        /// <summary>Upper-left anchored box: 0.6 em per character, 1 em per line, em = characterSize × fontSize (13 when 0) / 10.</summary>
        internal Bounds LocalBounds()
        {
            string[] lines = m_Text.Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            float em = m_CharacterSize * (m_FontSize > 0 ? m_FontSize : 13) / 10f;
            Vector3 size = new Vector3(longest * 0.6f * em, lines.Length * em, 0f);
            return new Bounds(new Vector3(size.x * 0.5f, -size.y * 0.5f, 0f), size);
        }
    }

    /// <summary>
    /// Keeps only intensity and color; Unity's light type, range and shadow settings are absent.
    /// </summary>
    public sealed class Light : Behaviour
    {
        private float m_Intensity = 1f;
        private Color m_Color = Color.white;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    /// <summary>Stand-in for UnityEngine.Animator: keeps its parameters; no state machine or clips.</summary>
    public sealed class Animator : Behaviour
    {
        [NonSerialized] private Dictionary<int, object> parameters = new Dictionary<int, object>();

        /// <summary>CRC-32 of the name.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        private Dictionary<int, object> Params { get { return parameters ?? (parameters = new Dictionary<int, object>()); } }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Params[id] = value; }
        public float GetFloat(int id) { object v; return Params.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Params[id] = value; }
        public bool GetBool(int id) { object v; return Params.TryGetValue(id, out v) && v is bool && (bool)v; }
    }

    /// <summary>Stand-in for UnityEngine.Grid (rectangle layout, XYZ swizzle): cell → local position math.</summary>
    public sealed class Grid : Behaviour
    {
        private Vector3 m_CellSize = new Vector3(1f, 1f, 0f);
        private Vector3 m_CellGap = Vector3.zero;

        public Vector3 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector3 cellGap { get { return m_CellGap; } set { m_CellGap = value; } }

        public Vector3 CellToLocal(Vector3Int cellPosition)
        {
            return CellToLocalInterpolated(new Vector3(cellPosition.x, cellPosition.y, cellPosition.z));
        }

        public Vector3 CellToLocalInterpolated(Vector3 cellPosition)
        {
            return Vector3.Scale(cellPosition, m_CellSize + m_CellGap);
        }

        public Vector3 CellToWorld(Vector3Int cellPosition) { return transform.TransformPoint(CellToLocal(cellPosition)); }
    }
}
