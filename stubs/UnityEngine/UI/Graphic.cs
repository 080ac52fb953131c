// Stand-in for UnityEngine.UI graphics: Graphic (mesh rebuilt at end of frame through OnPopulateMesh and mesh modifiers), Image, RawImage, Text, VertexHelper, BaseMeshEffect.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero, uv1 = Vector4.zero,
        };
    }
}

namespace UnityEngine.UI
{
    /// <summary>Collects vertices and triangles, then writes them into a Mesh.</summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color32> m_Colors = new List<Color32>();
        private readonly List<Vector4> m_Uv0S = new List<Vector4>();
        private readonly List<Vector4> m_Uv1S = new List<Vector4>();
        private readonly List<Vector3> m_Normals = new List<Vector3>();
        private readonly List<Vector4> m_Tangents = new List<Vector4>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Positions.Count;
        public int currentIndexCount => m_Indices.Count;

        public void Clear()
        {
            m_Positions.Clear(); m_Colors.Clear(); m_Uv0S.Clear(); m_Uv1S.Clear();
            m_Normals.Clear(); m_Tangents.Clear(); m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position); m_Colors.Add(color); m_Uv0S.Add(uv0); m_Uv1S.Add(uv1);
            m_Normals.Add(normal); m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
            => AddVert(position, color, new Vector4(uv0.x, uv0.y, 0f, 0f), Vector4.zero, Vector3.back, new Vector4(1f, 0f, 0f, -1f));

        public void AddVert(UIVertex v) => AddVert(v.position, v.color, v.uv0, v.uv1, v.normal, v.tangent);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2);
        }

        /// <summary>Replaces the mesh's data with the collected vertices, colours, uvs, normals, tangents and triangles.</summary>
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            if (m_Positions.Count >= 65000)
                throw new ArgumentException("Mesh can not have more than 65000 vertices");
            int n = m_Positions.Count;
            var uv0 = new Vector2[n];
            var uv1 = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                uv0[i] = new Vector2(m_Uv0S[i].x, m_Uv0S[i].y);
                uv1[i] = new Vector2(m_Uv1S[i].x, m_Uv1S[i].y);
            }
            mesh.vertices = m_Positions.ToArray();
            mesh.colors32 = m_Colors.ToArray();
            mesh.uv = uv0;
            mesh.uv2 = uv1;
            mesh.normals = m_Normals.ToArray();
            mesh.tangents = m_Tangents.ToArray();
            mesh.triangles = m_Indices.ToArray();
            mesh.RecalculateBounds();
        }

        public void Dispose() => Clear();
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized] private Graphic m_Graphic;

        protected Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [NonSerialized] private bool m_VertsDirty = true;
        [NonSerialized] private Mesh m_Mesh;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public virtual Material material
        {
            get => m_Material;
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }

        /// <summary>
        /// Unity's Graphic returns the built-in white texture here, while this stub returns the
        /// material's main texture, or null when there is no material. Image and RawImage fall back
        /// to this value when they have no sprite or texture.
        /// </summary>
        public virtual Texture mainTexture => m_Material != null ? m_Material.mainTexture : null;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest enabled Canvas on this object or above it.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        /// <summary>Stand-in: the mesh of the last rebuild (OnPopulateMesh, then each enabled IMeshModifier); null before the first.</summary>
        public Mesh graphicMesh => m_Mesh;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }

        public virtual void SetLayoutDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        /// <summary>
        /// In this stub the flag is only read by LateUpdate, which rebuilds the mesh there. Unity
        /// has no such LateUpdate: it registers the graphic with the canvas update registry and
        /// rebuilds before the canvas renders.
        /// </summary>
        public virtual void SetVerticesDirty() => m_VertsDirty = true;

        /// <summary>
        /// The body is empty in this stub, so material and texture changes schedule nothing. Unity
        /// registers the graphic for a material rebuild.
        /// </summary>
        public virtual void SetMaterialDirty() { }

        /// <summary>Whether the pointer may hit this graphic: active and not under a group that stops raycasts.</summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
            => isActiveAndEnabled && CanvasGroup.GroupsAllow(transform, g => g.blocksRaycasts);

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }

        protected override void OnDisable()
        {
            if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            if (m_Mesh != null) Destroy(m_Mesh);
            base.OnDestroy();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (!gameObject.activeInHierarchy) return;
            SetVerticesDirty();
            if (!LayoutRebuilder.isRebuilding) SetLayoutDirty();
        }

        protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); SetAllDirty(); }

        private void LateUpdate()
        {
            if (m_VertsDirty) UpdateGeometry();
        }

        protected virtual void UpdateGeometry()
        {
            m_VertsDirty = false;
            var vh = new VertexHelper();
            // Unity clears the helper and skips OnPopulateMesh when the rect has a negative width
            // or height. This stub populates for any size.
            if (rectTransform != null) OnPopulateMesh(vh);
            foreach (var modifier in GetComponents<IMeshModifier>())
            {
                if (!(modifier is Behaviour b) || b.isActiveAndEnabled) modifier.ModifyMesh(vh);
            }
            if (m_Mesh == null) m_Mesh = new Mesh();
            // The filled mesh is only kept for graphicMesh. Unity passes it to the CanvasRenderer
            // for drawing.
            vh.FillMesh(m_Mesh);
        }

        /// <summary>Default geometry: one quad over the rect with the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            AddQuad(vh, rectTransform.rect, new Rect(0f, 0f, 1f, 1f), color);
        }

        internal static void AddQuad(VertexHelper vh, Rect r, Rect uv, Color32 c)
        {
            int start = vh.currentVertCount;
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), c, new Vector2(uv.xMin, uv.yMin));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), c, new Vector2(uv.xMin, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), c, new Vector2(uv.xMax, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), c, new Vector2(uv.xMax, uv.yMin));
            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
        /// <summary>
        /// In this stub the setter only stores the flag. Unity's setter also recalculates masking
        /// and marks the material dirty.
        /// </summary>
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); }
        }

        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : base.mainTexture;

        /// <summary>The sprite's part of its texture on the rect; with preserveAspect the quad shrinks to the sprite's ratio, placed by the pivot.</summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Only the simple image type is drawn here. Unity's Image also has sliced, tiled and
            // filled types.
            if (m_Sprite == null)
            {
                base.OnPopulateMesh(vh);
                return;
            }
            vh.Clear();
            Rect r = rectTransform.rect;
            Rect sr = m_Sprite.rect;
            if (m_PreserveAspect && sr.height > 0f && r.height > 0f)
            {
                float spriteRatio = sr.width / sr.height;
                Vector2 pivot = rectTransform.pivot;
                if (spriteRatio > r.width / r.height)
                {
                    float h = r.width / spriteRatio;
                    r.y += (r.height - h) * pivot.y;
                    r.height = h;
                }
                else
                {
                    float w = r.height * spriteRatio;
                    r.x += (r.width - w) * pivot.x;
                    r.width = w;
                }
            }
            Texture tex = m_Sprite.texture;
            Rect uv = tex != null && tex.width > 0 && tex.height > 0
                ? new Rect(sr.x / tex.width, sr.y / tex.height, sr.width / tex.width, sr.height / tex.height)
                : new Rect(0f, 0f, 1f, 1f);
            AddQuad(vh, r, uv, color);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); }
        }

        public override Texture mainTexture => m_Texture != null ? m_Texture : base.mainTexture;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            AddQuad(vh, rectTransform.rect, m_UVRect, color);
        }
    }

    /// <summary>Holds the text and its settings; glyph geometry is renderer work, so the mesh stays empty. Preferred size is estimated: a glyph is half the font size wide, a line one font size high.</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public int fontSize
        {
            get => m_FontSize;
            set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); }
        }

        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set { if (m_FontStyle == value) return; m_FontStyle = value; SetVerticesDirty(); SetLayoutDirty(); }
        }

        public TextAnchor alignment
        {
            get => m_Alignment;
            set { if (m_Alignment == value) return; m_Alignment = value; SetVerticesDirty(); }
        }

        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_Text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0) return 0f;
                int perLine = Math.Max(1, Mathf.FloorToInt(rectTransform.rect.width / (m_FontSize * 0.5f)));
                int lines = 0;
                foreach (string line in m_Text.Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
                return lines * m_FontSize;
            }
        }

        public virtual float minWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
