// Stand-in for UnityEngine.SceneManagement (scenes built in code by registered builders), Resources and Addressables (assets registered by key).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int s_Next;
        public readonly int handle = ++s_Next;
        public string name, path;
        public int buildIndex = -1;
        public bool loaded;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        public static void Register(string path, Object asset) { s_Assets[path] = asset; }
        internal static void ResetInternal() => s_Assets.Clear();

        static Object Find(string path, Type type)
        {
            if (path == null || !s_Assets.TryGetValue(path, out var a) || a == null) return null;
            if (type.IsInstanceOfType(a)) return a;
            if (a is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }
        public static Object Load(string path) => Find(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Find(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => (T)Find(path, typeof(T));
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest();
            EngineLoop.NextFrame(() => { r.m_Asset = Find(path, type); r.SetDone(); });
            return r;
        }
        /// <summary>
        /// This frees nothing and only completes on the next frame. Unity's call actually unloads
        /// assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); EngineLoop.NextFrame(() => op.SetDone()); return op; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;
        internal Scene(SceneData d) { m_Data = d; }
        public int handle => m_Data?.handle ?? 0;
        public string name => m_Data?.name;
        public string path => m_Data?.path;
        public int buildIndex => m_Data?.buildIndex ?? -1;
        public bool isLoaded => m_Data != null && m_Data.loaded;
        public bool isDirty => false;
        public bool IsValid() => m_Data != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var d = m_Data;
            return d == null ? new GameObject[0] : EngineLoop.LiveGameObjects().Where(g => g.transform.m_Parent == null && g.m_Scene == d).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Data == b.m_Data;
        public static bool operator !=(Scene a, Scene b) => a.m_Data != b.m_Data;
        public bool Equals(Scene o) => m_Data == o.m_Data;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        sealed class Pending { public string name; public LoadSceneMode mode; public AsyncOperation op; public int frame; }
        static readonly List<(string name, Action build)> s_Registered = new List<(string, Action)>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<Pending> s_Pending = new List<Pending>();
        static SceneData s_Active = NewInitial(), s_Building, s_Ddol = new SceneData { name = "DontDestroyOnLoad", loaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneData NewInitial() { var d = new SceneData { name = "", path = "", loaded = true }; s_Loaded.Add(d); return d; }
        internal static SceneData CreationScene => s_Building ?? s_Active;
        internal static SceneData DontDestroyScene => s_Ddol;
        internal static bool IsRegistered(string name) => IndexOf(name) >= 0;
        static int IndexOf(string name) => s_Registered.FindIndex(r => r.name == name || r.name.EndsWith("/" + name) || "Assets/" + r.name + ".unity" == name);

        /// <summary>
        /// Scenes exist only through a builder delegate that DoLoad runs, and registration order
        /// gives the build index. Unity loads scene files listed in the build settings.
        /// </summary>
        public static void RegisterScene(string name, Action build)
        {
            int i = s_Registered.FindIndex(r => r.name == name);
            if (i >= 0) s_Registered[i] = (name, build); else s_Registered.Add((name, build));
        }

        public static int sceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => s_Registered.Count;
        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index]);
        public static Scene GetActiveScene() => new Scene(s_Active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(NameAt(sceneBuildIndex), mode, null);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameAt(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameAt(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { var op = new AsyncOperation(); return Queue(sceneName, mode, op) ? op : null; }
        static string NameAt(int i) => i >= 0 && i < s_Registered.Count ? s_Registered[i].name : "#" + i;

        static bool Queue(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (name == null || IndexOf(name) < 0)
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return false;
            }
            s_Pending.Add(new Pending { name = name, mode = mode, op = op, frame = Time.frameCount });
            return true;
        }

        /// <summary>
        /// Roots are destroyed at once. No sceneUnloaded event is raised, because this SceneManager
        /// has none, whereas Unity's fires one for each unloaded scene.
        /// </summary>
        static void Unload(SceneData d)
        {
            foreach (var go in new Scene(d).GetRootGameObjects()) EngineLoop.DestroyNow(go);
            d.loaded = false; s_Loaded.Remove(d);
        }

        internal static void ProcessLoads()
        {
            int n = s_Pending.Count;
            while (n-- > 0 && s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                if (p.op != null)
                {
                    if (p.frame >= Time.frameCount) return;
                    if (!p.op.allowSceneActivation) { p.op.progress = 0.9f; return; }
                }
                s_Pending.RemoveAt(0);
                DoLoad(p);
            }
        }

        static void DoLoad(Pending p)
        {
            int idx = IndexOf(p.name);
            var reg = s_Registered[idx];
            var old = s_Active;
            if (p.mode == LoadSceneMode.Single) foreach (var s in s_Loaded.ToArray()) Unload(s);
            var d = new SceneData { name = reg.name.Contains("/") ? reg.name.Substring(reg.name.LastIndexOf('/') + 1) : reg.name, path = "Assets/" + reg.name + ".unity", buildIndex = idx, loaded = true };
            s_Loaded.Add(d);
            if (p.mode == LoadSceneMode.Single) s_Active = d;
            Debug.s_MainThread = Environment.CurrentManagedThreadId;
            var prevBuild = s_Building;
            s_Building = d;
            int mark = EngineLoop.PendingMark;
            EngineLoop.s_DeferDepth++;
            try { reg.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineLoop.s_DeferDepth--; s_Building = prevBuild; }
            if (EngineLoop.s_DeferDepth == 0) EngineLoop.FinalizePending(mark, true);
            Time.LevelLoaded();
            try { sceneLoaded?.Invoke(new Scene(d), p.mode); } catch (Exception e) { Debug.LogException(e); }
            try { if (p.mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(new Scene(old), new Scene(d)); } catch (Exception e) { Debug.LogException(e); }
            p.op?.SetDone();
        }

        internal static void ResetInternal()
        {
            s_Registered.Clear(); s_Loaded.Clear(); s_Pending.Clear();
            sceneLoaded = null; activeSceneChanged = null;
            s_Building = null; s_Active = NewInitial();
            s_Ddol = new SceneData { name = "DontDestroyOnLoad", loaded = true };
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class AsyncOp<T>
    {
        public T result; public AsyncOperationStatus status; public bool done; public Exception exception;
        public Action<AsyncOperationHandle<T>> completed;
        public void Complete(T r, Exception e)
        {
            result = r; exception = e; status = e == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed; done = true;
            var c = completed; completed = null;
            try { c?.Invoke(new AsyncOperationHandle<T>(this)); } catch (Exception x) { Debug.LogException(x); }
        }
    }

    public struct AsyncOperationHandle<TObject> : System.Collections.IEnumerator
    {
        internal readonly AsyncOp<TObject> m_Op;
        internal AsyncOperationHandle(AsyncOp<TObject> op) { m_Op = op; }
        public bool IsDone => m_Op != null && m_Op.done;
        public TObject Result => m_Op != null ? m_Op.result : default;
        public AsyncOperationStatus Status => m_Op?.status ?? AsyncOperationStatus.None;
        public Exception OperationException => m_Op?.exception;
        public bool IsValid() => m_Op != null;
        public object Current => null;
        public bool MoveNext() => !IsDone;
        public void Reset() { }
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (m_Op.done) value?.Invoke(this); else m_Op.completed += value; }
            remove { m_Op.completed -= value; }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Object> s_Keys = new Dictionary<string, Object>();
        public static void Register(string key, GameObject prefab) { s_Keys[key] = prefab; }
        internal static void ResetInternal() => s_Keys.Clear();

        static Object Lookup(object key) => key != null && s_Keys.TryGetValue(key.ToString(), out var o) ? o : null;

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var op = new AsyncOp<GameObject>();
            EngineLoop.NextFrame(() =>
            {
                var prefab = Lookup(key) as GameObject;
                // The failure carries a plain Exception whose message names InvalidKeyException. A
                // handler that checks for the Addressables InvalidKeyException type will not match
                // it here.
                if (prefab == null) { var e = new Exception($"InvalidKeyException: No Location found for Key={key}"); Debug.LogException(e); op.Complete(null, e); return; }
                op.Complete(parent != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : Object.Instantiate(prefab), null);
            });
            return new AsyncOperationHandle<GameObject>(op);
        }
        /// <summary>
        /// This destroys any non-null GameObject and reports true. Addressables instead returns
        /// false for an instance it did not create and leaves that instance alone.
        /// </summary>
        public static bool ReleaseInstance(GameObject instance) { if (instance == null) return false; Object.Destroy(instance); return true; }
    }
}
