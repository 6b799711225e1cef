// Stand-in for the Unity engine: textures with real pixels (StbImageSharp / StbImageWriteSharp), materials,
// shaders, meshes, fonts, text assets, render textures and Graphics.Blit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, PVRTC_RGB4 = 32 }
    public enum TextureWrapMode { Repeat, Clamp }

    // Pixels are kept bottom row first, as Unity's GetPixels order them.
    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public TextureWrapMode wrapMode { get; set; }

        internal void Allocate(int width, int height) { w = width; h = height; pixels = new Color32[width * height]; }

        // Nearest-pixel copy, scaled to this texture's size.
        internal void CopyFrom(Texture src)
        {
            if (src == null || src.w == 0 || src.h == 0) return;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = src.pixels[(y * src.h / h) * src.w + x * src.w / w];
        }

        internal string StandInDescribe()
        {
            return w + "x" + h + (pixels.Length > 0 ? " " + pixels[0].ToHex() : "");
        }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipmap flag is ignored and no mip levels are kept. The format only matters for
        /// RGB24, whose alpha is forced to 255, and every format is stored as uncompressed 32-bit
        /// pixels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.format = format; Allocate(width, height); }

        // Used by Resources.Load for Assets/Resources/<Name>.png|.jpg.
        public static Texture2D StandInLoad(string filePath)
        {
            Texture2D t = new Texture2D(2, 2);
            t.name = Path.GetFileNameWithoutExtension(filePath);
            t.LoadImage(File.ReadAllBytes(filePath));
            return t;
        }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            Allocate(img.Width, img.Height);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int s = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = Fix(new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]));
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 c = pixels[(h - 1 - y) * w + x];
                    int d = (y * w + x) * 4;
                    data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
                }
            using (MemoryStream ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        Color32 Fix(Color32 c) { if (format == TextureFormat.RGB24) c.a = 255; return c; }
        int Coord(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return Mathf.Clamp(v, 0, size - 1);
            v %= size; return v < 0 ? v + size : v;
        }

        public Color GetPixel(int x, int y) { return w == 0 ? new Color() : pixels[Coord(y, h) * w + Coord(x, w)]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = Fix(c); }
        public Color[] GetPixels() { return GetPixels(0); }
        /// <summary>
        /// The mip level is ignored, and the full-size pixels are always returned. Unity returns
        /// the pixels of that level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return Array.ConvertAll(pixels, c => (Color)c); }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { SetPixels32(Array.ConvertAll(colors, c => (Color32)c)); }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) { Debug.LogError("SetPixels called with invalid number of pixels in the array"); return; }
            for (int i = 0; i < colors.Length; i++) pixels[i] = Fix(colors[i]);
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// All Apply calls do nothing, and makeNoLongerReadable is ignored, so pixels stay readable
        /// here. Unity uploads to the GPU and, with that flag, drops the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        // Like Unity's, the contents after a resize are undefined; here they are cleared.
        public bool Resize(int width, int height) { Allocate(width, height); return true; }

        // The stand-in draws nothing: the screen is a blank (opaque black) frame.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < destY + (int)source.height; y++)
                for (int x = destX; x < destX + (int)source.width; x++)
                    if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = new Color32(0, 0, 0, 255);
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored and no depth buffer exists. Unity allocates one for a
        /// non-zero depth.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { Allocate(width, height); }
    }

    public static class Graphics
    {
        // No shaders run here: the material is not applied, the pixels are copied (to the screen, dest null: nothing kept).
        public static void Blit(Texture source, RenderTexture dest, Material mat) { if (dest != null) dest.CopyFrom(source); }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            lock (known)
            {
                // Any name gives a shader, made on first request and shared afterwards, so it is
                // never null. Unity returns null for a shader it cannot find.
                if (!known.TryGetValue(name, out Shader s)) known[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        internal Renderer owner; // the renderer whose `material` made this copy
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyProperties(source, this);
        }
        static void CopyProperties(Material from, Material to)
        {
            to.colors = new Dictionary<string, Color>(from.colors);
            to.floats = new Dictionary<string, float>(from.floats);
            to.textures = new Dictionary<string, Texture>(from.textures);
            to.scales = new Dictionary<string, Vector2>(from.scales);
        }
        protected internal override Object StandInClone()
        {
            Material m = (Material)base.StandInClone();
            CopyProperties(this, m);
            m.owner = null;
            return m;
        }

        // Used by Resources.Load for Assets/Resources/<Name>.mat (lines key=value; see the README).
        public static Material StandInLoad(string filePath)
        {
            Material m = new Material((Shader)null) { name = Path.GetFileNameWithoutExtension(filePath) };
            foreach (string raw in File.ReadAllLines(filePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (eq <= 0 || line.StartsWith("//")) continue;
                string key = line.Substring(0, eq).Trim(), val = line.Substring(eq + 1).Trim();
                if (key == "shader") m.shader = Shader.Find(val);
                else if (val.StartsWith("@")) m.SetTexture(key, Resources.Load(val.Substring(1)) as Texture);
                else if (val.Contains(","))
                {
                    float[] p = Array.ConvertAll(val.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
                    m.SetColor(key, new Color(p[0], p[1], p[2], p.Length > 3 ? p[3] : 1f));
                }
                else m.SetFloat(key, float.Parse(val, CultureInfo.InvariantCulture));
            }
            return m;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string prop, Color c) { colors[prop] = c; }
        public Color GetColor(string prop) { return colors.TryGetValue(prop, out Color c) ? c : new Color(0, 0, 0, 0); }
        public void SetFloat(string prop, float f) { floats[prop] = f; }
        public float GetFloat(string prop) { return floats.TryGetValue(prop, out float f) ? f : 0f; }
        public void SetTexture(string prop, Texture t) { textures[prop] = t; }
        public Texture GetTexture(string prop) { return textures.TryGetValue(prop, out Texture t) ? t : null; }
        public void SetTextureScale(string prop, Vector2 s) { scales[prop] = s; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        /// <summary>
        /// This is a plain field with no check. Unity rejects triangle indices that point past the
        /// vertex count.
        /// </summary>
        public int[] triangles = new int[0];
        public Bounds bounds;
        // Assigning vertices recalculates the bounds, as in Unity.
        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value ?? new Vector3[0]; RecalculateBounds(); } }
        public int vertexCount { get { return verts.Length; } }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class Font : Object
    {
        public Material material { get; set; }
        public Font() { }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return (byte[])data.Clone(); } }
    }
}
