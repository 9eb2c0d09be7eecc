// Stand-in for the Unity engine (not the engine): objects, components, messages, coroutines and
// the frame loop, with the members that the game calls. Engine.Frame runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName;
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        // A destroyed object counts as null, as in Unity.
        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (!Engine.loading && copy.activeInHierarchy) Engine.Activate(copy, true);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = copy is GameObject g ? g.transform : ((Component)(object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf, layer = source.layer };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform) Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        // Serialized fields: public or [SerializeField] values, strings, object references (remapped
        // inside the clone), UnityEvents, and lists and arrays of those.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serialized(f.FieldType))
                        f.SetValue(to, Copy(f.GetValue(from), map));
        }

        /// <summary>
        /// Fields of other class types, such as [Serializable] classes, are not copied here and
        /// keep their constructed values in the clone; Unity serializes and copies those too.
        /// </summary>
        static bool Serialized(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || (t.IsArray ? Serialized(t.GetElementType()) : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]));

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case UnityEventBase e:
                    // Listeners added with AddListener are copied into the clone and retargeted to
                    // its objects; Unity does not serialize such runtime listeners, so its copies
                    // keep only the persistent ones.
                    return e.Clone(target => target is Object o && map.TryGetValue(o, out Object m) ? m : target);
                case IList list:
                    IList copy = value is Array a ? Array.CreateInstance(a.GetType().GetElementType(), a.Length) : (IList)Activator.CreateInstance(value.GetType());
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (copy.IsFixedSize) copy[i] = Copy(list[i], map);
                        else copy.Add(Copy(list[i], map));
                    }
                    return copy;
                default:
                    return value;
            }
        }

        /// <summary>Destroys the object at the end of the frame, or after a delay in seconds.</summary>
        public static void Destroy(Object obj, float t = 0)
        {
            if (t > 0) Engine.After(t, null, () => Destroy(obj));
            else if (obj) Engine.doomed.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Scene().SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !asset);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Attach(new Transform());
            Engine.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy && !Engine.loading) Engine.Activate(this, value);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            Engine.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            if (activeInHierarchy && !Engine.loading) Engine.Wake(c);
            return c;
        }

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // The world position here is the parent's position plus localPosition, leaving out the
            // parents' rotation and scale, which Unity applies.
            get => parent ? parent.position + localPosition : localPosition;
            set => localPosition = parent ? value - parent.position : value;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parent) parent.children.Remove(this); else Engine.roots.Remove(gameObject);
            parent = p;
            if (p) p.children.Add(this); else Engine.roots.Add(gameObject);
            if (worldPositionStays) position = world;
        }

        // By index, as in Unity: a walk survives children being added or removed.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; the frames run the rest.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            c.Step();
            Engine.coroutines.Add(c);
            return c;
        }

        public void Invoke(string methodName, float time) => Engine.After(time, this, () => Engine.Send(this, methodName));

        public static void print(object message) => Debug.Log(message);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
        internal int frame;
        internal bool done;

        internal void Step()
        {
            frame = Engine.frameCount;
            done = !routine.MoveNext();
            // Only WaitForSeconds delays the routine. Any other yielded value resumes it on the
            // next frame, including a nested Coroutine, where Unity waits for that coroutine to
            // finish.
            resumeAt = Engine.now + (routine.Current is WaitForSeconds w ? w.seconds : 0);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class SerializeField : Attribute { }

    /// <summary>Stand-in for the engine's player loop: Frame() runs one frame of Time.deltaTime.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly List<(double at, Object owner, Action act)> timers = new List<(double, Object, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool loading;
        internal static double now;
        internal static int frameCount;

        /// <summary>Runs the action after the given seconds, unless its owner is destroyed by then.</summary>
        public static void After(float seconds, Object owner, Action act) => timers.Add((now + seconds, owner, act));

        /// <summary>Takes a root object out of the scene into the assets, as a prefab.</summary>
        public static GameObject Asset(GameObject g)
        {
            roots.Remove(g);
            g.asset = true;
            return g;
        }

        public static void Frame()
        {
            frameCount++;
            now += Time.deltaTime;
            List<MonoBehaviour> scripts = Scene().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in scripts)
                if (!b.started && Live(b)) { b.started = true; Send(b, "Start"); }
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour b in scripts)
                    if (Live(b)) Send(b, message);
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && c.frame < frameCount && now >= c.resumeAt - 1e-6 && Live(c.owner)) c.Step();
            coroutines.RemoveAll(c => c.done || !Live(c.owner));
            var due = timers.Where(t => t.at <= now + 1e-6).ToList();
            timers.RemoveAll(due.Contains);
            foreach (var t in due)
                if (t.owner is null || t.owner) t.act();
            while (doomed.Count > 0)
            {
                Object o = doomed[0];
                doomed.RemoveAt(0);
                Kill(o);
            }
            Input.down = false;
            if (SceneManagement.SceneManager.next != null) SceneManagement.SceneManager.Load();
        }

        static bool Live(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static IEnumerable<GameObject> Scene() => roots.ToList().SelectMany(Tree).Where(g => g.activeInHierarchy);

        internal static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform)
                foreach (GameObject d in Tree(c.gameObject)) yield return d;
        }

        internal static void Kill(Object o)
        {
            if (!o) return;
            if (o is Component component)
            {
                // Destroying a single component here calls neither OnDisable nor OnDestroy on it;
                // Unity calls both.
                component.destroyed = true;
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject g = (GameObject)o;
            if (g.activeInHierarchy) Activate(g, false);
            List<GameObject> all = Tree(g).ToList();
            foreach (GameObject x in all)
                foreach (Component c in x.components.ToList())
                    if (c.awoken) Send(c, "OnDestroy");
            foreach (GameObject x in all)
            {
                x.destroyed = true;
                x.components.ForEach(c => c.destroyed = true);
            }
            if (g.transform.parent) g.transform.SetParent(null);
            roots.Remove(g);
        }

        internal static void Activate(GameObject g, bool on)
        {
            foreach (Component c in g.components.ToList())
            {
                if (on) Wake(c);
                else if (c.awoken && c is Behaviour b && b.enabled) Send(c, "OnDisable");
            }
            foreach (Transform t in g.transform)
                if (t.gameObject.activeSelf) Activate(t.gameObject, on);
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
        }

        /// <summary>Calls the script's method of that name, public or private, also from a base class.</summary>
        internal static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = key.Item1; m == null && typeof(MonoBehaviour).IsAssignableFrom(t); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            // A message method that returns IEnumerator is only invoked here and its enumerator
            // dropped, so its body never runs; Unity runs such a Start as a coroutine.
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    /// <summary>Stand-in for the Resources folder: the assets registered under their paths.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Add(string path, Object asset) => assets[path] = asset;
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object o) ? o as T : null;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public GameObject[] GetRootGameObjects() => Engine.roots.ToArray();
    }

    /// <summary>Stand-in: a scene is the code that builds it, registered under its name.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static Scene active;
        internal static string next;

        public static void Register(string name, Action build) => scenes[name] = build;
        public static Scene GetActiveScene() => active;

        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadScene(string name) => next = name;

        internal static void Load()
        {
            foreach (GameObject g in Engine.roots.ToList()) Engine.Kill(g);
            active = new Scene { name = next };
            Engine.loading = true;
            // A name that was never registered throws here, at the end of the frame; Unity logs an
            // error for a scene it cannot load.
            scenes[next]();
            Engine.loading = false;
            next = null;
            foreach (GameObject g in Engine.roots.ToList())
                if (g.activeInHierarchy) Engine.Activate(g, true);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();

        // A clone's listeners call the cloned objects in place of the original ones.
        internal UnityEventBase Clone(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate d in calls)
                copy.calls.Add(d.Target == null ? d : Delegate.CreateDelegate(d.GetType(), remap(d.Target), d.Method));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (UnityAction call in calls.ToList()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToList()) call(arg0); }
    }
}
