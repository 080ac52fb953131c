// Stand-in for Unity's player loop: frame stepping, message dispatch by reflection, activation/Awake deferral, destruction.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float frameTime = 1f / 60f;
        public static bool quitRequested;

        [ThreadStatic] internal static GameObject s_Constructing;
        internal static int s_DeferDepth, s_AssetDepth;
        internal static readonly List<Object> s_Pending = new List<Object>();
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Component> s_Unstarted = new List<Component>();
        static readonly List<WeakReference<Object>> s_All = new List<WeakReference<Object>>();
        static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        static readonly List<(int frame, Action action)> s_NextFrame = new List<(int, Action)>();
        static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();
        static bool s_QuitSent;

        // ---- public driving API ----
        public static void Step()
        {
            // Time is handed the fixed frameTime on every Step, whereas in Unity a frame's
            // deltaTime is measured from real elapsed time.
            Time.BeginFrame(frameTime);
            Input.BeginFrame();
            while (s_MainThread.TryDequeue(out var a)) Safe(a);
            RunNextFrameActions();
            RunStarts();
            while (Time.timeScale > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1E-5f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try { RunPhase("FixedUpdate"); Physics.SimulateTriggers(); }
                finally { Time.s_InFixed = false; }
                Coroutine.Resume(1);
            }
            RunStarts();
            RunPhase("Update");
            Coroutine.Resume(0);
            RunStarts();
            RunPhase("LateUpdate");
            Coroutine.Resume(2);
            ProcessDestroyQueue();
            SceneManager.ProcessLoads();
            if (quitRequested && !s_QuitSent) { s_QuitSent = true; SendToAll("OnApplicationQuit", null, false); }
            s_Components.RemoveAll(c => c.m_Destroyed);
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
        }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Step(); }
        public static void RunSeconds(float s) { int n = Mathf.CeilToInt(s / frameTime - 1E-3f); for (int i = 0; i < n; i++) Step(); }
        public static void RunOnMainThread(Action a) => s_MainThread.Enqueue(a);

        public static IDisposable BuildAsset()
        {
            s_AssetDepth++;
            int mark = s_Pending.Count;
            return new Scope(() => { s_AssetDepth--; FinalizePending(mark, true); });
        }
        sealed class Scope : IDisposable { Action a; public Scope(Action a) { this.a = a; } public void Dispose() { var x = a; a = null; x?.Invoke(); } }

        public static void SendApplicationPause(bool paused) => SendToAll("OnApplicationPause", paused, true);
        public static void SendApplicationFocus(bool focus) => SendToAll("OnApplicationFocus", focus, true);

        public static void Reset()
        {
            foreach (var go in s_GameObjects.ToArray()) if (!go.m_Destroyed && go.transform != null && go.transform.m_Parent == null) Safe(() => DestroyNow(go));
            lock (s_All) { foreach (var w in s_All) if (w.TryGetTarget(out var o)) o.m_Destroyed = true; s_All.Clear(); }
            s_GameObjects.Clear(); s_Components.Clear(); s_Unstarted.Clear(); s_Pending.Clear(); s_DestroyQueue.Clear(); lock (s_NextFrame) s_NextFrame.Clear();
            while (s_MainThread.TryDequeue(out _)) { }
            s_DeferDepth = 0; s_AssetDepth = 0; quitRequested = false; s_QuitSent = false;
            Coroutine.ResetAll();
            Time.ResetInternal(); Input.ResetInternal(); Application.ResetInternal(); Screen.ResetInternal();
            SceneManager.ResetInternal(); Resources.ResetInternal(); AddressableAssets.Addressables.ResetInternal(); Physics.ResetInternal();
            foreach (var a in resetActions.ToArray()) Safe(a);
        }
        internal static readonly List<Action> resetActions = new List<Action>();

        // ---- registries ----
        internal static void TrackObject(Object o)
        {
            lock (s_All)
            {
                s_All.Add(new WeakReference<Object>(o));
                if (s_All.Count % 8192 == 0) s_All.RemoveAll(w => !w.TryGetTarget(out _));
            }
        }
        internal static IEnumerable<GameObject> LiveGameObjects() { foreach (var g in s_GameObjects.ToArray()) if (!g.m_Destroyed && !g.m_IsAsset) yield return g; }
        internal static IEnumerable<Component> LiveComponents() { foreach (var c in s_Components.ToArray()) if (!c.m_Destroyed && !c.m_Pending) yield return c; }
        internal static void RegisterGameObject(GameObject go)
        {
            go.m_IsAsset = s_AssetDepth > 0;
            go.m_Scene = SceneManager.CreationScene;
            s_GameObjects.Add(go);
        }
        internal static void ComponentAdded(Component c)
        {
            var go = c.m_GameObject;
            if (go.m_IsAsset) { s_Pending.Add(c); return; }
            if (!(c is Transform)) { s_Components.Add(c); s_Unstarted.Add(c); }
            if (s_DeferDepth > 0) { c.m_Pending = true; s_Pending.Add(c); return; }
            if (go.activeInHierarchy) ActivateComponent(c);
        }
        internal static void ComponentReplaced(Component old, Component n)
        {
            int i = s_Pending.IndexOf(old);
            if (i >= 0) s_Pending[i] = n;
        }
        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            if (s_DeferDepth > 0 || s_AssetDepth > 0) { so.m_Pending = true; s_Pending.Add(so); return; }
            AwakeScriptableObject(so);
        }
        static void AwakeScriptableObject(ScriptableObject so)
        {
            if (so.m_Destroyed || so.m_Awoken) return;
            so.m_Awoken = true; Send(so, "Awake");
            if (!so.m_Destroyed) { so.m_EnabledCalled = true; Send(so, "OnEnable"); }
        }

        internal static IDisposable Defer()
        {
            s_DeferDepth++;
            int mark = s_Pending.Count;
            return new Scope(() => { s_DeferDepth--; if (s_DeferDepth == 0) FinalizePending(mark, false); });
        }
        internal static int PendingMark => s_Pending.Count;
        internal static void FinalizePending(int mark, bool normalize)
        {
            if (mark >= s_Pending.Count) return;
            var list = s_Pending.GetRange(mark, s_Pending.Count - mark);
            s_Pending.RemoveRange(mark, list.Count);
            if (normalize) foreach (var o in list) if (!o.m_Destroyed) Cloner.Normalize(o);
            if (s_AssetDepth > 0 || s_DeferDepth > 0) { s_Pending.AddRange(list); return; }
            foreach (var o in list) { if (o is Component c) c.m_Pending = false; else if (o is ScriptableObject so) so.m_Pending = false; }
            foreach (var o in list)
            {
                if (o is ScriptableObject so) AwakeScriptableObject(so);
                else if (o is Component c && !c.m_Destroyed && !c.m_GameObject.m_IsAsset && c.m_GameObject.activeInHierarchy) ActivateComponent(c);
            }
        }

        // ---- activation ----
        static void ActivateComponent(Component c)
        {
            var go = c.m_GameObject;
            if (c.m_Destroyed || c.m_Pending || go.m_IsAsset || !go.activeInHierarchy) return;
            if (!c.m_Awoken) { c.m_Awoken = true; Send(c, "Awake"); }
            if (!c.m_Destroyed && c.IsEnabledForMessages && !c.m_EnabledCalled && go.activeInHierarchy) { c.m_EnabledCalled = true; Send(c, "OnEnable"); }
        }
        internal static void ActiveChanged(GameObject go, bool now)
        {
            if (go.m_IsAsset) return;
            if (now) Activate(go); else Deactivate(go);
        }
        static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) { if (!go.activeInHierarchy) return; ActivateComponent(c); }
            foreach (var ch in go.transform.m_Children.ToArray()) if (ch.m_GameObject.m_ActiveSelf && go.activeInHierarchy) Activate(ch.m_GameObject);
        }
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_EnabledCalled) { c.m_EnabledCalled = false; Send(c, "OnDisable"); }
                if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            }
            foreach (var ch in go.transform.m_Children.ToArray()) Deactivate(ch.m_GameObject);
        }
        internal static void EnabledChanged(Behaviour b)
        {
            var go = b.m_GameObject;
            if (go == null || b.m_Destroyed || b.m_Pending || go.m_IsAsset || !b.m_Awoken) return;
            if (b.m_Enabled && !b.m_EnabledCalled && go.activeInHierarchy) { b.m_EnabledCalled = true; Send(b, "OnEnable"); }
            else if (!b.m_Enabled && b.m_EnabledCalled) { b.m_EnabledCalled = false; Send(b, "OnDisable"); }
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            s_DestroyQueue.Add((obj, Time.s_Time + t));
        }
        static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            var due = s_DestroyQueue.Where(d => d.time <= Time.s_Time + 1E-6f).ToList();
            s_DestroyQueue.RemoveAll(d => d.time <= Time.s_Time + 1E-6f);
            foreach (var d in due) DestroyNow(d.obj);
        }
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy && !go.m_IsAsset) Deactivate(go);
                    SendDestroy(go);
                    var tr = go.transform;
                    var par = tr.m_Parent;
                    if (par != null) { par.m_Children.Remove(tr); tr.m_Parent = null; }
                    MarkDestroyed(go);
                    if (par != null) SendToGameObject(par.m_GameObject, "OnTransformChildrenChanged");
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c.m_EnabledCalled) { c.m_EnabledCalled = false; Send(c, "OnDisable"); }
                    if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
                    if (c.m_Awoken && !c.m_Pending) Send(c, "OnDestroy");
                    c.m_GameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                case ScriptableObject so:
                    if (so.m_EnabledCalled) { so.m_EnabledCalled = false; Send(so, "OnDisable"); }
                    if (so.m_Awoken) Send(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }
        static void SendDestroy(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray()) if (c.m_Awoken && !c.m_Pending && !c.m_Destroyed && !go.m_IsAsset) Send(c, "OnDestroy");
            foreach (var ch in go.transform.m_Children.ToArray()) SendDestroy(ch.m_GameObject);
        }
        static void MarkDestroyed(GameObject go)
        {
            go.m_Destroyed = true;
            foreach (var c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            }
            foreach (var ch in go.transform.m_Children) MarkDestroyed(ch.m_GameObject);
        }
        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null) return;
            if (go.transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (!go.m_IsAsset) go.m_Scene = SceneManager.DontDestroyScene;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out var m)) return m;
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
                    if (m != null) break;
                }
                s_Methods[key] = m;
                return m;
            }
        }
        internal static object Send(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e, target); return null; }
        }
        internal static bool Invoke(Object target, string name, object arg, bool withArg)
        {
            var m = withArg ? FindMethod(target.GetType(), name, 1) : null;
            object[] args = null;
            if (m != null) args = new[] { arg }; else m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, target); }
            return true;
        }
        static bool Live(Component c) => !c.m_Destroyed && !c.m_Pending && c.m_Awoken && c.m_GameObject != null && !c.m_GameObject.m_IsAsset && c.IsEnabledForMessages && c.m_GameObject.activeInHierarchy;
        internal static void SendIfActive(Component c, string name) { if (Live(c)) Send(c, name); }
        internal static void SendToGameObject(GameObject go, string name) { foreach (var c in go.m_Components.ToArray()) SendIfActive(c, name); }
        internal static void SendToGameObject(GameObject go, string name, object arg) { foreach (var c in go.m_Components.ToArray()) if (Live(c)) Invoke(c, name, arg, true); }
        static void SendToAll(string name, object arg, bool withArg)
        {
            foreach (var c in s_Components.ToArray()) if (Live(c) && FindMethod(c.GetType(), name, withArg ? 1 : 0) != null) Invoke(c, name, arg, withArg);
        }
        static void DoStart(Component c)
        {
            c.m_Started = true;
            var r = Send(c, "Start");
            if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
        }
        static void RunStarts()
        {
            if (s_Unstarted.Count == 0) return;
            foreach (var c in s_Unstarted.ToArray()) if (!c.m_Started && Live(c)) DoStart(c);
            s_Unstarted.RemoveAll(c => c.m_Started || c.m_Destroyed);
        }
        static void RunPhase(string name)
        {
            foreach (var c in s_Components.ToArray())
            {
                if (!Live(c)) continue;
                var m = FindMethod(c.GetType(), name, 0);
                if (m == null) continue;
                if (!c.m_Started) { DoStart(c); if (!Live(c)) continue; }
                try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e, c); }
            }
        }
        static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        // ---- next-frame actions (async completions) ----
        internal static void NextFrame(Action a) { lock (s_NextFrame) s_NextFrame.Add((Time.frameCount, a)); }
        static void RunNextFrameActions()
        {
            List<(int frame, Action action)> due;
            lock (s_NextFrame)
            {
                due = s_NextFrame.Where(x => x.frame < Time.frameCount).ToList();
                s_NextFrame.RemoveAll(x => x.frame < Time.frameCount);
            }
            foreach (var d in due) Safe(d.action);
        }

    }
}
