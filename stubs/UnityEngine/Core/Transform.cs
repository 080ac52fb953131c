// Stand-in for UnityEngine.Transform and RectTransform: real parent/child hierarchy, local/world position, rotation, scale and UI rect math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Vector3 m_LocalPosition;
        [NonSerialized] internal Quaternion m_LocalRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> m_Children = new List<Transform>();

        protected Transform() { }
        internal virtual void OnCreated() { }

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d.sqrMagnitude > 1E-12f) rotation = Quaternion.LookRotation(d, worldUp); }

        // hierarchy
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (var t = p; t != null; t = t.m_Parent) if (t == this) { Debug.LogError("Transform.SetParent(): cannot parent an object to its own child."); return; }
            var go = m_GameObject;
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            var oldRoot = root.m_GameObject;
            var oldParent = m_Parent;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) { p.m_Children.Add(this); if (p.m_GameObject.m_IsAsset) MarkAsset(this); }
            else go.m_Scene = oldRoot.m_Scene;
            if (worldPositionStays)
            {
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
                position = wp;
            }
           
            bool now = go.activeInHierarchy;
            if (was != now) EngineLoop.ActiveChanged(go, now);
            ParentChanged();
            if (oldParent != null) EngineLoop.SendToGameObject(oldParent.m_GameObject, "OnTransformChildrenChanged");
            if (p != null) EngineLoop.SendToGameObject(p.m_GameObject, "OnTransformChildrenChanged");
        }
        static void MarkAsset(Transform t) { t.m_GameObject.m_IsAsset = true; foreach (var c in t.m_Children) MarkAsset(c); }
        internal virtual void ParentChanged()
        {
            foreach (var c in m_GameObject.m_Components.ToArray()) EngineLoop.SendIfActive(c, "OnTransformParentChanged");
            foreach (var ch in m_Children.ToArray()) ch.ParentChanged();
        }
        public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null, true); }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.m_Children) if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }
        public int GetSiblingIndex() => m_Parent == null ? RootIndex() : m_Parent.m_Children.IndexOf(this);
        int RootIndex() { int i = 0; foreach (var g in EngineLoop.LiveGameObjects()) { if (g.transform == this) return i; if (g.transform.m_Parent == null && g.m_Scene == m_GameObject.m_Scene) i++; } return 0; }
        /// <summary>
        /// On a root object this does nothing, unlike Unity, where it reorders the root objects of
        /// the scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            var l = m_Parent.m_Children; l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
            EngineLoop.SendToGameObject(m_Parent.m_GameObject, "OnTransformChildrenChanged");
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// Iteration runs over a copy of the child list taken at the call, so reparenting children
        /// inside a foreach visits every one. In Unity the enumeration is live, and the same loop
        /// skips children.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        internal static Transform Replace(Transform old, Type newType)
        {
            var go = old.m_GameObject;
            var prev = EngineLoop.s_Constructing;
            EngineLoop.s_Constructing = go;
            Transform n;
            try { n = (Transform)Activator.CreateInstance(newType, true); } finally { EngineLoop.s_Constructing = prev; }
            n.m_GameObject = go;
            var lp = old.localPosition;
            n.m_LocalRotation = old.m_LocalRotation; n.m_LocalScale = old.m_LocalScale;
            n.m_Parent = old.m_Parent; n.m_Children = old.m_Children;
            foreach (var c in n.m_Children) c.m_Parent = n;
            if (n.m_Parent != null) n.m_Parent.m_Children[n.m_Parent.m_Children.IndexOf(old)] = n;
            go.m_Components[go.m_Components.IndexOf(old)] = n;
            n.m_Awoken = old.m_Awoken; n.m_Pending = old.m_Pending;
            n.OnCreated();
            n.localPosition = lp;
            old.m_Children = new List<Transform>(); old.m_Parent = null; old.m_Destroyed = true;
            EngineLoop.ComponentReplaced(old, n);
            return n;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }
        [NonSerialized] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] Vector2 m_LastSize;

        RectTransform() { }
        internal override void OnCreated() { m_LastSize = rect.size; }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : default;
        Vector2 AnchorRef
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), pr.y + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }
        internal override Vector3 GetLocalPosition() { var a = AnchorRef + m_AnchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
        internal override void SetLocalPosition(Vector3 v) { m_AnchoredPosition = new Vector2(v.x, v.y) - AnchorRef; m_LocalPosition = new Vector3(0, 0, v.z); }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; CheckSize(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; CheckSize(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector3 anchoredPosition3D { get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalPosition.z = value.z; } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; CheckSize(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; CheckSize(); } }
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set { var o = value - offsetMin; m_SizeDelta -= o; m_AnchoredPosition += Vector2.Scale(o, Vector2.one - m_Pivot); CheckSize(); }
        }
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set { var o = value - offsetMax; m_SizeDelta += o; m_AnchoredPosition += Vector2.Scale(o, m_Pivot); CheckSize(); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var pr = ParentRect;
            var sd = m_SizeDelta; sd[i] = size - pr.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        internal void CheckSize()
        {
            var s = rect.size;
            if (s == m_LastSize) return;
            m_LastSize = s;
            if (m_GameObject != null) EngineLoop.SendToGameObject(m_GameObject, "OnRectTransformDimensionsChange");
            foreach (var c in m_Children) if (c is RectTransform rt) rt.CheckSize();
        }
        internal override void ParentChanged() { CheckSize(); base.ParentChanged(); }
    }
}
