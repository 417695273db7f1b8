// Stand-in for UnityEngine: the engine loop the game program drives (EngineLoop), Time, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // The frame loop. The game program calls Frame once a frame and feeds input with SetKey/SetMouse.
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        sealed class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float due, repeat;
            public bool cancelled;
        }

        internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }
        internal static void AddCoroutine(Coroutine co) { coroutines.Add(co); }

        internal static void ScheduleDestroy(Object obj, float at) { destroyQueue.Add(new KeyValuePair<Object, float>(obj, at)); }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = mb, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb)
        {
            foreach (var e in invokes)
                if (ReferenceEquals(e.target, mb)) e.cancelled = true;
            invokes.RemoveAll(e => e.cancelled);
        }

        public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }
        public static void SetMouse(Vector3 position) { Input.mousePositionRaw = position; }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabledState && mb.gameObject != null && mb.gameObject.activeInHierarchy && mb.enabled;
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NewFrame();
            behaviours.RemoveAll(b => b.destroyed);
            var list = behaviours.ToArray();

            foreach (var mb in list)
                if (Runs(mb) && !mb.started)
                {
                    mb.started = true;
                    GameObject.InvokeMessage(mb, "Start");
                }
            // FixedUpdate runs exactly once per frame here, after Start and before Update; Unity
            // runs it zero or more times per frame on a fixed step of Time.fixedDeltaTime, which
            // this loop never reads.
            foreach (var mb in list)
                if (Runs(mb) && mb.started) GameObject.InvokeMessage(mb, "FixedUpdate");
            foreach (var mb in list)
                if (Runs(mb) && mb.started) GameObject.InvokeMessage(mb, "Update");

            // invokes that are due
            foreach (var e in invokes.ToArray())
            {
                if (e.cancelled || e.due > Time.time) continue;
                if (e.target.destroyed) { e.cancelled = true; continue; }
                if (e.repeat > 0f) e.due += e.repeat;
                else e.cancelled = true;
                if (!GameObject.InvokeMessage(e.target, e.method))
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
            }
            invokes.RemoveAll(e => e.cancelled);

            // coroutines
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.startFrame != Time.frameCount) co.Step();
            coroutines.RemoveAll(c => c.done);

            foreach (var mb in list)
                if (Runs(mb) && mb.started) GameObject.InvokeMessage(mb, "LateUpdate");

            // the canvas update: graphics marked dirty rebuild their meshes
            UI.Graphic.RebuildDirty();

            // destruction at the end of the frame
            var due = destroyQueue.FindAll(p => p.Value <= Time.time);
            destroyQueue.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due)
                if (!p.Key.destroyed) p.Key.DestroyNow();
            Object.all.RemoveAll(o => o.destroyed);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            if (dt < 0f) dt = 0f;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // realtimeSinceStartup grows by the fed step, not by wall-clock time as in Unity, so
            // WaitForSecondsRealtime also counts simulated time.
            realtimeSinceStartup += dt;
            // The frame's step is taken as given (Unity would cap it), so the game program controls time exactly.
            deltaTime = dt * timeScale;
            time += deltaTime;
            // fixedTime simply equals time here; in Unity it advances in fixedDeltaTime steps.
            fixedTime = time;
            frameCount++;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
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
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    // A running coroutine: a stack of enumerators, stepped once a frame after Update.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal string methodName;
        internal bool done;
        internal int startFrame;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float waitUntil = -1f;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            startFrame = Time.frameCount;
        }

        internal void Stop() { done = true; stack.Clear(); }

        internal void Step()
        {
            if (done) return;
            if (owner.destroyed) { Stop(); return; }
            if (waitUntil >= 0f)
            {
                if (Time.time < waitUntil) return;
                waitUntil = -1f;
            }
            if (waitFor != null)
            {
                if (!waitFor.done) return;
                waitFor = null;
            }
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Finish();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object y = top is CustomYieldInstruction ? null : top.Current;
                if (y is WaitForSeconds ws)
                {
                    waitUntil = Time.time + ws.m_Seconds;
                    return;
                }
                if (y is Coroutine other)
                {
                    if (!other.done) { waitFor = other; return; }
                    continue;
                }
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                return; // null, WaitForEndOfFrame, WaitForFixedUpdate, anything else: the next frame
            }
            Finish();
        }

        void Finish()
        {
            done = true;
            stack.Clear();
            owner.coroutines.Remove(this);
        }
    }
}
