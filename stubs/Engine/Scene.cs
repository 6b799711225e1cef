// Stand-in for the Unity engine: scene and prefab loading from the plain files of Assets/Scenes and
// Assets/Resources (one object a line: PATH, then components with their field values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class SceneFile
    {
        static readonly string[] assemblies = { "Assembly-CSharp", "Plugins", "UnityEngine" };
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static string pendingName;
        static AsyncOperation pendingOp;

        internal static void Reset() { pendingName = null; pendingOp = null; }

        internal static AsyncOperation RequestLoad(string name)
        {
            // A second request before the frame's end replaces the first, and the first request's
            // AsyncOperation is then never marked done here; in Unity each requested load is
            // carried out.
            pendingName = name;
            return pendingOp = new AsyncOperation();
        }

        // End of frame: the scene that LoadLevelAsync asked for.
        internal static void LoadPending()
        {
            if (pendingName == null) return;
            string name = pendingName;
            AsyncOperation op = pendingOp;
            Reset();
            Load(name, true);
            // Progress goes straight to 1 at the end of the frame in which the load was asked for,
            // while Unity's async load raises it over the frames the load takes.
            op.progress = 1f;
            op.isDone = true;
        }

        internal static void Load(string name, bool sendLoaded)
        {
            foreach (GameObject g in GameObject.all.ToArray())
                if (g && g.transform.parent == null && !Kept(g)) g.StandInDestroy();
            string dir = Path.Combine(Application.dataPath, "Scenes");
            List<GameObject> made = Build(Path.Combine(dir, name + ".scene"), false);
            Application.loadedLevelName = name;
            Time.levelStart = Time.time;
            foreach (GameObject g in made) if (g && g.transform.parent == null) g.Wake();
            Object.FlushDestroys();   // what Awake destroyed (duplicate singletons) goes before the first frame
            if (!sendLoaded) return;
            List<string> names = new List<string>(Directory.GetFiles(dir, "*.scene"));
            names.Sort(StringComparer.Ordinal);
            // The level passed is the scene's place among the Scenes folder's files in ordinal
            // name order (for a.scene, b.scene and c.scene, b gets 1), whereas Unity passes the
            // scene's index in the build settings.
            int level = names.IndexOf(Path.Combine(dir, name + ".scene"));
            foreach (GameObject g in GameObject.all.ToArray())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) Messages.Send(mb, "OnLevelWasLoaded", level);
            }
        }

        static bool Kept(GameObject g)
        {
            if (g.keepOnLoad) return true;
            foreach (Transform t in g.transform.children) if (Kept(t.gameObject)) return true;
            return false;
        }

        // A prefab: a template kept out of the scene (never updated, found or woken).
        internal static GameObject LoadPrefab(string file)
        {
            List<GameObject> made = Build(file, true);
            return made.Count > 0 ? made[0] : null;
        }

        static List<GameObject> Build(string file, bool template)
        {
            Dictionary<string, GameObject> byPath = new Dictionary<string, GameObject>();
            List<GameObject> made = new List<GameObject>();
            List<(Component, string)> assignments = new List<(Component, string)>();
            GameObject.asleep++;
            GameObject.makingTemplate = template;
            try
            {
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("//")) continue;
                    List<string> tokens = Tokens(line);
                    string path = tokens[0];
                    int slash = path.LastIndexOf('/');
                    GameObject go = new GameObject(path.Substring(slash + 1));
                    if (slash > 0)
                    {
                        if (byPath.TryGetValue(path.Substring(0, slash), out GameObject parent)) go.transform.SetParentRaw(parent.transform);
                        else Debug.LogError(file + ": no parent for " + path);
                    }
                    byPath[path] = go;
                    made.Add(go);
                    for (int i = 1; i < tokens.Count; i++)
                    {
                        string tok = tokens[i];
                        if (tok == "active=false") go.activeSelfField = false;
                        else if (tok.StartsWith("layer=")) go.layer = int.Parse(tok.Substring(6), CultureInfo.InvariantCulture);
                        else if (tok.StartsWith("tag=")) go.tag = tok.Substring(4);
                        else
                        {
                            int brace = tok.IndexOf('{');
                            string typeName = brace < 0 ? tok : tok.Substring(0, brace);
                            Type type = FindType(typeName);
                            if (type == null) { Debug.LogError(file + ": unknown component " + typeName); continue; }
                            Component c = go.GetComponent(type);
                            if (c == null || c.GetType() != type || c.requiredBy == null && !(c is Transform)) c = go.AddComponent(type);
                            c.requiredBy = null;
                            if (brace >= 0)
                                foreach (string a in tok.Substring(brace + 1, tok.LastIndexOf('}') - brace - 1).Split(';'))
                                    if (a.Trim().Length > 0) assignments.Add((c, a.Trim()));
                        }
                    }
                }
            }
            finally
            {
                GameObject.asleep--;
                GameObject.makingTemplate = false;
            }
            foreach ((Component c, string a) in assignments)
            {
                int eq = a.IndexOf('=');
                try { Assign(c, a.Substring(0, eq).Trim(), a.Substring(eq + 1).Trim(), byPath); }
                catch (Exception e) { Debug.LogError(file + ": " + c.name + " " + c.GetType().Name + " " + a + ": " + e.Message); }
            }
            return made;
        }

        static List<string> Tokens(string line)
        {
            List<string> r = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= line.Length; i++)
            {
                char ch = i < line.Length ? line[i] : ' ';
                if (ch == '{') depth++;
                else if (ch == '}') depth--;
                else if (ch == ' ' && depth == 0)
                {
                    if (i > start) r.Add(line.Substring(start, i - start));
                    start = i + 1;
                }
            }
            return r;
        }

        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            foreach (string an in assemblies)
            {
                Assembly asm;
                try { asm = Assembly.Load(an); } catch (Exception) { continue; }
                foreach (Type c in asm.GetTypes())
                    if (c.Name == name && typeof(Component).IsAssignableFrom(c)) { t = c; break; }
                if (t != null) break;
            }
            return types[name] = t;
        }

        // Sets a field (public or private) or a settable property by name.
        static void Assign(Component c, string member, string text, Dictionary<string, GameObject> byPath)
        {
            // Unity's own loading fills only serialized fields (public, or private marked
            // SerializeField) and never properties; here any instance field or writable property
            // on the type or a base type can be set.
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(member, all);
                if (f != null) { f.SetValue(c, Value(text, f.FieldType, byPath)); return; }
                PropertyInfo p = t.GetProperty(member, all);
                if (p != null && p.CanWrite) { p.SetValue(c, Value(text, p.PropertyType, byPath)); return; }
            }
            throw new MissingMemberException(c.GetType().Name, member);
        }

        static object Value(string s, Type t, Dictionary<string, GameObject> byPath)
        {
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                string[] parts = s.Length == 0 ? new string[0] : s.Split('|');
                IList list = t.IsArray ? Array.CreateInstance(et, parts.Length) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < parts.Length; i++)
                {
                    object v = Value(parts[i].Trim(), et, byPath);
                    if (t.IsArray) list[i] = v; else list.Add(v);
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t) && s.StartsWith("@"))
            {
                Object o = Resources.Load(s.Substring(1), t);
                if (o == null) throw new FileNotFoundException("no resource " + s);
                return o;
            }
            if (typeof(Object).IsAssignableFrom(t) && s.StartsWith("#"))
            {
                if (!byPath.TryGetValue(s.Substring(1), out GameObject g)) throw new KeyNotFoundException("no object " + s);
                if (t.IsInstanceOfType(g)) return g;
                return g.GetComponent(t) ?? throw new MissingMemberException(s + " has no " + t.Name);
            }
            if (t == typeof(string) || t == typeof(object)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsPrimitive) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            if (t == typeof(AnimationCurve))
            {
                List<Keyframe> keys = new List<Keyframe>();
                foreach (string k in s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    float[] tv = Floats(k.Replace(':', ','));
                    keys.Add(new Keyframe(tv[0], tv[1]));
                }
                return new AnimationCurve(keys.ToArray());
            }
            float[] n = Floats(s);
            float At(int i, float d) { return i < n.Length ? n[i] : d; }
            if (t == typeof(Color)) return new Color(n[0], n[1], n[2], At(3, 1f));
            if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
            if (t == typeof(Vector3)) return new Vector3(n[0], n[1], At(2, 0f));
            if (t == typeof(Vector4)) return new Vector4(n[0], n[1], At(2, 0f), At(3, 0f));
            if (t == typeof(Quaternion)) return n.Length == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(n[0], n[1], n[2]);
            if (t == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            throw new NotSupportedException("no conversion to " + t.Name);
        }

        static float[] Floats(string s)
        {
            return Array.ConvertAll(s.Split(','), x => float.Parse(x.Trim(), CultureInfo.InvariantCulture));
        }
    }
}
