// Stand-in only (not a Unity type): the frame loop Unity runs, driven by the host: Start, Update, coroutines,
// LateUpdate, OnGUI, end-of-frame coroutines, deferred Destroy; plus activation callbacks and messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_timedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_callbacks = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        // The last exception thrown by a script callback; like Unity, the frame logs it and goes on.
        public static Exception LastException { get; set; }

        public static void Frame(float deltaTime = 1f / 30)
        {
            // Time moves by the deltaTime the host passes, not by elapsed real time as in Unity,
            // so waits and timed Destroy calls depend only on how many frames run and their step.
            Time.Advance(deltaTime);
            for (int i = s_timedDestroy.Count - 1; i >= 0; i--)
            {
                if (Time.time >= s_timedDestroy[i].Value)
                {
                    s_pendingDestroy.Add(s_timedDestroy[i].Key);
                    s_timedDestroy.RemoveAt(i);
                }
            }
            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.m_started && b.IsLive)
                {
                    b.m_started = true;
                    Call(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per Frame whatever deltaTime is; Unity runs it zero or
            // more times per frame to keep a fixed timestep.
            CallAll(behaviours, "FixedUpdate");
            CallAll(behaviours, "Update");
            StepCoroutines(false);
            CallAll(behaviours, "LateUpdate");
            // Called once per frame here; Unity calls OnGUI once per GUI event, often more than
            // once a frame.
            CallAll(behaviours, "OnGUI");
            StepCoroutines(true);
            while (s_pendingDestroy.Count > 0)
            {
                Object o = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                if (o)
                    DestroyNow(o);
            }
        }

        public static void RunFrames(int n, float dt = 1f / 30)
        {
            for (int i = 0; i < n; i++)
                Frame(dt);
        }

        // Runs frames until done() holds (true) or maxFrames have run (false), sleeping 1 ms between frames so
        // worker threads progress.
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000, float dt = 1f / 30)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                    return true;
                Frame(dt);
                Thread.Sleep(1);
            }
            return done();
        }

        // Destroys every object at once (with OnDisable/OnDestroy) and resets Time, for tests.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go && ReferenceEquals(go.transform.m_parent, null))
                    DestroyNow(go);
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_timedDestroy.Clear();
            LastException = null;
            Time.Reset();
        }

        static void CallAll(MonoBehaviour[] behaviours, string name)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.m_started && b.IsLive)
                    Call(b, name);
            }
        }

        internal static bool IsBaseType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        }

        // Calls a parameterless callback (private ones too); an IEnumerator result starts as a coroutine.
        internal static void Call(MonoBehaviour b, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(b.GetType(), name);
            MethodInfo m;
            if (!s_callbacks.TryGetValue(key, out m))
            {
                for (Type t = key.Key; m == null && !IsBaseType(t); t = t.BaseType)
                    m = t.GetMethod(name, Methods, null, Type.EmptyTypes, null);
                s_callbacks[key] = m;
            }
            if (m != null)
                Invoke(b, m, null);
        }

        static void Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            IEnumerator routine = Run(b, m, args) as IEnumerator;
            if (routine != null)
                b.StartCoroutine(routine);
        }

        static object Run(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            catch (Exception e)
            {
                Report(e);
            }
            return null;
        }

        static void Report(Exception e)
        {
            LastException = e;
            Debug.LogException(e);
        }

        // The named method with no parameter or one; the one-parameter form is taken when an argument fits it.
        static MethodInfo FindMessage(Type type, string name, object value)
        {
            MethodInfo none = null, one = null;
            for (Type t = type; !IsBaseType(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Methods))
                {
                    if (m.Name != name)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && none == null)
                        none = m;
                    else if (ps.Length == 1 && one == null && (value == null || ps[0].ParameterType.IsInstanceOfType(value)))
                        one = m;
                }
            }
            return value != null && one != null ? one : none ?? one;
        }

        static object[] Arguments(MethodInfo m, object value)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0)
                return null;
            Type t = ps[0].ParameterType;
            return new[] { value ?? (t.IsValueType ? Activator.CreateInstance(t) : null) };
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool found = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (ReferenceEquals(b, null) || b.m_destroyed)
                    continue;
                MethodInfo m = FindMessage(b.GetType(), name, value);
                if (m != null)
                {
                    found = true;
                    Invoke(b, m, Arguments(m, value));
                }
            }
            return found;
        }

        internal static object InvokeByName(MonoBehaviour b, string name, object value)
        {
            MethodInfo m = FindMessage(b.GetType(), name, value);
            return m != null ? Run(b, m, Arguments(m, value)) : null;
        }

        // Awake once, then OnEnable when enabled.
        internal static void Awaken(MonoBehaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
            }
            if (b.IsLive)
                Call(b, "OnEnable");
        }

        // The object has become active in the hierarchy: wake its behaviours and those of its active descendants.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_destroyed && go.activeInHierarchy)
                    Awaken((MonoBehaviour)c);
            }
            foreach (Transform t in go.transform.m_children.ToArray())
            {
                if (t.gameObject.activeInHierarchy)
                    Activate(t.gameObject);
            }
        }

        // The object has become inactive: OnDisable for the enabled behaviours, and their coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (ReferenceEquals(b, null) || b.m_destroyed)
                    continue;
                if (b.m_awoken && b.m_enabled)
                    Call(b, "OnDisable");
                StopCoroutines(b, r => true);
            }
            foreach (Transform t in go.transform.m_children.ToArray())
            {
                if (t.gameObject.m_activeSelf)
                    Deactivate(t.gameObject);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f)
                s_timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (!s_pendingDestroy.Contains(obj))
                s_pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                if (go.activeInHierarchy)
                    Deactivate(go);
                DestroyTree(go);
                Transform parent = go.transform.m_parent;
                if (!ReferenceEquals(parent, null))
                    parent.m_children.Remove(go.transform);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if (!ReferenceEquals(c, null))
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (!ReferenceEquals(b, null))
                {
                    if (b.IsLive && b.m_awoken)
                        Call(b, "OnDisable");
                    StopCoroutines(b, r => true);
                    if (b.m_awoken)
                        Call(b, "OnDestroy");
                    s_behaviours.Remove(b);
                }
                c.m_gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (!ReferenceEquals(b, null) && !b.m_destroyed)
                {
                    if (b.m_awoken)
                        Call(b, "OnDestroy");
                    s_behaviours.Remove(b);
                }
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
            s_objects.Remove(go);
            foreach (Transform t in go.transform.m_children.ToArray())
                DestroyTree(t.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine, methodName);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_owner == owner && match(c))
                {
                    c.m_done = true;
                    s_coroutines.Remove(c);
                }
            }
        }

        // Resumes the routine until its next wait; a nested IEnumerator runs as a child coroutine.
        static void Step(Coroutine c)
        {
            while (true)
            {
                bool more = false;
                try
                {
                    more = c.m_routine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                if (c.m_done)
                    return;
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object wait = c.m_routine.Current;
                IEnumerator nested = wait as IEnumerator;
                if (nested != null)
                {
                    Coroutine child = new Coroutine(c.m_owner, nested, null);
                    s_coroutines.Add(child);
                    Step(child);
                    wait = child;
                }
                if (wait is Coroutine && ((Coroutine)wait).m_done)
                    continue;
                WaitForSeconds seconds = wait as WaitForSeconds;
                if (seconds != null)
                    c.m_resumeTime = Time.time + seconds.m_seconds;
                c.m_wait = wait;
                c.m_frame = Time.frameCount;
                return;
            }
        }

        // A finished coroutine resumes at once those that wait on it.
        static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
            foreach (Coroutine w in s_coroutines.ToArray())
            {
                if (w.m_wait == c && !w.m_done)
                    Step(w);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done)
                    continue;
                if (!c.m_owner)
                {
                    c.m_done = true;
                    s_coroutines.Remove(c);
                    continue;
                }
                if (c.m_wait is WaitForEndOfFrame ? endOfFrame : !endOfFrame && c.m_frame < Time.frameCount && Ready(c.m_wait, c))
                    Step(c);
            }
        }

        static bool Ready(object wait, Coroutine c)
        {
            if (wait is WaitForSeconds)
                return Time.time >= c.m_resumeTime;
            if (wait is Coroutine)
                return ((Coroutine)wait).m_done;
            IYieldWait w = wait as IYieldWait;
            return w == null || !w.KeepWaiting;
        }
    }
}
