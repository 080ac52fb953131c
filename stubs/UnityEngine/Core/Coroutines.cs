// Stand-in for Unity coroutines: Coroutine, YieldInstruction, WaitFor*, CustomYieldInstruction, WaitUntil/WaitWhile, AsyncOperation, ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        public bool isDone { get; private set; }
        public float progress { get; protected internal set; }
        /// <summary>
        /// Only stored in this stub; Unity uses it to order pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        protected internal void SetDone()
        {
            if (isDone) return;
            isDone = true; progress = 1f;
            var c = m_Completed; m_Completed = null;
            try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Frame, Seconds, EndOfFrame, Fixed, Async, Routine }
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        Wait m_Wait; float m_Until; int m_MinFrame; AsyncOperation m_Op; Coroutine m_Other;

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started because the routine is null!"); return null; }
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner?.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine };
            c.m_Stack.Push(routine);
            s_All.Add(c);
            c.Advance();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in s_All.ToArray()) if (c.m_Owner == (object)owner && !c.m_Done && match(c)) c.Finish();
        }
        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);
        internal static void ResetAll() { foreach (var c in s_All) c.m_Done = true; s_All.Clear(); }

        void Finish() { m_Done = true; m_Stack.Clear(); }

        void Advance()
        {
            while (!m_Done)
            {
                if (m_Owner.m_Destroyed) { Finish(); return; }
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Finish(); return; }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                m_MinFrame = Time.frameCount + 1;
                switch (y)
                {
                    case null: m_Wait = Wait.Frame; return;
                    case WaitForSeconds ws: m_Wait = Wait.Seconds; m_Until = Time.time + ws.m_Seconds; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; m_MinFrame = Time.frameCount; return;
                    case WaitForFixedUpdate _: m_Wait = Wait.Fixed; m_MinFrame = Time.frameCount; return;
                    case AsyncOperation op: m_Wait = Wait.Async; m_Op = op; return;
                    case Coroutine co: m_Wait = Wait.Routine; m_Other = co; return;
                    case IEnumerator e: m_Stack.Push(e); continue;
                    default: m_Wait = Wait.Frame; return;
                }
            }
        }

        bool Ready(int phase)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case Wait.EndOfFrame: return phase == 2;
                case Wait.Fixed: return phase == 1;
                default:
                    if (phase != 0 || Time.frameCount < m_MinFrame) return false;
                    switch (m_Wait)
                    {
                        case Wait.Seconds: return Time.time >= m_Until;
                        case Wait.Async: return m_Op == null || m_Op.isDone;
                        case Wait.Routine: return m_Other == null || m_Other.m_Done;
                        default: return true;
                    }
            }
        }

        // phase 0: after Update, 1: after each FixedUpdate, 2: end of frame
        internal static void Resume(int phase)
        {
            s_All.RemoveAll(c => c.m_Done);
            foreach (var c in s_All.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy) { c.Finish(); continue; }
                if (c.Ready(phase)) c.Advance();
            }
        }
    }
}
