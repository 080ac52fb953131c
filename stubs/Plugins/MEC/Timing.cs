// Stand-in for MEC (More Effective Coroutines): float-yielding coroutines stepped once per frame by a hidden "Timing Controller" object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public class Timing : MonoBehaviour
    {
        // A yielded value is the game time (Time.time) to resume at; anything at or before now means the next frame.
        public const float WaitForOneFrame = float.NegativeInfinity;

        private class Process
        {
            public CoroutineHandle handle;
            public IEnumerator<float> routine;
            public float resumeAt;
            public Func<bool> keepWaiting;
            public int steppedFrame;
            public bool done;
        }

        private static Timing controller;
        private static int lastKey;
        // Set by WaitUntilDone during a step and taken by the stepping coroutine when it yields NaN.
        private static Func<bool> pendingWait;
        [NonSerialized] private readonly List<Process> processes = new List<Process>();
        [NonSerialized] private readonly Dictionary<CoroutineHandle, Process> running = new Dictionary<CoroutineHandle, Process>();

        private static Timing Controller
        {
            get
            {
                if (controller == null)
                {
                    var go = new GameObject("Timing Controller");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    controller = go.AddComponent<Timing>();
                }
                return controller;
            }
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            if (coroutine == null)
                return default(CoroutineHandle);
            var timing = Controller;
            var p = new Process { handle = new CoroutineHandle(++lastKey), routine = coroutine, resumeAt = float.NegativeInfinity };
            timing.processes.Add(p);
            timing.running[p.handle] = p;
            timing.Step(p);
            return p.handle;
        }

        public static CoroutineHandle CallDelayed(float delay, Action action)
        {
            return action == null ? default(CoroutineHandle) : RunCoroutine(DelayedCall(delay, action));
        }

        private static IEnumerator<float> DelayedCall(float delay, Action action)
        {
            yield return WaitForSeconds(delay);
            action();
        }

        public static float WaitForSeconds(float waitTime)
        {
            return Time.time + (float.IsNaN(waitTime) ? 0f : waitTime);
        }

        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            if (!IsRunning(otherCoroutine))
                return WaitForOneFrame;
            pendingWait = () => IsRunning(otherCoroutine);
            return float.NaN;
        }

        public static float WaitUntilDone(CustomYieldInstruction operation)
        {
            if (operation == null)
                return WaitForOneFrame;
            pendingWait = () => operation.keepWaiting;
            return float.NaN;
        }

        public static bool IsRunning(CoroutineHandle handle)
        {
            return controller != null && controller.running.ContainsKey(handle);
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            if (controller == null || !controller.running.TryGetValue(handle, out var p))
                return 0;
            controller.End(p);
            return 1;
        }

        /// <summary>
        /// Every coroutine is stepped here, once per frame in Update. Unlike MEC, this stub has no
        /// other segments such as FixedUpdate or LateUpdate, and no tags or layers, so coroutines
        /// only ever run on update timing.
        /// </summary>
        private void Update()
        {
            int frame = Time.frameCount;
            int count = processes.Count;
            for (int i = 0; i < count; i++)
            {
                var p = processes[i];
                if (p.done || p.steppedFrame == frame)
                    continue;
                if (p.routine is CancelWithRoutine cancel && !cancel.Alive)
                {
                    End(p);
                    continue;
                }
                if (p.keepWaiting != null)
                {
                    try
                    {
                        if (p.keepWaiting())
                            continue;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        End(p);
                        continue;
                    }
                    p.keepWaiting = null;
                }
                else if (p.resumeAt > Time.time)
                {
                    continue;
                }
                Step(p);
            }
            processes.RemoveAll(p => p.done);
        }

        private void Step(Process p)
        {
            var outerWait = pendingWait;
            pendingWait = null;
            p.steppedFrame = Time.frameCount;
            try
            {
                if (!p.routine.MoveNext())
                {
                    End(p);
                    return;
                }
                float next = p.routine.Current;
                p.resumeAt = float.IsNaN(next) ? float.NegativeInfinity : next;
                p.keepWaiting = float.IsNaN(next) ? pendingWait : null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                End(p);
            }
            finally
            {
                pendingWait = outerWait;
            }
        }

        private void End(Process p)
        {
            p.done = true;
            running.Remove(p.handle);
        }
    }

    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        private readonly int key;

        internal CoroutineHandle(int key)
        {
            this.key = key;
        }

        // True for every handle that Timing gave out, also after that coroutine has ended.
        public bool IsValid => key != 0;

        public bool Equals(CoroutineHandle other) => key == other.key;
        public override bool Equals(object other) => other is CoroutineHandle h && h.key == key;
        public override int GetHashCode() => key;
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.key == b.key;
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.key != b.key;
    }

    // Wraps a coroutine so it ends once the object is destroyed or inactive (checked on every step and every frame).
    internal class CancelWithRoutine : IEnumerator<float>
    {
        private readonly IEnumerator<float> inner;
        private readonly GameObject gameObject;

        public CancelWithRoutine(IEnumerator<float> inner, GameObject gameObject)
        {
            this.inner = inner;
            this.gameObject = gameObject;
        }

        public bool Alive => gameObject != null && gameObject.activeInHierarchy && (!(inner is CancelWithRoutine c) || c.Alive);
        public float Current => inner.Current;
        object System.Collections.IEnumerator.Current => inner.Current;
        public bool MoveNext() => Alive && inner.MoveNext();
        public void Reset() => inner.Reset();
        public void Dispose() => inner.Dispose();
    }
}

// As in MEC, the extension methods sit in the global namespace.
public static class MECExtensionMethods
{
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        return coroutine == null ? null : new MEC.CancelWithRoutine(coroutine, gameObject);
    }
}
