// Stand-in for the Unity engine (UnityEngine): the frame loop. One step runs Start once per new script,
// Update, Invoke/InvokeRepeating, coroutines, LateUpdate, end-of-frame coroutines and pending destroys,
// then advances Time. FixedUpdate runs once a frame, before Update. Work that arrives on other threads is posted and run inside the next frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool done;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Game time here advances by this fixed 1/30 second every frame, however much real time
        /// passes; in Unity, deltaTime is the measured time of the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = FrameLoop.FrameSeconds;
        public static int frameCount { get; internal set; }
    }

    /// <summary>The host's frame loop: Step runs one frame; RunFor and RunUntil run many.</summary>
    public static class FrameLoop
    {
        public const float FrameSeconds = 1f / 30f;

        private static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        private static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static int pendingOperations;

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The player quits (Application.Quit or the host's quit): OnApplicationQuit to the active scripts.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            foreach (MonoBehaviour mb in scripts.ToArray()) if (Runs(mb)) Lifecycle.Invoke(mb, "OnApplicationQuit", null, false);
        }

        /// <summary>Hands work from another thread to the loop: it runs at the start of the next frame.</summary>
        public static void Post(Action action) { posted.Enqueue(action); }

        private static readonly AutoResetEvent operationEnded = new AutoResetEvent(false);
        internal static void OperationStarted() { Interlocked.Increment(ref pendingOperations); }
        internal static void OperationEnded() { Interlocked.Decrement(ref pendingOperations); operationEnded.Set(); }

        /// <summary>Destroys the scene and forgets every script, timer and coroutine (a new start).</summary>
        public static void Reset()
        {
            Scene.Clear();
            scripts.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear();
            while (posted.TryDequeue(out _)) { }
            QuitRequested = false;
        }

        internal static void Register(MonoBehaviour mb) { if (!scripts.Contains(mb)) scripts.Add(mb); }

        private static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy; }

        public static void Step()
        {
            // While replies are on their way, a frame lasts as long in real time as in game time (or until one arrives).
            if (Volatile.Read(ref pendingOperations) > 0) operationEnded.WaitOne((int)(FrameSeconds * 1000));
            while (posted.TryDequeue(out Action action))
            {
                try { action(); } catch (Exception e) { Debug.LogException(e); }
            }
            scripts.RemoveAll(s => s.destroyed);
            foreach (MonoBehaviour mb in scripts.ToArray())
            {
                if (mb.started || !Runs(mb)) continue;
                mb.started = true;
                Lifecycle.Invoke(mb, "Start", null, false);
            }
            // Unity instead runs FixedUpdate on its own fixed timestep, so zero or several times
            // in one frame.
            foreach (MonoBehaviour mb in scripts.ToArray()) if (mb.started && Runs(mb)) Lifecycle.Invoke(mb, "FixedUpdate", null, false);
            foreach (MonoBehaviour mb in scripts.ToArray()) if (mb.started && Runs(mb)) Lifecycle.Invoke(mb, "Update", null, false);
            RunInvokes();
            foreach (Coroutine co in coroutines.ToArray()) if (!co.done && Ready(co, false)) Advance(co);
            foreach (MonoBehaviour mb in scripts.ToArray()) if (mb.started && Runs(mb)) Lifecycle.Invoke(mb, "LateUpdate", null, false);
            foreach (Coroutine co in coroutines.ToArray()) if (!co.done && co.waitingFor is WaitForEndOfFrame) Advance(co);
            coroutines.RemoveAll(c => c.done);
            foreach (var d in destroys.ToArray())
            {
                if (d.at > Time.time) continue;
                destroys.Remove(d);
                d.obj.DestroyNow();
            }
            Time.deltaTime = FrameSeconds;
            Time.time += FrameSeconds;
            Time.frameCount++;
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !QuitRequested) Step();
        }

        /// <summary>Runs frames until the condition holds or the game time runs out; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || QuitRequested) return condition();
                Step();
            }
            return true;
        }

        internal static void ScheduleDestroy(Object obj, float delay) { destroys.Add((obj, Time.time + delay)); }

        private static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.owner.destroyed) continue;
                if (inv.repeat >= 0f) invokes.Add((inv.owner, inv.method, inv.at + Math.Max(inv.repeat, FrameSeconds), inv.repeat));
                if (Runs(inv.owner) || inv.repeat < 0f) Lifecycle.Invoke(inv.owner, inv.method, null, false);
            }
        }
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) { invokes.Add((owner, method, Time.time + time, repeat)); }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method)); }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            if (routine == null) { co.done = true; return co; }
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner && (methodName == null || co.methodName == methodName)) co.done = true;
        }
        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner && (co == routine || co.routine == routine)) co.done = true;
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.waitingFor)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= co.resumeAt;
                case WaitForEndOfFrame _: return endOfFrame;
                case Coroutine other: return other.done;
                case WWW www: return www.isDone;
                case AsyncOperation op: return op.isDone;
                // WaitForFixedUpdate lands here, so its coroutine resumes in the next frame's
                // coroutine pass after Update, not right after FixedUpdate as in Unity.
                default: return true;
            }
        }

        /// <summary>Runs a coroutine to its next yield; a yielded IEnumerator runs nested, as Unity does.</summary>
        private static void Advance(Coroutine co)
        {
            co.waitingFor = null;
            while (!co.done && co.stack.Count > 0)
            {
                // Only a destroyed owner ends a coroutine here; Unity also stops every coroutine
                // of a script whose game object is deactivated.
                if (co.owner.destroyed) { co.done = true; return; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                co.waitingFor = current;
                return;
            }
            co.done = true;
        }
    }
}
