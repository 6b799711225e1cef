// Stand-in for the Unity engine: renderers, mesh filters, text meshes, cameras, colliders, raycasts, layers,
// primitives. Nothing is drawn; bounds, rays and hits are computed from the transforms.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Only Cube is defined in this stub; Unity's enum also has Sphere, Capsule, Cylinder, Plane
    /// and Quad.
    /// </summary>
    public enum PrimitiveType { Cube = 3 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }

    static class WorldSpace
    {
        // Local point of t's object to world space, through the whole parent chain.
        internal static Vector3 Point(Transform t, Vector3 p)
        {
            for (; t != null; t = t.parent) p = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, p);
            return p;
        }
        // World axis-aligned box around a local box.
        internal static Bounds Box(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            Bounds b = new Bounds(Point(t, c - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(Point(t, c + new Vector3((i & 1) != 0 ? -e.x : e.x, (i & 2) != 0 ? -e.y : e.y, (i & 4) != 0 ? -e.z : e.z)));
            return b;
        }
    }

    public class Renderer : Component
    {
        Material shared;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get { return shared; } set { shared = value; } }
        // Reading it makes this renderer's own copy of a material it did not create itself, as Unity does.
        public Material material
        {
            get
            {
                if (shared != null && shared.owner != this) shared = new Material(shared) { name = shared.name + " (Instance)", owner = this };
                return shared;
            }
            set { shared = value; }
        }
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh m = mf == null ? null : mf.sharedMesh;
                return WorldSpace.Box(transform, m == null ? new Bounds() : m.bounds);
            }
        }
        public override string StandInState()
        {
            Texture t = shared == null ? null : shared.mainTexture;
            return (enabled ? "" : "hidden ") + "tex=" + (t == null ? "none" : t.StandInDescribe());
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Reading mesh here returns the shared mesh itself, unlike Unity, which on first read
        /// gives the filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
        public override string StandInState() { return sharedMesh == null ? "mesh=none" : "mesh=" + (sharedMesh.name == "" ? "?" : sharedMesh.name) + " v=" + sharedMesh.vertexCount; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public void SetVertexCount(int count) { Array.Resize(ref points, count); }
        public void SetPosition(int index, Vector3 p) { points[index] = p; }
        public override string StandInState() { return "line " + string.Join(" ", Array.ConvertAll(points, p => p.ToString())); }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public float characterSize { get; set; } = 1;
        public int fontSize { get; set; }
        public override string StandInState() { return "text=" + text; }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
            float nx = 2f * pos.x / w - 1f, ny = 2f * pos.y / h - 1f;
            Quaternion rot = transform.rotation;
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 dir = rot * new Vector3(nx * tan * w / h, ny * tan, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public override string StandInState()
        {
            return string.Format(CultureInfo.InvariantCulture, "camera{0} fov={1}", enabled ? "" : " off", fieldOfView);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual Bounds LocalBounds { get { return new Bounds(); } }
        public Bounds bounds { get { return WorldSpace.Box(transform, LocalBounds); } }
        public override string StandInState() { return "collider" + (enabled ? "" : " off") + " bounds=" + bounds; }
    }

    public sealed class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one;
        bool fitted;
        // Sized to the object's mesh when first used (the mesh is on the object when the collider is added).
        void Fit()
        {
            if (fitted || gameObject == null) return;
            fitted = true;
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) { c = mf.sharedMesh.bounds.center; s = mf.sharedMesh.bounds.size; }
        }
        public Vector3 center { get { Fit(); return c; } set { Fit(); c = value; } }
        public Vector3 size { get { Fit(); return s; } set { Fit(); s = value; } }
        internal override Bounds LocalBounds { get { Fit(); return new Bounds(c, s); } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
        }

        // Nearest enabled collider of an active object whose layer bit is in the mask (ray against world boxes).
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hit = new RaycastHit();
            bool found = false;
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (!c.enabled || !c.gameObject.activeInHierarchy || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                // The ray is tested against the collider's world axis-aligned box, so a rotated
                // BoxCollider is hit over a larger area than in Unity, which tests the oriented
                // box.
                if (c.bounds.IntersectRay(ray, out float d) && d <= distance && (!found || d < hit.distance))
                {
                    found = true;
                    hit = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c };
                }
            }
            return found;
        }
    }

    public struct LayerMask
    {
        // Project setting (Tags and Layers): Unity's built-in layers plus the project's user layer GroundPlane.
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "GroundPlane", 9 },
        };
        public static int NameToLayer(string name) { return name != null && layers.TryGetValue(name, out int l) ? l : -1; }
    }

    // GameObject.CreatePrimitive (engine core) calls Primitives.Create.
    public static class Primitives
    {
        public static GameObject Create(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = UnitCube();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" };
            go.AddComponent<BoxCollider>();
            return go;
        }

        static Mesh UnitCube()
        {
            List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> tri = new List<int>();
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            for (int f = 0; f < 6; f++)
            {
                Vector3 normal = axes[f % 3] * (f < 3 ? 1 : -1), a = axes[(f + 1) % 3], b = axes[(f + 2) % 3];
                if (f >= 3) { Vector3 t = a; a = b; b = t; }
                int i0 = v.Count;
                for (int k = 0; k < 4; k++)
                {
                    float sa = (k == 1 || k == 2) ? 0.5f : -0.5f, sb = k >= 2 ? 0.5f : -0.5f;
                    v.Add(normal * 0.5f + a * sa + b * sb);
                    n.Add(normal);
                    uv.Add(new Vector2(sa + 0.5f, sb + 0.5f));
                }
                tri.AddRange(new[] { i0, i0 + 2, i0 + 1, i0, i0 + 3, i0 + 2 });
            }
            Mesh m = new Mesh { name = "Cube" };
            m.vertices = v.ToArray();
            m.normals = n.ToArray();
            m.uv = uv.ToArray();
            m.triangles = tri.ToArray();
            return m;
        }
    }
}
