// Stand-in for Unity's Instantiate and serialization rules: clones hierarchies and objects, copies serialized fields, remaps inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nested serialized classes, arrays and lists are copied only down to 7 levels here
        /// (deeper ones become empty or null), while Unity's serializer stops at 10 levels.
        /// </summary>
        const int MaxDepth = 7;

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component)) return CloneObject(original, map);
            var srcGo = original as GameObject ?? ((Component)original).m_GameObject;
            using (EngineLoop.Defer())
            {
                var clone = CloneTree(srcGo, map, null);
                foreach (var kv in map)
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map);
                clone.name = srcGo.name + "(Clone)";
                var ct = clone.transform; var st = srcGo.transform;
                if (parent != null)
                {
                    if (pos.HasValue) { ct.SetParent(parent, false); ct.position = pos.Value; ct.rotation = rot.Value; }
                    else if (worldStays) { ct.position = st.position; ct.rotation = st.rotation; ct.localScale = st.lossyScale; ct.SetParent(parent, true); }
                    else ct.SetParent(parent, false);
                }
                else if (pos.HasValue) { ct.position = pos.Value; ct.rotation = rot.Value; }
                else { ct.position = st.position; ct.rotation = st.rotation; }
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, Transform parentClone)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf; go.m_Layer = src.m_Layer; go.m_Tag = src.m_Tag; go.hideFlags = src.hideFlags; go.isStatic = src.isStatic;
            map[src] = go;
            var st = src.transform;
            var ct = st is RectTransform ? Transform.Replace(go.transform, typeof(RectTransform)) : go.transform;
            map[st] = ct;
            ct.m_LocalPosition = st.m_LocalPosition; ct.m_LocalRotation = st.m_LocalRotation; ct.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && ct is RectTransform cr)
            {
                cr.m_AnchorMin = sr.m_AnchorMin; cr.m_AnchorMax = sr.m_AnchorMax; cr.m_AnchoredPosition = sr.m_AnchoredPosition; cr.m_SizeDelta = sr.m_SizeDelta; cr.m_Pivot = sr.m_Pivot;
            }
            if (parentClone != null) { ct.m_Parent = parentClone; parentClone.m_Children.Add(ct); }
            if (ct is RectTransform rt) rt.OnCreated();
            foreach (var sc in src.m_Components.ToArray())
            {
                if (sc is Transform || sc.m_Destroyed) continue;
                var cc = go.AddComponentInternal(sc.GetType());
                if (sc is Behaviour sb) ((Behaviour)cc).m_Enabled = sb.m_Enabled;
                map[sc] = cc;
                EngineLoop.ComponentAdded(cc);
            }
            foreach (var ch in st.m_Children.ToArray()) CloneTree(ch.m_GameObject, map, ct);
            return go;
        }

        static Object CloneObject(Object original, Dictionary<Object, Object> map)
        {
            var t = original.GetType();
            Object clone;
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                clone = (Object)Activator.CreateInstance(t, true);
            else { clone = (Object)RuntimeHelpers.GetUninitializedObject(t); clone.AssignId(); }
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject so) EngineLoop.ScriptableObjectCreated(so);
            return clone;
        }

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject) || t == typeof(GameObject);
        internal static bool IsStandIn(Type t) { var n = t.Assembly.GetName().Name; return n == "UnityEngine" || n == "Plugins"; }

        static bool IsSerializedField(FieldInfo f, bool standIn)
        {
            if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (standIn) return true;
            if (f.IsInitOnly) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsValueType) return !t.IsGenericType || t.IsDefined(typeof(SerializableAttribute), false);
            return IsSerializableClass(t);
        }
        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");
        static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && !IsSystem(t) && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t);

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                bool standIn = IsStandIn(t);
                foreach (var f in t.GetFields(Fields))
                {
                    if (!IsSerializedField(f, standIn)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, standIn, depth));
                }
            }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, bool standIn, int depth)
        {
            if (v == null) return standIn ? null : DefaultFor(declared, depth);
            var t = v.GetType();
            if (v is Object o) return map != null && map.TryGetValue(o, out var c) ? c : o;
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Delegate) return null;
            if (v is Array arr)
            {
                var et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || (et.IsValueType && IsStandIn(et)) || et == typeof(string)) return arr.Clone();
                if (depth >= MaxDepth) return Array.CreateInstance(et, 0);
                var na = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), et, map, standIn, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                if (depth >= MaxDepth) return nl;
                foreach (var x in (IList)v) nl.Add(CopyValue(x, et, map, standIn, depth + 1));
                return nl;
            }
            if (t.IsValueType)
            {
                if (IsStandIn(t) || IsSystem(t)) return v;
                if (depth >= MaxDepth) return v;
                object boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, boxed, map, depth + 1);
                return boxed;
            }
            if (standIn && v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry de in dict) nd[de.Key] = CopyValue(de.Value, typeof(object), map, true, depth + 1);
                return nd;
            }
            if (IsSerializableClass(t))
            {
                if (depth >= MaxDepth) return null;
                // The copy is built from the value's runtime type, so a subclass instance held in
                // a field stays a subclass; Unity serializes plain [Serializable] fields by their
                // declared type and would lose the subclass data.
                var n = New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return standIn ? v : null;
        }

        static object New(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // Unity's deserializer never leaves serialized strings, arrays, lists or [Serializable] classes null.
        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (depth >= MaxDepth || typeof(Object).IsAssignableFrom(t)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (IsSerializableClass(t))
            {
                var n = New(t);
                Normalize(n, depth + 1);
                return n;
            }
            return null;
        }

        internal static void Normalize(object o, int depth = 0)
        {
            for (var t = o.GetType(); t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
            {
                if (IsStandIn(t)) continue;
                foreach (var f in t.GetFields(Fields))
                {
                    if (!IsSerializedField(f, false)) continue;
                    var v = f.GetValue(o);
                    if (v == null) { var d = DefaultFor(f.FieldType, depth); if (d != null) f.SetValue(o, d); }
                    else if (depth < MaxDepth && !(v is Object) && v.GetType().IsClass && !(v is string) && !(v is IList) && IsSerializableClass(v.GetType())) Normalize(v, depth + 1);
                }
            }
        }
    }
}
