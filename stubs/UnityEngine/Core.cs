// Stand-in for the Unity engine (UnityEngine): Object, GameObject, components, behaviours, ScriptableObject, serialized defaults, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        // Like Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        // Components of active GameObjects; behaviours only when enabled.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Loop.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is T t && !(c is Behaviour b && !b.enabled)) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Loop.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transform; !(t is null); t = t.parentRef)
                    if (!t.gameObject.active) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Loop.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Fills serialized defaults, then runs Awake and OnEnable at once if the object is active in the hierarchy;
        // otherwise they run at its first activation.
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            SerializedDefaults.Fill(c, 0);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Loop.behaviours.Add(mb);
                if (activeInHierarchy)
                {
                    mb.awoken = true;
                    Loop.Send(mb, "Awake");
                    mb.SyncEnabled();
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        // The object itself and its children, depth first, skipping inactive ones.
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            if (activeInHierarchy) CollectInChildren(this, found);
            return found.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, List<T> found)
        {
            foreach (Component c in go.components)
                if (c is T t) found.Add(t);
            foreach (Transform child in go.transform.children)
                if (child.gameObject.active) CollectInChildren(child.gameObject, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject is null ? base.name : gameObject.name; set { if (gameObject is null) base.name = value; else gameObject.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        // Toggling calls OnEnable / OnDisable on MonoBehaviours.
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb) mb.SyncEnabled();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledState;

        // Calls OnEnable or OnDisable when the "enabled and active" state changes.
        internal void SyncEnabled()
        {
            bool want = awoken && !destroyed && enabled && !(gameObject is null) && gameObject.activeInHierarchy;
            if (want == enabledState) return;
            enabledState = want;
            Loop.Send(this, want ? "OnEnable" : "OnDisable");
        }

        // Runs the routine at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || gameObject is null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Loop.routines.Add(c);
            Loop.Run(c);
            return c;
        }

        /// <summary>
        /// Only the Coroutine overload exists here; Unity can also stop routines by IEnumerator or
        /// by method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (!(routine is null) && ReferenceEquals(routine.owner, this)) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Loop.routines)
                if (ReferenceEquals(c.owner, this)) c.Stop();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, which calls Awake and OnEnable on a ScriptableObject made by
        /// CreateInstance, this only builds the object and fills its serialized defaults.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            SerializedDefaults.Fill(so, 0);
            return so;
        }
    }

    // What Unity's deserializer guarantees: serialized fields of [Serializable] classes, arrays, lists, curves,
    // gradients and strings are never null. References to UnityEngine.Object stay null.
    static class SerializedDefaults
    {
        const int maxDepth = 10;

        internal static void Fill(object target, int depth)
        {
            if (depth >= maxDepth) return;
            // Only public instance fields are filled; Unity also serializes private fields marked
            // with SerializeField, which this leaves as they are.
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(t)) continue;
                if (t == typeof(string)) { if (value == null) f.SetValue(target, ""); }
                else if (t.IsArray) { if (value == null) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0)); }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { if (value == null) f.SetValue(target, Activator.CreateInstance(t)); }
                else if (t == typeof(AnimationCurve)) { if (value == null) f.SetValue(target, new AnimationCurve()); }
                else if (t == typeof(Gradient)) { if (value == null) f.SetValue(target, new Gradient()); }
                else if (IsSerializableType(t))
                {
                    if (value == null) value = Create(t);
                    Fill(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsAbstract || t.IsInterface || !t.IsDefined(typeof(SerializableAttribute), false)) return false;
            string ns = t.Namespace ?? "";
            return ns != "System" && !ns.StartsWith("System.") && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Create(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    public static class Debug
    {
        static readonly object gate = new object();

        // Receives every line; with no listener the lines go to the console.
        public static event Action<string> onLog;

        public static void Log(object message) => Write(Text(message));
        /// <summary>
        /// The level is written into the text here; Unity passes the message unchanged and marks it
        /// with a LogType instead.
        /// </summary>
        public static void LogWarning(object message) => Write("Warning: " + Text(message));
        public static void LogError(object message) => Write("Error: " + Text(message));

        static string Text(object message) => message == null ? "Null" : message.ToString();

        static void Write(string line)
        {
            lock (gate)
            {
                Action<string> listeners = onLog;
                if (listeners != null) listeners(line);
                else Console.WriteLine(line);
            }
        }
    }
}
