// Stand-in for the Unity engine: Application, Time, Screen, Input, TouchScreenKeyboard, PlayerPrefs,
// Debug and Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        public static string temporaryCachePath { get; internal set; }
        public static string dataPath { get; internal set; }
        public static string srcValue { get; internal set; }
        public static NetworkReachability internetReachability { get; internal set; }
        public static string loadedLevelName { get; internal set; }

        /// <summary>
        /// This only passes the text to Device.Show. Unity would open the URL in the browser.
        /// </summary>
        public static void OpenURL(string url) { Device.Show("OpenURL " + url); }
        public static void ExternalCall(string functionName, params object[] args)
        {
            Device.Show("ExternalCall " + functionName + "(" + string.Join(", ", args) + ")");
        }
        public static AsyncOperation LoadLevelAsync(string levelName) { return SceneFile.RequestLoad(levelName); }
    }

    public static class Time
    {
        internal static float levelStart;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - levelStart; } }
    }

    public static class Screen
    {
        static ScreenOrientation orient = ScreenOrientation.Portrait;
        public static int width { get; internal set; }
        public static int height { get; internal set; }
        public static float dpi { get; internal set; }
        // A fixed orientation turns the screen to it; AutoRotation follows the device.
        public static ScreenOrientation orientation
        {
            get { return orient; }
            set { orient = value; if (value != ScreenOrientation.AutoRotation) Turn(value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown); }
        }
        internal static void Turn(bool portrait)
        {
            if (portrait == height >= width) return;
            int w = width; width = height; height = w;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Touch[] current = new Touch[0];
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static DeviceOrientation deviceOrientation { get; internal set; }
    }

    public class TouchScreenKeyboard
    {
        internal static TouchScreenKeyboard open;
        bool isActive = true;
        public string text { get; set; }
        public bool done { get; internal set; }
        public bool active
        {
            get { return isActive; }
            // Unlike Unity, this stub's keyboard is not closed by the user. It changes only when
            // code sets active.
            set { isActive = value; if (!value && open == this) open = null; else if (value) open = this; }
        }
        public static bool hideInput { get; set; }
        public static bool visible { get { return open != null; } }

        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false); }
        /// <summary>
        /// The keyboard type, autocorrection, multiline and secure arguments are ignored, so every
        /// stub keyboard is alike. Unity shows a keyboard that matches them.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure)
        {
            return open = new TouchScreenKeyboard { text = text ?? "" };
        }
    }

    // Kept in <data folder>/PlayerPrefs.txt: one "kind key value" line each, tabs and newlines escaped.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        internal static void Reload(string dataPath)
        {
            values.Clear();
            file = Path.Combine(dataPath, "PlayerPrefs.txt");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unescape(p[1]), v = Unescape(p[2]);
                if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                else values[key] = v;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }

        /// <summary>
        /// Every change is written to the file at once. Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, object value) { values[key] = value; Save(); }
        public static void Save()
        {
            if (file == null) return;
            StringBuilder b = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in values)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                b.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t')
                 .Append(Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            File.WriteAllText(file, b.ToString());
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        /// <summary>
        /// A key stored with another kind of value gives the default. For example, GetInt on a
        /// float key returns defaultValue.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }

        // A Player option: an int or float if the text is one, else a string.
        internal static void SetOption(string key, string text)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) values[key] = i;
            else if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) values[key] = f;
            else values[key] = text;
            Save();
        }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string prefix, object message)
        {
            lock (gate) Console.WriteLine(prefix + (message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture)));
        }
        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored, and the message is only written to the console. In the
        /// editor, Unity uses the context to highlight that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }

    // Assets under <assets>/Resources: prefabs, materials, images, text and fonts.
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly string[] extensions = { ".prefab", ".mat", ".png", ".jpg", ".txt", ".font" };
        static readonly Type[] kinds = { typeof(GameObject), typeof(Material), typeof(Texture2D), typeof(Texture2D), typeof(TextAsset), typeof(Font) };

        internal static void Reset() { loaded.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string basePath = Path.Combine(Application.dataPath, "Resources", path);
            for (int i = 0; i < extensions.Length; i++)
            {
                string file = basePath + extensions[i];
                // Files are read from disk in the order of extensions, and the first one that
                // exists and has an assignable kind wins. Unity loads from its built assets.
                if (!systemTypeInstance.IsAssignableFrom(kinds[i]) || !File.Exists(file)) continue;
                if (loaded.TryGetValue(file, out Object o) && o) return o;
                switch (extensions[i])
                {
                    case ".prefab": o = SceneFile.LoadPrefab(file); break;
                    case ".mat": o = Material.StandInLoad(file); break;
                    case ".txt": o = new TextAsset(File.ReadAllText(file)); break;
                    // A .font file yields an empty Font and its contents are never read. Unity
                    // would load the real font asset.
                    case ".font": o = new Font(); break;
                    default: o = Texture2D.StandInLoad(file); break;
                }
                if (o == null) return null;
                if (!(o is GameObject)) o.name = Path.GetFileName(path);
                return loaded[file] = o;
            }
            return null;
        }

        /// <summary>
        /// Nothing is unloaded, and the operation is already done. Unity frees unreferenced assets
        /// over time.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    // IMGUI draws nothing in the stand-in.
    public static class GUILayout
    {
        public static void Label(string text) { }
    }
}
