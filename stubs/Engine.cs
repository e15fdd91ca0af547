// Stand-in for the Unity engine core (UnityEngine): objects and components, the MonoBehaviour lifecycle,
// the translation-only Transform hierarchy, coroutines, Invoke, Time, Input, Camera, Debug, Application and
// Resources. Plain: only the members that src/ and example/ call, behaving as Unity does for them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object b ? this == b : o is null && Dead(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// The object is destroyed at once, only if it is a GameObject, and with no OnDestroy.
        /// Unity defers destruction to the end of the frame, sends OnDestroy and also removes a
        /// component passed to it, which does nothing here.
        /// </summary>
        public static void Destroy(Object obj) => (obj as GameObject)?.DestroyNow();

        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool self = true;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (activeInHierarchy && c is MonoBehaviour m) Engine.Wake(m);
            return c;
        }

        public void SetActive(bool value)
        {
            if (self == value) return;
            var wasActive = Subtree().Where(g => g.activeInHierarchy).ToList();
            self = value;
            if (value) foreach (var g in Subtree().Where(g => g.activeInHierarchy)) g.Activate();
            else foreach (var g in wasActive) g.Deactivate();
        }

        internal IEnumerable<GameObject> Subtree() =>
            new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.Subtree())).ToList();

        internal void Activate()
        {
            foreach (var m in components.OfType<MonoBehaviour>().ToList()) Engine.Wake(m);
        }

        internal void Deactivate()
        {
            foreach (var m in components.OfType<MonoBehaviour>().ToList())
            {
                if (m.enabled && m.awoken) Engine.Send(m, "OnDisable");
                m.StopAllCoroutines();
            }
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            var tree = Subtree().ToList();
            foreach (var g in tree.Where(g => g.activeInHierarchy)) g.Deactivate();
            transform.SetParent(null, true);
            foreach (var g in tree) { g.destroyed = true; all.Remove(g); }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public float rotationZ { get; private set; }
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            bool wasActive = gameObject.activeInHierarchy;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
            if (wasActive == gameObject.activeInHierarchy) return;
            foreach (var g in gameObject.Subtree().Where(g => g.activeSelf && g.activeInHierarchy != wasActive))
                if (wasActive) g.Deactivate(); else g.Activate();
        }

        public void Rotate(Vector3 eulers) => rotationZ = (rotationZ + eulers.z) % 360f;
        public int GetSiblingIndex() => parent is null ? 0 : parent.children.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectTransform : Transform
    {
        public Rect rect { get; set; }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) Engine.Send(m, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Routine> routines = new List<Routine>();
        internal readonly List<Invocation> invokes = new List<Invocation>();

        internal class Routine { public IEnumerator body; public float resumeAt; public int frame; }
        internal class Invocation { public string method; public float at, rate; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var r = new Routine { body = routine, frame = Engine.frame };
            if (Engine.Step(this, r)) routines.Add(r);
            return new Coroutine();
        }

        public void StopAllCoroutines() => routines.Clear();
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            invokes.Add(new Invocation { method = methodName, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
    }

    // The player loop: Awake/OnEnable on activation, Start once before the first Update, Update, coroutines, Invoke.
    internal static class Engine
    {
        internal static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }

        internal static void Send(Component c, string name)
        {
            var m = Message(c.GetType(), name);
            if (m != null) Guard(c, name, () => m.Invoke(c, null));
        }

        internal static void Guard(Component c, string what, Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e;
                Debug.LogError($"{inner.GetType().Name} in {c.GetType().Name}.{what} ({c.name}): {inner.Message}");
            }
        }

        internal static void Wake(MonoBehaviour m)
        {
            if (!m.awoken) { m.awoken = true; Send(m, "Awake"); }
            if (m.enabled && m.gameObject.activeInHierarchy) Send(m, "OnEnable");
        }

        static bool Live(MonoBehaviour m) => !m.destroyed && !m.gameObject.destroyed && m.enabled && m.gameObject.activeInHierarchy;

        internal static bool Step(MonoBehaviour m, MonoBehaviour.Routine r)
        {
            bool more = false;
            Guard(m, "coroutine", () => more = r.body.MoveNext());
            // Any yielded value other than WaitForSeconds, including WaitForEndOfFrame or a nested
            // coroutine, resumes on the next frame. Unity resumes WaitForEndOfFrame later in the
            // same frame and waits for a nested coroutine to finish.
            if (more) r.resumeAt = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return more;
        }

        internal static void Frame()
        {
            frame++;
            var behaviours = GameObject.all.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
                if (Live(b)) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours)
                if (b.started && Live(b)) Send(b, "Update");
            // Invokes and coroutines step only for enabled behaviours on active objects, so
            // disabling a behaviour pauses them until it is enabled again; Unity keeps both
            // running on a disabled behaviour.
            foreach (var b in behaviours.Where(Live))
            {
                foreach (var i in b.invokes.Where(i => i.at <= Time.time).ToList())
                {
                    if (i.rate > 0) i.at += i.rate; else b.invokes.Remove(i);
                    Send(b, i.method);
                }
                foreach (var r in b.routines.ToList())
                    if (r.frame != frame && r.resumeAt <= Time.time && b.routines.Contains(r) && !Step(b, r)) b.routines.Remove(r);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        // Host side: what the project's Resources folder holds.
        public static void Add(string path, Object asset) => assets[path] = asset;
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var a) ? a as T : null;
    }

    public static class Application
    {
        /// <summary>
        /// This gives the process's working directory, unlike Unity, which gives the project's
        /// Assets folder in the editor.
        /// </summary>
        public static string dataPath => Environment.CurrentDirectory;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { Return, LeftShift, RightShift, LeftControl, LeftAlt }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static bool leftButton;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButton(int button) => button == 0 && leftButton;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
        /// <summary>
        /// Both conversions return their argument unchanged, unlike Unity, which projects through
        /// the camera, so screen and world coordinates coincide here.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}
