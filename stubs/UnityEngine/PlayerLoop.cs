// Stand-in for the Unity engine (UnityEngine): the player loop, lifecycle messages, coroutines, Time, scenes and the host's controls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime => (float)unscaledTimeD;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Runs as a nested routine: it waits a frame at a time while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float waitTime;
        double until = -1;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        // The wait starts at the first check; afterwards the instruction can be yielded again.
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledTimeD + waitTime;
                if (Time.unscaledTimeD < until) return true;
                until = -1;
                return false;
            }
        }
    }

    // A running routine: a stack of IEnumerators, the innermost on top, and what the top one waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object wait;
        internal int waitFrame;
        internal double waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }
    }

    // Host side: scenes, frames and keys.
    public static class EngineHost
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene;

        public static string activeScene { get; private set; }
        public static event Action<string> sceneLoaded;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Immediate: destroys all objects, runs the scene's builder, then raises sceneLoaded.
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not registered with EngineHost.RegisterScene");
            pendingScene = null;
            Loop.DestroyAll();
            activeScene = name;
            build();
            Loop.Compact();
            sceneLoaded?.Invoke(name);
        }

        // One frame: fixed steps (FixedUpdate, then physics) for the scaled time, Update, coroutines, LateUpdate,
        // Cinemachine's brains, then a SceneManager.LoadScene called during the frame.
        public static void Step(float dt = 1f / 60f)
        {
            Loop.inStep = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = dt;
                Time.deltaTime = dt * Time.timeScale;
                Time.unscaledTimeD += dt;
                Time.timeD += Time.deltaTime;
                Input.NextFrame();

                Loop.RunStarts();
                float frameDelta = Time.deltaTime;
                Loop.fixedTime += frameDelta;
                while (Loop.fixedTime >= Time.fixedDeltaTime - 1e-6)
                {
                    Loop.fixedTime -= Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    Loop.Broadcast("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                    Loop.RunStarts();
                }
                Time.deltaTime = frameDelta;

                Loop.Broadcast("Update");
                Loop.RunCoroutines(false);
                Loop.RunStarts();
                Loop.Broadcast("LateUpdate");
                Cinemachine.CinemachineBrain.UpdateAll();
                Loop.RunCoroutines(true);
            }
            finally
            {
                Loop.inStep = false;
            }
            Loop.Compact();
            if (pendingScene != null) LoadScene(pendingScene);
        }

        // Down from the next Step, held until Release.
        public static void Press(KeyCode key) => Input.held.Add(key);
        public static void Release(KeyCode key) => Input.held.Remove(key);
        // Down for the next Step only.
        public static void Tap(KeyCode key) => Input.taps.Add(key);
        // Moves the mouse by dx, dy in the next Step.
        public static void MoveMouse(float dx, float dy) => Input.nextMouse += new Vector2(dx, dy);

        // For tests: destroys everything, forgets keys and scenes, and restarts time and gravity.
        public static void Reset()
        {
            Loop.DestroyAll();
            Loop.Compact();
            scenes.Clear();
            activeScene = null;
            pendingScene = null;
            Input.Clear();
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.timeD = Time.unscaledTimeD = 0;
            Time.frameCount = 0;
            Loop.fixedTime = 0;
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
        }
    }

    // The engine's bookkeeping: live objects, behaviours, routines, and message dispatch. Between Compacts the lists
    // only grow, so a loop up to the count at its start goes over a snapshot of them.
    static class Loop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static bool inStep;
        internal static double fixedTime;

        static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        // Finds a message by name on the type or its bases (private ones included): no parameters, or one Collision.
        static MethodInfo Find(Type type, string name) => messages.GetOrAdd((type, name), key =>
        {
            for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != key.Item2) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && ps[0].ParameterType == typeof(Collision))) return m;
                }
            return null;
        });

        // Calls the message if the behaviour has it. Exceptions are logged, as Unity does, and the loop goes on.
        internal static void Send(MonoBehaviour b, string name, object arg = null)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        // Calls the message on every started, enabled behaviour of an active object (a snapshot, so new ones wait).
        internal static void Broadcast(string name)
        {
            for (int i = 0, n = behaviours.Count; i < n; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, name);
            }
        }

        // Start runs once, before a behaviour's first update, when it is enabled on an active object.
        internal static void RunStarts()
        {
            for (int i = 0, n = behaviours.Count; i < n; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.started || !b.awoken || b.destroyed || !b.enabled || !b.gameObject.activeInHierarchy) continue;
                b.started = true;
                Send(b, "Start");
            }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        // Awake (first time only) and OnEnable, object by object, parents first.
        static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                mb.SyncEnabled();
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        // Stops the coroutines and calls OnDisable.
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                mb.StopAllCoroutines();
                mb.SyncEnabled();
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            go.transform.parentRef?.children.Remove(go.transform);
            go.transform.parentRef = null;
        }

        // OnDisable if enabled, then OnDestroy if it was ever awake.
        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.enabledState)
                {
                    mb.enabledState = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void DestroyAll()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parentRef is null) DestroyGameObject(go);
        }

        internal static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            routines.RemoveAll(c => c.done);
        }

        // Resumes the routines whose wait is over. endOfFrame: only those waiting for WaitForEndOfFrame.
        internal static void RunCoroutines(bool endOfFrame)
        {
            for (int i = 0, n = routines.Count; i < n; i++)
            {
                Coroutine c = routines[i];
                if (c.done || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
                bool ready = endOfFrame || (c.wait is Coroutine child ? child.done
                    : Time.frameCount > c.waitFrame && (!(c.wait is WaitForSeconds) || Time.timeD >= c.waitUntil));
                if (ready) Run(c);
            }
        }

        // Advances the routine to its next wait. A yielded IEnumerator runs nested, to its end, before the parent
        // resumes; one that ends without waiting lets the parent go on at once.
        internal static void Run(Coroutine c)
        {
            c.wait = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    if (other.done) continue;
                    other.waiters.Add(c);
                }
                else if (y is WaitForSeconds w) c.waitUntil = Time.timeD + w.seconds;
                c.wait = y;
                c.waitFrame = Time.frameCount;
                return;
            }
        }

        // Ends the routine and resumes at once the routines that waited for it.
        static void Finish(Coroutine c)
        {
            c.Stop();
            foreach (Coroutine w in c.waiters)
                if (!w.done && ReferenceEquals(w.wait, c)) Run(w);
            c.waiters.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Deferred to the end of the frame when called during a Step.
        public static void LoadScene(string sceneName)
        {
            if (Loop.inStep) EngineHost.pendingScene = sceneName;
            else EngineHost.LoadScene(sceneName);
        }
    }
}
