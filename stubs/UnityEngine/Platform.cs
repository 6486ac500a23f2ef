// Stand-in for Unity's time, input, application, logging, PlayerPrefs and layer services; not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>A steppable clock: one EngineDriver.Step(dt) is one frame of dt seconds.</summary>
    public static class Time
    {
        internal static double preciseTime;
        internal static int frameCount;

        public static float deltaTime { get; private set; }
        /// <summary>
        /// This stub has no timeScale, so this always equals deltaTime; in Unity the two differ
        /// whenever timeScale is not 1.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time { get { return (float)preciseTime; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            preciseTime += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            preciseTime = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode { Escape = 27, D = 100, T = 116 }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    /// <summary>Input state that EngineDriver sets; the Down/Up edges last for the next frame.</summary>
    public static class Input
    {
        internal static readonly bool[] down = new bool[3], up = new bool[3];
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// These are always 0 and an empty array here, unlike Unity, which reports the device's
        /// current touches.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }

        public static bool GetMouseButtonDown(int button) { return down[button]; }
        public static bool GetMouseButtonUp(int button) { return up[button]; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        internal static void EndFrame()
        {
            Array.Clear(down, 0, 3);
            Array.Clear(up, 0, 3);
            keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        /// <summary>The folder named by CITYMERGE_DATA (created if missing), else one under the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("CITYMERGE_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "citymerge-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string productName { get { return "CityMerge"; } }
        public static string identifier { get { return "com.example.citymerge"; } }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// This is a fixed value here; Unity reports the device's actual network state.
        /// </summary>
        public static NetworkReachability internetReachability { get; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Sends OnApplicationQuit and marks the run as ended (EngineDriver.QuitRequested).</summary>
        public static void Quit()
        {
            if (EngineDriver.QuitRequested) return;
            EngineDriver.SendQuit();
        }

        public static void OpenURL(string url)
        {
            // This only logs the address, where Unity opens it with the system's handler.
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Headless stand-in device"; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
    }

    /// <summary>Writes one line per message to the console; errors and exceptions are also kept for EngineDriver.</summary>
    public static class Debug
    {
        internal static readonly List<string> errors = new List<string>();
        internal static readonly List<Exception> exceptions = new List<Exception>();

        static string Line(object message)
        {
            string s = message is Exception e ? e.GetType().Name + ": " + e.Message + " " + FirstFrame(e) : message?.ToString() ?? "Null";
            return s.Replace("\r", "").Replace("\n", " | ");
        }

        static string FirstFrame(Exception e)
        {
            string trace = e.StackTrace ?? "";
            int nl = trace.IndexOf('\n');
            return (nl < 0 ? trace : trace.Substring(0, nl)).Trim();
        }

        public static void Log(object message) { Console.WriteLine(Line(message)); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + Line(message)); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }

        public static void LogError(object message)
        {
            string line = Line(message);
            lock (errors)
            {
                errors.Add(line);
            }
            Console.WriteLine("Error: " + line);
        }

        public static void LogException(Exception exception)
        {
            lock (errors) exceptions.Add(exception);
            LogError(exception);
        }
    }

    /// <summary>Int, float and string preferences kept in playerprefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(FilePath)))
                        values[p.Key] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>()
                            : p.Value.Type == JTokenType.Float ? (object)p.Value.Value<float>() : p.Value.Value<string>();
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            if (values != null) File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        internal static void Forget() { values = null; }
    }

    public struct LayerMask
    {
        static readonly string[] Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Crate", "Terrain", "Buildings", "DragLayer" };
        static string[] names = NewTable();

        static string[] NewTable()
        {
            var table = new string[32];
            for (int i = 0; i < 32; i++) table[i] = i < Builtin.Length ? Builtin[i] : "";
            return table;
        }

        internal static void Reset() { names = NewTable(); }

        /// <summary>The layer's index; a name not yet known takes the next free index (-1 when all 32 are used).</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int index = Array.IndexOf(names, layerName);
            if (index >= 0) return index;
            // Unity returns -1 for any name not defined in the project's layer settings; here an
            // unknown name is stored in the first empty slot from index 12 up.
            for (int i = Builtin.Length; i < 32; i++)
                if (names[i] == "") { names[i] = layerName; return i; }
            return -1;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] : ""; }
    }
}
