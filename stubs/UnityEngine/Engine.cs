// Stand-in for the Unity engine: the player loop, and the host's own calls (layers, scenes, frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        const float Epsilon = 1e-5f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static Dictionary<string, int> layers = new Dictionary<string, int>();
        static Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        internal static int pendingScene = -1;
        static int frameCount;

        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        // The host's part: the project's layer names, its scenes, and a fresh start.
        public static void SetLayer(int layer, string name) { layers[name] = layer; }

        public static void RegisterScene(int index, Action build) { scenes[index] = build; }

        public static void Reset()
        {
            foreach (var go in objects) go.destroyed = true;
            foreach (var c in components) c.destroyed = true;
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingScene = -1;
            frameCount = 0;
            Time.time = Time.unscaledTime = Time.deltaTime = 0;
            Input.Clear();
        }

        // Destroys what DontDestroyOnLoad did not keep, builds the registered scene and wakes it.
        public static void LoadScene(int index)
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent is null && !go.kept) Object.Destroy(go);
            Compact();
            building = true;
            try { scenes[index](); }
            finally { building = false; }
            WakeAll();
        }

        // A prefab: an asset outside the scene, whose scripts never run.
        public static void MakeAsset(GameObject root)
        {
            var tree = new List<GameObject>();
            Collect(root, tree);
            objects.RemoveAll(tree.Contains);
            components.RemoveAll(c => tree.Contains(c.gameObject));
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObject, tree);
        }

        public static void RunFrame()
        {
            frameCount++;
            // Time moves by exactly FrameTime each frame, and deltaTime is always FrameTime,
            // whatever real time passes; in Unity both follow the real frame time.
            Time.time = Time.unscaledTime = frameCount * FrameTime;
            Time.deltaTime = FrameTime;
            // Apart from Invoke targets, only Awake, Start and Update are ever sent; FixedUpdate,
            // LateUpdate, OnEnable, OnDisable and OnDestroy, which Unity calls, never run here.
            for (int i = 0; i < components.Count; i++)
                if (components[i] is MonoBehaviour b && b.awoken && !b.started && Live(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            int count = components.Count;
            for (int i = 0; i < count; i++)
                if (components[i] is MonoBehaviour b && b.started && Live(b)) Send(b, "Update");

            var due = invokes.FindAll(v => Time.time + Epsilon >= v.time);
            invokes.RemoveAll(due.Contains);
            foreach (var v in due)
                if (!v.target.destroyed) Send(v.target, v.method);

            for (int i = 0; i < coroutines.Count; i++)
            {
                var c = coroutines[i];
                if (c.done || c.owner.destroyed) continue;
                if (c.resumeAt >= 0 ? Time.time + Epsilon >= c.resumeAt : frameCount > c.frame) Step(c);
            }
            Input.EndFrame();
            Compact();
            if (pendingScene >= 0)
            {
                int scene = pendingScene;
                pendingScene = -1;
                LoadScene(scene);
            }
        }

        static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        // Awake once, when the object is first active.
        internal static void WakeAll()
        {
            if (building) return;
            for (int i = 0; i < components.Count; i++)
                if (components[i] is MonoBehaviour b && !b.awoken && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(GameObject root)
        {
            foreach (var c in coroutines)
                if (c.owner.transform.IsUnder(root.transform)) c.done = true;
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogError(e);
                return;
            }
            // Any yielded value other than WaitForSeconds, a Coroutine included, resumes on the
            // next frame, whereas Unity waits for a yielded Coroutine to finish.
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : -1;
            c.frame = frameCount;
        }

        // Calls a message method by reflection, private ones of base classes too; an exception is logged, as in Unity.
        static void Send(MonoBehaviour target, string method)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, method), out var info))
            {
                for (Type t = type; info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, method)] = info;
            }
            if (info == null) return;
            try { info.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }
}
