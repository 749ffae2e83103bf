// Stand-in for the game engine: the host side (not engine API) that the start and the tests drive: scenes, prefabs,
// text assets, input, and the frame loop (Awake/OnEnable/Start, FixedUpdate, Update, coroutines, invokes, LateUpdate,
// destroys, level loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, (int index, Action build)> scenes = new Dictionary<string, (int, Action)>();
        internal static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        static string pendingLoad;
        static int assetDepth, deferDepth;
        static float fixedTime;

        // ---- the contract ----
        public static void Reset(string dataPath)
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            foreach (GameObject go in prefabs.Values) MarkDestroyed(go);
            objects.Clear(); destroyQueue.Clear(); scenes.Clear(); prefabBuilders.Clear(); prefabs.Clear(); texts.Clear();
            Resources.cache.Clear();
            Coroutines.running.Clear(); Coroutines.invokes.Clear();
            Input.Reset();
            pendingLoad = null; assetDepth = deferDepth = 0; fixedTime = 0;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.smoothDeltaTime = 0; Time.frameCount = 0; Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            Application.persistentDataPath = dataPath;
            PlayerPrefs.Reload();
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform t in go.transform.children) MarkDestroyed(t.gameObject);
        }

        public static void RegisterScene(string name, int index, Action build) => scenes[name] = (index, build);
        public static void RegisterPrefab(string name, Func<GameObject> build) { prefabBuilders[name] = build; prefabs.Remove(name); }
        public static void RegisterText(string name, string text) => texts[name] = text;
        public static void LoadScene(string nameOrIndex) => pendingLoad = nameOrIndex;
        public static int FrameCount => Time.frameCount;
        public static IEnumerable<GameObject> SceneObjects => LiveObjects().ToArray();

        public static void SetKey(KeyCode key, bool down) { if (down) Input.keysNext.Add(key); else Input.keysNext.Remove(key); }
        public static void SetMouseButton(int button, bool down) { if (down) Input.buttonsNext.Add(button); else Input.buttonsNext.Remove(button); }
        public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
        public static void SetTouches(params Touch[] touches) => Input.touches = touches ?? new Touch[0];
        public static void SetAxis(string name, float value) => Input.axes[name] = value;

        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.smoothDeltaTime = Time.smoothDeltaTime == 0 ? Time.deltaTime : Time.smoothDeltaTime * 0.8f + Time.deltaTime * 0.2f;
            float frameDelta = Time.deltaTime;
            Time.time += frameDelta;
            Input.NextFrame();
            ProcessLoad();
            RunStarts();
            // The catch-up loop has no cap here: one Step(1) with fixedDeltaTime 0.02 runs about
            // 50 FixedUpdate and physics passes in that frame. Unity limits the time a single
            // frame can feed to fixed steps with Time.maximumDeltaTime.
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                ForEachLive("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Resume(false, true);
            }
            Time.deltaTime = frameDelta;
            RunStarts();
            ForEachLive("Update");
            NavMeshAgent.Tick(frameDelta);
            Coroutines.Resume(false);
            Coroutines.RunInvokes();
            ForEachLive("LateUpdate");
            Coroutines.Resume(true);
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            ProcessLoad();
        }

        // ---- objects ----
        internal static List<GameObject> LiveObjects() => objects;

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0) go.isAsset = true;
            else objects.Add(go);
        }

        internal static GameObject BuildPrefab(string name)
        {
            if (prefabs.TryGetValue(name, out GameObject go) && Object.Alive(go)) return go;
            if (!prefabBuilders.TryGetValue(name, out var build)) return null;
            assetDepth++;
            try { go = build(); } finally { assetDepth--; }
            return prefabs[name] = go;
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components) if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static void ForEachLive(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.live && mb.started && !mb.destroyed) Call(mb, method);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
        }

        // Brings one object's behaviours in line with its state: Awake once active, OnEnable/OnDisable as it changes.
        internal static void Refresh(GameObject go)
        {
            if (go.isAsset || deferDepth > 0 || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!mb.awoken && go.activeInHierarchy) { mb.awoken = true; Call(mb, "Awake"); }
                bool active = go.activeInHierarchy, shouldLive = active && mb.enabled && !mb.destroyed && mb.awoken;
                if (shouldLive && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
                else if (!shouldLive && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                if (!active) Coroutines.Stop(mb, co => true);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            Refresh(go);
            foreach (Transform t in go.transform.children.ToArray()) RefreshTree(t.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                go.transform.SetParentRaw(null);
                DestroyTree(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            foreach (Transform ch in go.transform.children.ToArray()) DestroyTree(ch.gameObject);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                Coroutines.Stop(mb, co => true);
                Coroutines.invokes.RemoveAll(i => i.owner == (object)mb);
            }
            c.destroyed = true;
        }

        // ---- levels ----
        internal static void RequestLoad(string nameOrIndex) => pendingLoad = nameOrIndex;

        static void ProcessLoad()
        {
            if (pendingLoad == null) return;
            string key = pendingLoad;
            pendingLoad = null;
            Action build = null;
            foreach (var kv in scenes)
                if (kv.Key == key || kv.Value.index.ToString() == key) { build = kv.Value.build; break; }
            if (build == null) { Debug.LogError("Level '" + key + "' couldn't be loaded because it has not been added to the build settings."); return; }
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null && !go.keep) DestroyNow(go);
            destroyQueue.RemoveAll(d => !Object.Alive(d.obj));
            int before = objects.Count;
            deferDepth++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { deferDepth--; }
            foreach (GameObject go in objects.GetRange(before, objects.Count - before).ToArray()) Refresh(go);
        }

        // ---- reflection ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        // A method of the type or a base type, public or not, by name and parameter count (-1: any).
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && (argc < 0 || mi.GetParameters().Length == argc)) { m = mi; break; }
            return methods[(type, name, argc)] = m;
        }

        static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m != null) Run(mb, m, args);
        }

        // Calls a method by name (SendMessage, Invoke, trigger messages): with the value when it takes one, else without.
        internal static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = null;
            if (value != null)
            {
                m = FindMethod(mb.GetType(), name, 1);
                if (m != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(value)) m = null;
            }
            if (m != null) { Run(mb, m, new[] { value }); return true; }
            m = FindMethod(mb.GetType(), name, 0);
            if (m == null && value == null)
            {
                m = FindMethod(mb.GetType(), name, 1);
                if (m != null) { ParameterInfo p = m.GetParameters()[0]; Run(mb, m, new[] { p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null }); return true; }
            }
            if (m == null) return false;
            Run(mb, m, null);
            return true;
        }

        static void Run(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(mb, args);
                // Any reflected call that returns an IEnumerator becomes a coroutine here,
                // including Awake and Update. Unity runs only some messages this way, such as
                // Start, and documents that Awake and Update cannot be coroutines.
                if (r is IEnumerator e && Object.Alive(mb)) Coroutines.Start(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void SendTrigger(GameObject go, Collider other)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Call(mb, "OnTriggerEnter", other);
        }
    }
}
