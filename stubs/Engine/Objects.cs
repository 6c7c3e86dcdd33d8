// Stand-in for UnityEngine's Object, GameObject, Component, Behaviour and MonoBehaviour, with the life cycle callbacks.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stubs;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o is null && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) { if (o) World.Require().Destroy(o); }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go is null) return;
            // A child GameObject is handled by marking its root. Unity only logs a warning for a
            // non-root GameObject and does nothing else.
            var t = go.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, dontDestroy;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool root)
        {
            objectName = name;
            transform = new Transform();
            Attach(transform);
            if (root) { var w = World.Require(); lock (w.roots) w.roots.Add(this); }
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (destroyed || World.Require().Building) return;
            if (!was && activeInHierarchy) Lifecycle.Activate(this);
            else if (was && !activeInHierarchy) Lifecycle.Deactivate(this);
        }

        internal void Attach(Component c) { c.go = this; components.Add(c); }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && activeInHierarchy && !World.Require().Building) Lifecycle.Wake(b);
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    /// <summary>
    /// There is no enabled property, so OnEnable and OnDisable follow only the GameObject's
    /// activity. Unity also has a per-behaviour switch.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool awoken, onEnabled, started;
        internal bool IsLive => onEnabled && !destroyed && go.activeInHierarchy;

        static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal object Call(string method)
        {
            var m = methods.GetOrAdd((GetType(), method), k => Find(k.Item1, k.Item2));
            if (m == null) return null;
            try { return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e); return null; }
        }

        static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var w = World.Require();
            var c = new Coroutine();
            // Off the loop thread, the start is posted and the handle is returned before the
            // routine runs. Unity allows StartCoroutine only on the main thread.
            if (!w.OnLoopThread) { w.Post(() => Begin(w, routine, c)); return c; }
            return Begin(w, routine, c);
        }

        Coroutine Begin(World w, IEnumerator routine, Coroutine c)
        {
            if (!this || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (go?.name) + "' is inactive!");
                c.done = true;
                return c;
            }
            var r = new CoroutineRunner(this, routine, c);
            r.Advance(w, true);
            if (!r.done) w.Coroutines.Add(r);
            return c;
        }

        public void StopAllCoroutines() { foreach (var r in World.Require().Coroutines) if (r.owner == this) r.Stop(); }
    }

    // Activation, deactivation and destruction as Unity's life cycle runs them.
    internal static class Lifecycle
    {
        internal static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; b.Call("Awake"); }
            if (!b.onEnabled && !b.destroyed && b.go.activeInHierarchy) { b.onEnabled = true; b.Call("OnEnable"); }
        }

        // Deactivation and destruction stop the coroutines.
        internal static void Sleep(Behaviour b)
        {
            if (b is MonoBehaviour m) m.StopAllCoroutines();
            if (!b.onEnabled) return;
            b.onEnabled = false;
            b.Call("OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToList())
            {
                if (!go.activeInHierarchy) return;
                if (c is Behaviour b) Wake(b);
            }
            foreach (var ch in go.transform.children.ToList())
                if (ch.gameObject.activeSelf && go.activeInHierarchy) Activate(ch.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (c is Behaviour b) Sleep(b);
            foreach (var ch in go.transform.children.ToList()) if (ch.gameObject.activeSelf) Deactivate(ch.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                Kill(go);
                var w = World.Require();
                if (go.transform.parent is null) lock (w.roots) w.roots.Remove(go);
                else go.transform.parent.children.Remove(go.transform);
            }
            else if (o is Transform) Debug.LogError("Destroying a Transform is not allowed; destroy its GameObject");
            else if (o is Component c)
            {
                if (c is Behaviour b) { Sleep(b); if (b.awoken) b.Call("OnDestroy"); }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
        }

        static void Kill(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (c is Behaviour b && b.awoken) b.Call("OnDestroy");
            foreach (var ch in go.transform.children.ToList()) Kill(ch.gameObject);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
        }
    }
}
