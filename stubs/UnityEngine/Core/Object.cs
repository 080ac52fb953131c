// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, TextAsset: real object model, destroyed == null, components, activation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum Space { World, Self }

    public class Object
    {
        static int s_NextId;
        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name = "";
        [NonSerialized] HideFlags m_HideFlags;

        public Object() { AssignId(); }
        internal void AssignId()
        {
            m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
            m_Name = "";
            EngineLoop.TrackObject(this);
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string v) { m_Name = v ?? ""; }
        public HideFlags hideFlags { get => m_HideFlags; set => m_HideFlags = value; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, o);
        }
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool an = (object)a == null || a.m_Destroyed, bn = (object)b == null || b.m_Destroyed;
            if (an && bn) return true;
            if (an || bn) return false;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        public static void Destroy(Object obj) => EngineLoop.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => EngineLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, so assets are destroyed
        /// either way, unlike Unity, which refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => EngineLoop.DontDestroyOnLoad(target);

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in EngineLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) list.Add(g);
                foreach (var c in go.m_Components) if (!c.m_Destroyed && c is T t && (!(c is Behaviour b) || b.enabled)) list.Add(t);
            }
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal SceneData m_Scene;
        [NonSerialized] internal int m_Layer;
        [NonSerialized] internal string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, (Type[])null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            EngineLoop.RegisterGameObject(this);
            EngineLoop.ComponentAdded(AddComponentInternal(typeof(Transform)));
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_Components.Count > 0 ? m_Components[0] as Transform : null;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here without a check, unlike Unity, which accepts only layers 0 to 31
        /// and reports an error for other values.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, and null becomes "Untagged", unlike Unity,
        /// which throws when the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false here,
        /// unlike Unity, which reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string t) => m_Tag == t;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (var t = transform; (object)t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public bool isStatic { get; set; }
        public Scene scene { get { var r = transform?.root?.m_GameObject; return r == null || r.m_IsAsset || r.m_Scene == null ? default : new Scene(r.m_Scene); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                var cur = transform;
                if (componentType.IsInstanceOfType(cur)) return cur;
                return Transform.Replace(cur, componentType);
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = AddComponentInternal(componentType);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        internal Component AddComponentInternal(Type t)
        {
            var prev = EngineLoop.s_Constructing;
            EngineLoop.s_Constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { EngineLoop.s_Constructing = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Transform tr && m_Components.Count == 1) tr.OnCreated();
            return c;
        }

        public T GetComponent<T>() { foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => (Component)GetComponentsInChildrenOf(t, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildrenOf(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        internal IEnumerable<object> GetComponentsInChildrenOf(Type t, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in m_Components.ToArray()) if (!c.m_Destroyed && t.IsInstanceOfType(c)) yield return c;
            foreach (var ch in transform.m_Children.ToArray())
            {
                if (!includeInactive && !ch.m_GameObject.m_ActiveSelf) continue;
                foreach (var c in ch.m_GameObject.GetComponentsInChildrenOf(t, includeInactive)) yield return c;
            }
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) list.AddRange(t.m_GameObject.GetComponents<T>());
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken, m_Started, m_EnabledCalled, m_Pending;

        public Component() { m_GameObject = EngineLoop.s_Constructing; }
        internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
        internal override void SetName(string v) { if (m_GameObject != null) m_GameObject.name = v; else base.SetName(v); }
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.CompareTag(t);
        internal virtual bool IsEnabledForMessages => true;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; EngineLoop.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => m_Enabled && m_EnabledCalled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
        internal override bool IsEnabledForMessages => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutine.Stop(this, c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) => Coroutine.Stop(this, c => c == routine);
        public void StopAllCoroutines() => Coroutine.Stop(this, c => true);
    }

    public class ScriptableObject : Object
    {
        [NonSerialized] internal bool m_Awoken, m_EnabledCalled, m_Pending;
        public ScriptableObject() { }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so;
            try { so = (ScriptableObject)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            so.name = "";
            EngineLoop.ScriptableObjectCreated(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;
        string m_Text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = System.Text.Encoding.UTF8.GetBytes(m_Text); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; m_Text = System.Text.Encoding.UTF8.GetString(m_Bytes); }
        public string text => m_Text;
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }
}

namespace UnityEngine
{
    public class UnityException : System.Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, System.Exception inner) : base(message, inner) { }
    }
    public class MissingReferenceException : System.Exception { public MissingReferenceException() { } public MissingReferenceException(string message) : base(message) { } }
    public class MissingComponentException : System.Exception { public MissingComponentException() { } public MissingComponentException(string message) : base(message) { } }
    public class UnassignedReferenceException : System.Exception { public UnassignedReferenceException() { } public UnassignedReferenceException(string message) : base(message) { } }
}
