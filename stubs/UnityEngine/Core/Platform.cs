// Stand-in for Unity's engine (UnityEngine): Time, Input (fed by the host), Screen, Camera, Application, Debug
// and PlayerPrefs (a plain text file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame advances a fixed 1/60 s scaled by timeScale, unlike Unity's measured frame
        /// times. At timeScale 1, sixty calls to Advance add 1 to Time.time, however much real time
        /// passes.
        /// </summary>
        internal const float FrameTime = 1f / 60f;
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; private set; } = FrameTime;
        public static float unscaledDeltaTime => FrameTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = FrameTime * timeScale;
            now += deltaTime;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>
    /// The host sets the pointer with SetMouse and keys with PressKey; each Engine.Step takes the next pointer
    /// state (one press or release per frame, so a press and release set between two frames last a frame each)
    /// and the keys pressed since the last frame (down and held for that one frame).
    /// </summary>
    public static class Input
    {
        private static readonly List<(Vector3 position, bool held)> queue = new List<(Vector3, bool)>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
        private static bool held, wasHeld;

        public static Vector3 mousePosition { get; private set; }

        public static void SetMouse(Vector3 position, bool held)
        {
            if (queue.Count > 0 && queue[queue.Count - 1].held == held)
                queue.RemoveAt(queue.Count - 1);
            queue.Add((position, held));
        }

        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void Latch()
        {
            wasHeld = held;
            if (queue.Count > 0)
            {
                (mousePosition, held) = queue[0];
                queue.RemoveAt(0);
            }
            keys.Clear();
            keys.UnionWith(pressed);
            pressed.Clear();
        }

        /// <summary>
        /// Only button 0 is tracked. Buttons 1 and 2 always give false here, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// The portrait size is fixed, whereas Unity reports the actual window or display size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    /// <summary>Perspective camera looking down its +forward; Camera.main is the first enabled active one tagged MainCamera.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => Engine.components.Find(c => c is Camera cam && !c.destroyed && cam.on
            && c.go.activeInHierarchy && c.go.tag == "MainCamera") as Camera;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var d = new Vector3((2f * pos.x / Screen.width - 1f) * t * aspect, (2f * pos.y / Screen.height - 1f) * t, 1f);
            // The ray starts at the camera's own position, whereas Unity's ScreenPointToRay starts
            // it on the near clip plane.
            return new Ray(transform.position, transform.rotation * d);
        }
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        private static SystemLanguage? language;

        /// <summary>Set by Quit; the host ends the run when it sees it.</summary>
        public static bool quitRequested;

        /// <summary>
        /// The identifier is fixed and not read from build settings as in Unity.
        /// </summary>
        public static string identifier => "com.example.game";
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;

        /// <summary>From LC_ALL, else LANG: zh_CN/zh_SG Chinese Simplified, zh_TW/zh_HK Traditional, else English. Settable for tests.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var locale = Environment.GetEnvironmentVariable("LC_ALL");
                locale = (string.IsNullOrEmpty(locale) ? Environment.GetEnvironmentVariable("LANG") ?? "" : locale).Replace('-', '_');
                return language ?? (locale.StartsWith("zh_CN") || locale.StartsWith("zh_SG") ? SystemLanguage.ChineseSimplified
                    : locale.StartsWith("zh_TW") || locale.StartsWith("zh_HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.English);
            }
            set => language = value;
        }

        /// <summary>
        /// The address is only printed to standard output, where Unity hands it to the system to
        /// open.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);

        public static void Quit() => quitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(Text(message));

        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + Text(message));

        public static void LogError(object message) => Console.Out.WriteLine("Error: " + Text(message));

        private static string Text(object message) => message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Int preferences kept in a text file (one "key TAB value" a line) rewritten on every change. The file is
    /// PlayerPrefs.path: PLAYERPREFS_PATH, else ~/.local/share/unity-host/playerprefs.txt; setting path reloads.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string file;
        private static Dictionary<string, int> values;

        public static string path
        {
            get => file ??= Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p != "" ? p
                : Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".local/share/unity-host/playerprefs.txt");
            set => (file, values) = (value, null);
        }

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values != null)
                    return values;
                values = new Dictionary<string, int>();
                foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                {
                    var kv = line.Split('\t');
                    if (kv.Length == 2 && int.TryParse(kv[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                        values[kv[0]] = v;
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out int v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var lines = new List<string>();
            foreach (var kv in values)
                lines.Add(kv.Key + "\t" + kv.Value.ToString(CultureInfo.InvariantCulture));
            File.WriteAllLines(path, lines);
        }
    }
}
