// Stand-in for the Unity engine's player loop, Time, Application, Debug and coroutines. The loop
// is the stand-in's own entry for the example and the tests: Engine.Step() runs one frame,
// Engine.Run(seconds) runs frames for that much game time. Time is simulated, so a minute of game
// time runs in a moment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => Engine.inFixed ? Engine.fixedTime : Engine.time;
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : Engine.FrameDelta;
        public static float fixedDeltaTime = 0.02f;
        public static float fixedTime => Engine.fixedTime;
        public static float unscaledTime => Engine.time;
        /// <summary>
        /// Both give the simulated game time in this stub, so they advance with Step and not with
        /// the wall clock, unlike Unity, where realtimeSinceStartup is real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => Engine.time;
    }

    public static class Application
    {
        public static event Action quitting;
        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object m) => Console.WriteLine(m);
        public static void LogError(object m) => Console.WriteLine("Error: " + m);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForSecondsRealtime : YieldInstruction { internal float seconds; public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; } }
    public class WaitForFixedUpdate : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waiting;
        internal float until;
        internal bool done;
    }

    public static class Engine
    {
        internal static float time, fixedTime;
        internal static bool inFixed;
        public const float FrameDelta = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Component> awoken = new HashSet<Component>(), started = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject g) => objects.Add(g);

        internal static IEnumerable<T> Live<T>() where T : Object =>
            typeof(T) == typeof(GameObject) ? objects.Where(g => g).Cast<T>()
            : objects.Where(g => g).SelectMany(g => g.components).Where(c => c && c is T).Cast<T>();

        // A script's own message method (Awake, Update...), private or public, on its class or a base class.
        static MethodInfo Message(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var b = t; m == null && b != null && b != typeof(MonoBehaviour); b = b.BaseType)
                m = b.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(t, name)] = m;
        }

        internal static void Send(Component c, string name)
        {
            if (!(c is MonoBehaviour)) return;
            var m = Message(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Activated(GameObject g)
        {
            foreach (var t in g.transform.SelfAndDescendants(false))
                foreach (var c in t.gameObject.components.ToList()) Activated(c);
        }

        internal static void Activated(Component c)
        {
            if (!c || !c.gameObject.activeInHierarchy) return;
            if (awoken.Add(c)) Send(c, "Awake");
            if (c && c is Behaviour b && b.enabled) Send(c, "OnEnable");
        }

        internal static void Deactivated(GameObject g)
        {
            foreach (var t in g.transform.SelfAndDescendants(true))
                foreach (var c in t.gameObject.components.ToList())
                    if (awoken.Contains(c) && c is Behaviour b && b.enabled) Send(c, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) Activated(b);
            else if (awoken.Contains(b)) Send(b, "OnDisable");
        }

        static List<Behaviour> Running() =>
            objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b && b.enabled).Cast<Behaviour>().ToList();

        public static void Step()
        {
            time += FrameDelta;
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-6f)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixed = true;
                foreach (var b in Running())
                {
                    if (!b || !b.isActiveAndEnabled) continue;
                    if (started.Add(b)) Send(b, "Start");
                    Send(b, "FixedUpdate");
                }
                Resume(c => c.waiting is WaitForFixedUpdate);
                inFixed = false;
            }
            foreach (var b in Running())
            {
                if (!b || !b.isActiveAndEnabled) continue;
                if (started.Add(b)) Send(b, "Start");
                Send(b, "Update");
            }
            // A coroutine that yields a Coroutine matches neither Resume call, so it is never
            // advanced again in this stub, unlike Unity, where yielding a Coroutine waits for that
            // one to finish.
            Resume(c => (c.waiting == null || c.waiting is WaitForSeconds || c.waiting is WaitForSecondsRealtime) && time >= c.until);
            foreach (var b in Running()) if (b && b.isActiveAndEnabled) Send(b, "LateUpdate");
            foreach (var o in toDestroy.ToList()) DestroyNow(o);
            toDestroy.Clear();
        }

        public static void Run(float seconds)
        {
            float end = time + seconds;
            while (time < end - 1e-6f) Step();
        }

        // Runs frames until the condition holds, at most for the given game time; true if it held.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            float end = time + seconds;
            while (!done())
            {
                if (time >= end) return false;
                Step();
            }
            return true;
        }

        public static void Quit()
        {
            Application.RaiseQuitting();
            // Quitting stops after OnApplicationQuit in this stub, while Unity goes on to send
            // OnDisable and OnDestroy to the scene's scripts as it unloads them.
            foreach (var b in Running()) Send(b, "OnApplicationQuit");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { c.done = true; return; }
            object y = c.routine.Current;
            c.waiting = y;
            // A WaitForSecondsRealtime counts simulated game time here, just like WaitForSeconds,
            // whereas Unity waits real time for it.
            c.until = y is WaitForSeconds w ? time + w.seconds : y is WaitForSecondsRealtime r ? time + r.seconds : time;
        }

        internal static void DestroyAtFrameEnd(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            // A Transform passed here takes its whole GameObject down with it (the Transform
            // branch below), whereas Unity refuses to destroy a Transform component.
            if (o is GameObject g)
            {
                foreach (var t in g.transform.SelfAndDescendants(true).Reverse().ToList())
                {
                    foreach (var c in t.gameObject.components.ToList()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                g.transform.parentValue?.children.Remove(g.transform);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (!c) return;
            if (awoken.Contains(c) && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
            if (awoken.Remove(c)) Send(c, "OnDestroy");
            started.Remove(c);
            c.destroyed = true;
        }
    }
}
