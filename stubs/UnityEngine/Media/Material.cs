// Stand-in for UnityEngine.Material / Shader / MaterialPropertyBlock and UnityEngine.Rendering.BlendMode:
// property stores keyed by Shader.PropertyToID ids; drawing with them is renderer work.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        DstColor = 2,
        SrcColor = 3,
        OneMinusDstColor = 4,
        SrcAlpha = 5,
        OneMinusSrcColor = 6,
        DstAlpha = 7,
        OneMinusDstAlpha = 8,
        SrcAlphaSaturate = 9,
        OneMinusSrcAlpha = 10,
    }
}

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        /// <summary>Every shader name is known to the stand-in; one Shader object per name.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            // Unlike Unity, where Find returns null for a shader name it cannot find, this stub
            // creates and caches a Shader for any name.
            if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>Values stored per property id; shared by Material and MaterialPropertyBlock.</summary>
    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty { get { return values.Count == 0; } }
        public void Clear() { values.Clear(); }

        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, new Color(0, 0, 0, 0)); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }

        internal T Get<T>(int id, T fallback)
        {
            object v;
            return values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }
    }

    public class Material : Object
    {
        private static readonly int colorId = Shader.PropertyToID("_Color");
        private static readonly int mainTexId = Shader.PropertyToID("_MainTex");
        private static readonly int mainTexStId = Shader.PropertyToID("_MainTex_ST");

        private readonly MaterialPropertyBlock props = new MaterialPropertyBlock();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        private int queue = -1;

        public Shader shader { get; set; }

        /// <summary>-1 means the shader's queue (Geometry, 2000, for the stand-in's shaders).</summary>
        public int renderQueue { get { return queue < 0 ? 2000 : queue; } set { queue = value; } }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            // Every material starts with _Color, _MainTex and _MainTex_ST whatever its shader,
            // whereas in Unity a material's properties come from what its shader declares.
            props.SetColor(colorId, Color.white);
            props.SetTexture(mainTexId, null);
            props.SetVector(mainTexStId, new Vector4(1, 1, 0, 0));
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props.values = new Dictionary<int, object>(source.props.values);
            keywords = new HashSet<string>(source.keywords);
            tags = new Dictionary<string, string>(source.tags);
            queue = source.queue;
        }

        public Color color { get { return GetColor(colorId); } set { SetColor(colorId, value); } }
        public Texture mainTexture { get { return GetTexture(mainTexId); } set { SetTexture(mainTexId, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// True once any value has been stored under the id, including the three set in the
        /// constructor; Unity's HasProperty instead reports whether the shader declares the
        /// property, so setting an undeclared name does not make it true there.
        /// </summary>
        public bool HasProperty(int nameID) { return props.values.ContainsKey(nameID); }

        public Color GetColor(string name) { return props.GetColor(name); }
        public Color GetColor(int nameID) { return props.GetColor(nameID); }
        public void SetColor(string name, Color value) { props.SetColor(name, value); }
        public void SetColor(int nameID, Color value) { props.SetColor(nameID, value); }
        public float GetFloat(string name) { return props.GetFloat(name); }
        public float GetFloat(int nameID) { return props.GetFloat(nameID); }
        public void SetFloat(string name, float value) { props.SetFloat(name, value); }
        public void SetFloat(int nameID, float value) { props.SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public Texture GetTexture(string name) { return props.GetTexture(name); }
        public Texture GetTexture(int nameID) { return props.GetTexture(nameID); }
        public void SetTexture(string name, Texture value) { props.SetTexture(name, value); }
        public void SetTexture(int nameID, Texture value) { props.SetTexture(nameID, value); }
        public Vector4 GetVector(string name) { return props.GetVector(name); }
        public Vector4 GetVector(int nameID) { return props.GetVector(nameID); }
        public void SetVector(string name, Vector4 value) { props.SetVector(name, value); }
        public void SetVector(int nameID, Vector4 value) { props.SetVector(nameID, value); }

        private Vector4 St(string name) { return props.Get(Shader.PropertyToID(name + "_ST"), new Vector4(1, 1, 0, 0)); }
        public Vector2 GetTextureScale(string name) { Vector4 st = St(name); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = St(name); return new Vector2(st.z, st.w); }
        public void SetTextureScale(string name, Vector2 value) { Vector4 st = St(name); SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = St(name); SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val)) tags.Remove(tag);
            else tags[tag] = val;
        }

        public string GetTag(string tag, bool searchFallbacks)
        {
            string v;
            // Only tags set through SetOverrideTag are read, and searchFallbacks is ignored; Unity
            // also returns tags declared by the shader itself and, when searchFallbacks is true,
            // by its fallback shaders.
            return tags.TryGetValue(tag, out v) ? v : "";
        }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }
}
