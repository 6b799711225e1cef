// Stand-in for the Unity engine: GameObject (components, activity, Find, SendMessage).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public sealed class GameObject : Object
    {
        // Scene objects in creation order (prefab templates are not in it).
        internal static readonly List<GameObject> all = new List<GameObject>();
        // While above zero, new components wait to be woken (scene load, Instantiate).
        internal static int asleep;
        // Set while a prefab template is built.
        internal static bool makingTemplate;

        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true, keepOnLoad, template;
        readonly Transform tr;
        string tagField = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            template = makingTemplate;
            tr = new Transform();
            tr.go = this;
            components.Add(tr);
            if (!template) all.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an
        /// error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return tagField; } set { tagField = value; } }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfField && (tr.parentT == null || tr.parentT.go.activeInHierarchy); }
        }

        /// <summary>
        /// Activation here sends only Awake, to components not yet woken, and deactivation only
        /// stops coroutines. Unlike Unity, no OnEnable or OnDisable message reaches the behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (!was && activeInHierarchy) Wake();
            else if (was && !activeInHierarchy) Sleep();
        }

        // Awake for components not yet woken, on this active object and its active children.
        internal void Wake()
        {
            if (template || asleep > 0 || !activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed || c.awoken || c.go != this) continue;
                c.awoken = true;
                if (c is MonoBehaviour mb) Messages.Send(mb, "Awake", null);
            }
            foreach (Transform ch in tr.children.ToArray()) ch.go.Wake();
        }

        // Deactivation stops the coroutines of this object and its children.
        internal void Sleep()
        {
            foreach (Component c in components.ToArray()) if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            foreach (Transform ch in tr.children.ToArray()) ch.go.Sleep();
        }

        internal override void StandInDestroy()
        {
            if (destroyed) return;
            foreach (Transform ch in tr.children.ToArray()) ch.go.StandInDestroy();
            tr.SetParentRaw(null);
            all.RemoveAll(g => ReferenceEquals(g, this));
            // Destroying sends no OnDisable or OnDestroy message to the behaviours, unlike Unity,
            // which calls OnDestroy on those that were awoken.
            foreach (Component c in components.ToArray()) c.StandInRemove();
            destroyed = true;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return tr;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req).requiredBy = type;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            c.StandInAdded();
            // A new component on an active object gets Awake at once but not OnEnable, which Unity
            // sends to an enabled behaviour right after Awake.
            if (asleep == 0 && !template && activeInHierarchy) { c.awoken = true; if (c is MonoBehaviour mb) Messages.Send(mb, "Awake", null); }
            return c;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : Component
        {
            List<T> r = new List<T>();
            foreach (Component c in components) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> r = new List<T>();
            Collect(this, includeInactive, r);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> r) where T : Component
        {
            if (includeInactive || g.activeInHierarchy) foreach (Component c in g.components) if (c is T t) r.Add(t);
            foreach (Transform ch in g.tr.children) Collect(ch.go, includeInactive, r);
        }

        // A path with '/' names the object and its parents (a leading '/' means from the root).
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in all)
            {
                if (!g.activeInHierarchy) continue;
                Transform t = g.tr;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.go.name == parts[i]) { t = t.parentT; i--; }
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) received |= Messages.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is ignored and a missing receiver is never reported, whereas
            // Unity with RequireReceiver logs an error when no object in the hierarchy has the
            // method.
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (Transform ch in tr.children.ToArray()) ch.go.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject CreatePrimitive(PrimitiveType type) { return Primitives.Create(type); }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
    }

    // Unity's messages: methods found by name, private ones and those of base classes too.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= (name == "OnRenderImage" ? 2 : 1)) { found = m; break; }
            cache[(type, name)] = found;
            return found;
        }

        // Calls the method with the value if it takes one; a coroutine method is started.
        internal static bool Send(MonoBehaviour b, string name, object value)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            Call(b, m, ps.Length == 0 ? null : new object[] { Coerce(value, ps[0].ParameterType) });
            return true;
        }

        internal static void Call(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(b, args) is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        internal static object Coerce(object value, Type type)
        {
            if (value == null || !type.IsInstanceOfType(value) && !(value is IConvertible))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            try { return type.IsEnum ? Enum.Parse(type, value.ToString(), true) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
            catch (Exception) { return type.IsValueType ? Activator.CreateInstance(type) : null; }
        }
    }
}
