// Stand-in for Unity's player on the device: starts the first scene, runs frames in Unity's order,
// takes the device's input and prints what the screen shows (for the Player host and the tests).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Player
    {
        public class Options
        {
            public int width = 768, height = 1024;
            public float dpi = 132f;
            public string srcValue = "";
            public bool offline;
            public Dictionary<string, string> prefs = new Dictionary<string, string>();
        }

        static readonly List<Task> requests = new List<Task>();
        static readonly Dictionary<int, Vector2> lastTouch = new Dictionary<int, Vector2>();
        static Touch[] nextTouches;

        public static void Start(string firstScene, string assetsPath, string dataPath) { Start(firstScene, assetsPath, dataPath, new Options()); }
        public static void Start(string firstScene, string assetsPath, string dataPath, Options options)
        {
            foreach (GameObject g in GameObject.all.ToArray()) if (g) g.StandInDestroy();
            GameObject.all.Clear();
            GameObject.asleep = 0;
            Object.pendingDestroy.Clear();
            Coroutines.Reset();
            Resources.Reset();
            SceneFile.Reset();
            Device.Clear();
            lock (requests) requests.Clear();

            Application.dataPath = Path.GetFullPath(assetsPath);
            Application.persistentDataPath = Path.GetFullPath(dataPath);
            Application.temporaryCachePath = Path.GetFullPath(Path.Combine(dataPath, "cache"));
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
            Application.srcValue = options.srcValue ?? "";
            SetOnline(!options.offline);

            Time.time = Time.deltaTime = Time.levelStart = 0f;
            UnityEngine.Screen.width = options.width;
            UnityEngine.Screen.height = options.height;
            UnityEngine.Screen.dpi = options.dpi;
            UnityEngine.Screen.orientation = ScreenOrientation.AutoRotation;
            Input.deviceOrientation = options.width > options.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
            Input.current = new Touch[0];
            nextTouches = null;
            lastTouch.Clear();
            TouchScreenKeyboard.open = null;
            TouchScreenKeyboard.hideInput = false;

            PlayerPrefs.Reload(Application.persistentDataPath);
            foreach (KeyValuePair<string, string> kv in options.prefs) PlayerPrefs.SetOption(kv.Key, kv.Value);

            SceneFile.Load(firstScene, false);
        }

        // One frame: input, Start, Update, coroutines, LateUpdate, OnGUI, cameras' image effects,
        // end-of-frame coroutines, destroys, then a scene load that was asked for.
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            TakeTouches(dt);
            foreach (MonoBehaviour mb in Live())
                if (!mb.started && mb.awoken && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start", null);
                }
            // No FixedUpdate is sent at any point in the frame, unlike Unity, which calls it on
            // its fixed timestep before Update.
            Call("Update");
            Coroutines.ResumeFrame();
            Call("LateUpdate");
            // OnGUI goes out once and ahead of Render here, while Unity sends it after the
            // cameras' image effects and at least twice a frame (a layout pass and a repaint).
            Call("OnGUI");
            Render();
            Coroutines.ResumeEndOfFrame();
            Object.FlushDestroys();
            SceneFile.LoadPending();
        }

        static List<MonoBehaviour> Live()
        {
            List<MonoBehaviour> r = new List<MonoBehaviour>();
            foreach (GameObject g in GameObject.all.ToArray())
                if (g.activeInHierarchy) foreach (Component c in g.components) if (c is MonoBehaviour mb) r.Add(mb);
            return r;
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour mb in Live())
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Send(mb, message, null);
        }

        static void Send(string message, object value)
        {
            foreach (MonoBehaviour mb in Live()) if (!mb.destroyed) Messages.Send(mb, message, value);
        }

        // No picture is drawn: each enabled camera's image effects get a blank frame, one after another.
        static void Render()
        {
            foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
            {
                Camera cam = (Camera)o;
                if (!cam.enabled) continue;
                RenderTexture frame = null;
                foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                {
                    MethodInfo m = Messages.Find(mb.GetType(), "OnRenderImage");
                    if (!mb.enabled || m == null || m.GetParameters().Length != 2) continue;
                    if (frame == null) frame = new RenderTexture(UnityEngine.Screen.width, UnityEngine.Screen.height, 24);
                    RenderTexture dst = new RenderTexture(UnityEngine.Screen.width, UnityEngine.Screen.height, 24);
                    Messages.Call(mb, m, new object[] { frame, dst });
                    frame = dst;
                }
            }
        }

        public static void SetTouches(params Touch[] touches) { nextTouches = touches; }
        public static void SetTouches(TouchPhase phase, params Vector2[] positions)
        {
            Touch[] t = new Touch[positions.Length];
            for (int i = 0; i < t.Length; i++) t[i] = new Touch { fingerId = i, position = positions[i], phase = phase, tapCount = 1 };
            nextTouches = t;
        }

        // The touches given for this frame, their movement measured from the finger's last place.
        static void TakeTouches(float dt)
        {
            // Touches last one frame: unless SetTouches is called again, the next frame has none,
            // whereas on a device a finger held down keeps giving a touch each frame (Stationary
            // or Moved).
            Touch[] t = nextTouches ?? new Touch[0];
            nextTouches = null;
            for (int i = 0; i < t.Length; i++)
            {
                if (t[i].deltaTime == 0f) t[i].deltaTime = dt;
                if (t[i].deltaPosition == Vector2.zero && t[i].phase != TouchPhase.Began && lastTouch.TryGetValue(t[i].fingerId, out Vector2 last))
                    t[i].deltaPosition = t[i].position - last;
                if (t[i].phase == TouchPhase.Ended || t[i].phase == TouchPhase.Canceled) lastTouch.Remove(t[i].fingerId);
                else lastTouch[t[i].fingerId] = t[i].position;
            }
            Input.current = t;
        }

        public static bool SetKeyboardText(string text)
        {
            if (TouchScreenKeyboard.open == null) return false;
            TouchScreenKeyboard.open.text = text;
            return true;
        }

        public static void SetOnline(bool online)
        {
            Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        }

        // The device turns; the screen turns with it only while UnityEngine.Screen.orientation is AutoRotation.
        public static void SetOrientation(DeviceOrientation orientation)
        {
            Input.deviceOrientation = orientation;
            if (UnityEngine.Screen.orientation != ScreenOrientation.AutoRotation) return;
            if (orientation == DeviceOrientation.Portrait || orientation == DeviceOrientation.PortraitUpsideDown) UnityEngine.Screen.Turn(true);
            else if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) UnityEngine.Screen.Turn(false);
        }

        public static void Pause() { Send("OnApplicationPause", true); }
        public static void Resume() { Send("OnApplicationPause", false); }
        public static void Quit() { Send("OnApplicationQuit", null); }

        // A full path from the root, else the first active object whose path ends so.
        public static GameObject FindObject(string path)
        {
            return GameObject.Find("/" + path.TrimStart('/')) ?? GameObject.Find(path);
        }

        public static void TrackRequest(Task task) { lock (requests) requests.Add(task); }

        // Waits (up to maxMs) for the downloads in flight; true when none is left.
        public static bool WaitForRequests(int maxMs)
        {
            Task[] open;
            lock (requests) { requests.RemoveAll(t => t.IsCompleted); open = requests.ToArray(); }
            if (open.Length == 0) return true;
            try { Task.WaitAll(open, maxMs); } catch (AggregateException) { }
            lock (requests) { requests.RemoveAll(t => t.IsCompleted); return requests.Count == 0; }
        }

        // The active objects as an indented tree with their components' state, then what the device showed.
        public static string Screen(string path)
        {
            StringBuilder b = new StringBuilder();
            if (path != null)
            {
                GameObject g = FindObject(path);
                if (g == null) return "no object " + path + "\n";
                Dump(g, 0, b);
            }
            else
                foreach (GameObject g in GameObject.all.ToArray())
                    if (g.transform.parent == null && g.activeInHierarchy) Dump(g, 0, b);
            lock (Device.Shown) foreach (string line in Device.Shown) b.Append("[device] ").Append(line).Append('\n');
            return b.ToString();
        }

        static void Dump(GameObject g, int depth, StringBuilder b)
        {
            b.Append(' ', depth * 2).Append(g.name);
            bool solid = false;
            foreach (Component c in g.components)
            {
                string s = c.StandInState();
                if (s != null) b.Append(" [").Append(s).Append(']');
                solid |= c is Renderer || c is MeshFilter;
            }
            if (solid)
            {
                Transform t = g.transform;
                b.Append(" pos=").Append(F(t.position)).Append(" rot=").Append(F(t.eulerAngles)).Append(" scale=").Append(F(t.localScale));
            }
            b.Append('\n');
            foreach (Transform ch in g.transform.children.ToArray())
                if (ch.gameObject.activeSelf) Dump(ch.gameObject, depth + 1, b);
        }

        static string F(Vector3 v)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.x, v.y, v.z);
        }
    }
}
