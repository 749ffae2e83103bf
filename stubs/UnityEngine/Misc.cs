// Stand-in for the game engine: Time, Debug, Screen, Application, Input and Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        /// <summary>
        /// Prints the message and at most four stack lines, skipping frames from System; Unity logs
        /// the whole exception.
        /// </summary>
        public static void LogException(Exception e)
        {
            var lines = new List<string> { "Error: " + e.GetType().Name + ": " + e.Message };
            foreach (string l in (e.StackTrace ?? "").Split('\n'))
                if (lines.Count < 5 && !l.TrimStart().StartsWith("at System.")) lines.Add(l.TrimEnd());
            Console.WriteLine(string.Join("\n", lines));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size is fixed at 1280 by 720 in this stub; Unity reports the real window or
        /// display size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = "";
        /// <summary>
        /// Always LinuxPlayer here, whatever the stub runs on; Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only prints the address; Unity hands it to the system browser or URL handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void LoadLevel(string name) => EngineHost.RequestLoad(name);
        public static void LoadLevel(int index) => EngineHost.RequestLoad(index.ToString());
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
        internal static readonly HashSet<int> buttonsNext = new HashSet<int>();
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>();
        static HashSet<int> buttons = new HashSet<int>(), buttonsPrev = new HashSet<int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static Touch[] touches { get; internal set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !keysPrev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && keysPrev.Contains(key);
        public static bool GetMouseButton(int button) => buttons.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button) && !buttonsPrev.Contains(button);
        public static bool GetMouseButtonUp(int button) => !buttons.Contains(button) && buttonsPrev.Contains(button);
        /// <summary>
        /// An axis missing from the table reads as 0 here; Unity throws an ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        internal static void NextFrame()
        {
            keysPrev = keys; keys = new HashSet<KeyCode>(keysNext);
            buttonsPrev = buttons; buttons = new HashSet<int>(buttonsNext);
        }

        internal static void Reset()
        {
            keysNext.Clear(); buttonsNext.Clear(); keys.Clear(); keysPrev.Clear(); buttons.Clear(); buttonsPrev.Clear(); axes.Clear();
            mousePosition = Vector3.zero; touches = new Touch[0];
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => EngineHost.BuildPrefab(path) ?? (Object)LoadText(path);
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject)) return EngineHost.BuildPrefab(path);
            if (type == typeof(TextAsset)) return LoadText(path);
            if (type == typeof(Object)) return Load(path);
            if (type != typeof(Sprite) && type != typeof(Texture) && type != typeof(Texture2D)) return null;
            // No art here: a blank white placeholder of the skin size, one per name and type.
            if (cache.TryGetValue((path, type), out Object o)) return o;
            var tex = new Texture2D(64, 32) { name = path };
            var white = new Color[64 * 32];
            for (int i = 0; i < white.Length; i++) white[i] = Color.white;
            tex.SetPixels(white);
            tex.Apply();
            o = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f)) : (Object)tex;
            o.name = path;
            return cache[(path, type)] = o;
        }

        static TextAsset LoadText(string path)
        {
            if (!EngineHost.texts.TryGetValue(path, out string text)) return null;
            return new TextAsset(text) { name = path };
        }
    }

}
