// Stand-in for UnityEngine (player loop, Time, Application, Debug, Resources, Random, LayerMask, SceneManager); not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // Stand-in only (not Unity API): drives frames; see README.
    public static class EngineLoop
    {
        public static float FrameTime = 1f / 30f;
        public static event Action BeforeUpdate;
        internal static readonly List<GameObject> sceneObjects = new();
        internal static readonly List<Object> doomed = new();
        internal static int? quit;
        static readonly List<Func<bool>> polls = new(), added = new();
        static readonly List<Action> posted = new();
        static readonly FrameContext ctx = new();
        static readonly Dictionary<(Type, string), MethodInfo> messageMethods = new();

        sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Add(() => d(state)); }
        }

        internal static void Use()
        {
            if (SynchronizationContext.Current != ctx) SynchronizationContext.SetSynchronizationContext(ctx);
        }

        // Frame pump for UniTask/DOTween: f runs once per frame (from the next pump on) until it returns true.
        internal static void Poll(Func<bool> f) { lock (added) added.Add(f); }

        public static void Step()
        {
            Use();
            Time.frameCount++;
            // Every frame lasts exactly FrameTime, 1/30 s unless changed, unlike Unity, where
            // deltaTime follows the real frame duration.
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Drain();
            Collider.Triggers();
            lock (added) { polls.AddRange(added); added.Clear(); }
            polls.RemoveAll(f => { try { return f(); } catch (Exception e) { Debug.LogException(e); return true; } });
            if (BeforeUpdate != null) foreach (Action a in BeforeUpdate.GetInvocationList()) Safe(a);
            Drain();
            var behaviours = new List<Component>();
            foreach (var g in sceneObjects.ToArray()) if (g.ActiveInTree) foreach (var c in g.components) if (c is MonoBehaviour) behaviours.Add(c);
            foreach (var m in behaviours) if (IsRunning(m) && !m.started) { m.started = true; Send(m, "Start"); }
            foreach (var m in behaviours) if (IsRunning(m) && m.started) Send(m, "Update");
            foreach (var m in behaviours) if (IsRunning(m) && m.started) Send(m, "LateUpdate");
            while (doomed.Count > 0) foreach (var o in doomed.ToArray()) { doomed.Remove(o); Kill(o); }
        }

        public static int Run(bool realTime)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            for (long n = 1; quit == null; n++)
            {
                Step();
                long wait = (long)(n * FrameTime * 1000) - sw.ElapsedMilliseconds;
                if (realTime && wait > 0) Thread.Sleep((int)wait);
            }
            KillAll();
            return quit.Value;
        }

        public static bool Step(int frames, Func<bool> until = null)
        {
            for (int i = 0; i < frames; i++)
            {
                if (until != null && until()) return true;
                Step();
            }
            return until == null || until();
        }

        public static void Reset()
        {
            Use();
            KillAll();
            sceneObjects.Clear(); doomed.Clear(); polls.Clear(); Collider.pairs.Clear();
            lock (added) added.Clear();
            lock (posted) posted.Clear();
            BeforeUpdate = null;
            quit = null;
            Time.frameCount = 0;
            Time.deltaTime = Time.time = 0;
            Resources.assets.Clear();
            SceneManagement.SceneManager.active = "";
        }

        static void KillAll() { foreach (var g in sceneObjects.ToArray()) if (g.transform.parentTransform is null) Kill(g); }
        static bool IsRunning(Component m) => !m.dead && m.isEnabled && m.awoken && m.go.Live;
        static void Safe(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

        static void Drain()
        {
            Action[] a;
            lock (posted) { a = posted.ToArray(); posted.Clear(); }
            foreach (var x in a) Safe(x);
        }

        internal static void Kill(Object o)
        {
            if (o.dead) return;
            if (o is GameObject g)
            {
                foreach (var c in g.components.ToArray()) if (c is not Transform) Kill(c);
                foreach (var t in g.transform.children.ToArray()) Kill(t.go);
                g.transform.parentTransform?.children.Remove(g.transform);
                if (g.scene) { g.scene = false; sceneObjects.Remove(g); }
                g.dead = g.transform.dead = true;
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                if (c.awoken && c.isEnabled && c.go.Live) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
                c.go.components.Remove(c);
                c.dead = true;
            }
            else o.dead = true;
        }

        // Message by name, any access, most-derived declaration; cached per type.
        internal static void Send(Component c, string msg, Collider arg = null)
        {
            if (c is not MonoBehaviour) return;
            var t = c.GetType();
            if (!messageMethods.TryGetValue((t, msg), out var mi))
            {
                for (var x = t; mi == null && x != typeof(MonoBehaviour); x = x.BaseType)
                    mi = x.GetMethod(msg, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        arg is null ? Type.EmptyTypes : new[] { typeof(Collider) });
                messageMethods[(t, msg)] = mi;
            }
            if (mi != null) Safe(() => mi.Invoke(c, BindingFlags.DoNotWrapExceptions, null, arg is null ? null : new object[] { arg }, null));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// Only records the exit code, and Run stops after the current frame, whereas Unity's Quit
        /// ends the player and is ignored in the editor.
        /// </summary>
        public static void Quit(int exitCode = 0) => EngineLoop.quit = exitCode;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new();

        /// <summary>
        /// Looks only in assets registered with Add, not in Resources folders as Unity does; a
        /// missing path gives null in both.
        /// </summary>
        public static T Load<T>(string path) where T : Object =>
            assets.TryGetValue(path, out var o) ? o as T ?? (o as GameObject)?.GetComponent<T>() : null;

        // Stand-in only: registers an asset; a GameObject leaves the scene and its root becomes active for Instantiate.
        public static void Add(string path, Object asset)
        {
            if (asset is GameObject g) { g.SetInScene(false); g.isActiveSelf = true; }
            assets[path] = asset;
        }
    }

    public static class Random
    {
        static System.Random r = new();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (r.Next(0x1000001) / (float)0x1000000);
    }

    public struct LayerMask
    {
        static readonly List<string> names = new() { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        // Unknown names get the next free layer (the project's layer table is not available).
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            // Unity returns -1 for a name the project does not define.
            if (i < 0 && names.Count < 32) { names.Add(layerName); i = names.Count - 1; }
            return i;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string active = "";
        /// <summary>
        /// Only records the name as active; unlike Unity, nothing is loaded and no existing objects
        /// are destroyed.
        /// </summary>
        public static void LoadScene(string sceneName) => active = sceneName;
        public static Scene GetActiveScene() => new Scene { name = active };
    }
}
