// Stand-in for Unity's player loop and per-device engine state: one World per simulated device (namespace Stubs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace Stubs
{
    public sealed class World
    {
        static readonly AsyncLocal<World> current = new AsyncLocal<World>();
        public static World Current => current.Value;
        /// <summary>
        /// Every engine static here goes through this, so Time, Input, Random and the like throw
        /// when used outside an entered World's async flow, where Unity's statics always answer on
        /// the main thread.
        /// </summary>
        internal static World Require() => current.Value ?? throw new InvalidOperationException("No World entered on this thread");

        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public TextWriter Out = Console.Out;
        public Vector3 MousePosition;
        public bool SettleIO;
        public string SceneName { get; private set; }
        public float Time { get; private set; }
        public float RealTime { get; private set; }
        public bool QuitRequested { get; internal set; }

        internal float DeltaTime, TimeScale = 1f, Volume = 1f;
        internal readonly System.Random Rng = new System.Random();
        internal readonly PlayerPrefsStore Prefs;
        internal readonly string ResourcesDir;
        internal readonly Dictionary<string, Sprite> SpriteCache = new Dictionary<string, Sprite>();
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<CoroutineRunner> Coroutines = new List<CoroutineRunner>();
        internal readonly List<Tween> Tweens = new List<Tween>();
        internal bool Building;
        internal int Frame;

        readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        readonly List<Task> tracked = new List<Task>();
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        readonly List<UnityEngine.Object> pendingDestroy = new List<UnityEngine.Object>();
        readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>(), keysThisFrame = new HashSet<KeyCode>();
        string pendingScene;
        int loopThread = -1;

        public World(string prefsFile, string resourcesDir = null)
        {
            Prefs = new PlayerPrefsStore(prefsFile);
            ResourcesDir = resourcesDir ?? Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public void Enter()
        {
            current.Value = this;
            loopThread = Environment.CurrentManagedThreadId;
        }

        internal bool OnLoopThread => Environment.CurrentManagedThreadId == loopThread;

        public IEnumerable<GameObject> Roots { get { lock (roots) return roots.Where(r => !r.destroyed).ToList(); } }

        public void RegisterScene(string name, Action build) => scenes[name] = build;

        public void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogException(new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"));
                return;
            }
            pendingScene = name;
        }

        public T Service<T>() where T : class, new()
        {
            lock (services)
            {
                if (!services.TryGetValue(typeof(T), out var s)) services[typeof(T)] = s = new T();
                return (T)s;
            }
        }

        public void Post(Action a) => posted.Enqueue(a);

        /// <summary>The device ends (as its process would): services that hold connections let them go.</summary>
        public void End()
        {
            lock (services) foreach (var s in services.Values) (s as IDisposable)?.Dispose();
        }

        public void Track(Task t) { lock (tracked) tracked.Add(t); }

        public void PressKey(KeyCode key) { lock (keysPressed) keysPressed.Add(key); }

        internal bool KeyDown(KeyCode key) => keysThisFrame.Contains(key);

        internal void Destroy(UnityEngine.Object o) { lock (pendingDestroy) pendingDestroy.Add(o); }

        internal static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public void Step(float deltaTime)
        {
            Enter();
            Frame++;
            // With SettleIO set, the frame blocks for up to ten seconds until tracked web requests
            // finish; Unity never holds a frame back for a request.
            if (SettleIO) WaitForIO();
            lock (keysPressed) { keysThisFrame.Clear(); keysThisFrame.UnionWith(keysPressed); keysPressed.Clear(); }
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--) Run(a);

            // The scaled delta is not capped, whereas Unity caps deltaTime at
            // Time.maximumDeltaTime after a long frame.
            DeltaTime = deltaTime * TimeScale;
            Time += DeltaTime;
            RealTime += deltaTime;

            var live = LiveBehaviours();
            foreach (var b in live)
                if (b.IsLive && !b.started) { b.started = true; var r = b.Call("Start"); if (r is System.Collections.IEnumerator e) ((MonoBehaviour)b).StartCoroutine(e); }
            foreach (var b in live)
                if (b.IsLive && b.started) b.Call("Update");

            foreach (var c in Coroutines.ToList()) c.Advance(this);
            Coroutines.RemoveAll(c => c.done);

            foreach (var t in Tweens.ToList()) t.Advance(DeltaTime);
            Tweens.RemoveAll(t => t.dead);

            EndOfFrame();
            keysThisFrame.Clear();
        }

        void WaitForIO()
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                Task[] open;
                lock (tracked) { tracked.RemoveAll(t => t.IsCompleted); open = tracked.ToArray(); }
                var left = deadline - DateTime.UtcNow;
                if (open.Length == 0 || left <= TimeSpan.Zero) return;
                try { Task.WaitAll(open, left); } catch (AggregateException) { }
            }
        }

        List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var r in Roots) Collect(r, list);
            return list;
        }

        static void Collect(GameObject go, List<Behaviour> list)
        {
            if (!go.activeSelf || go.destroyed) return;
            foreach (var c in go.components) if (c is Behaviour b) list.Add(b);
            foreach (var ch in go.transform.children) Collect(ch.gameObject, list);
        }

        void EndOfFrame()
        {
            UnityEngine.Object[] doomed;
            lock (pendingDestroy) { doomed = pendingDestroy.ToArray(); pendingDestroy.Clear(); }
            foreach (var o in doomed) Lifecycle.DestroyNow(o);

            if (pendingScene == null) return;
            var name = pendingScene;
            pendingScene = null;
            foreach (var r in Roots.Where(r => !r.dontDestroy).ToList()) Lifecycle.DestroyNow(r);
            var kept = new HashSet<GameObject>(Roots);
            SceneName = name;
            Building = true;
            try { Run(scenes[name]); }
            finally { Building = false; }
            foreach (var r in Roots)
                if (!kept.Contains(r) && r.activeSelf) Lifecycle.Activate(r);
        }
    }
}
