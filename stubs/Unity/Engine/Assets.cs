// Stand-in for Unity's assets as plain data (Texture2D, Sprite, Material, Shader, Mesh, AudioClip, AnimationCurve, ImageConversion), Application, Debug, scenes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Bilinear = 1 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    public partial class Texture2D : Texture
    {
        Color32[] _px;
        public Texture2D(int width, int height) => Reinitialize(width, height);
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Reinitialize(width, height);
        internal void Reinitialize(int width, int height) { this.width = width; this.height = height; _px = new Color32[Math.Max(0, width * height)]; }
        public void SetPixels32(Color32[] colors) { if (colors.Length != _px.Length) throw new ArgumentException("Array size must match the texture size."); Array.Copy(colors, _px, _px.Length); }
        // Nothing is uploaded to a GPU, so there is nothing to do.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public static partial class ImageConversion
    {
        static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        // Reads the size from the PNG's IHDR chunk; the pixels stay blank (nothing is drawn). False on non-PNG data.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)
                || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = BigEndian(data, 16), h = BigEndian(data, 20);
            if (w <= 0 || h <= 0) return false;
            tex.Reinitialize(w, h);
            return true;
        }
        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture };
    }

    public partial class Shader : Object
    {
        internal readonly HashSet<string> properties = new HashSet<string>();
        // The game's shader, with the property names the plug-in and the game stand-ins use.
        static readonly Shader Lit = new Shader { name = "HDRP/Lit", properties = { "_BaseColor", "_BaseColorMap", "_Color", "_MainTex" } };
        public static Shader Find(string name) => name == Lit.name ? Lit : null;
    }

    public partial class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader;
        internal static readonly Material DefaultMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "Default-Material" };
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; _props = new Dictionary<string, object>(source._props); }
        public Color color { set => SetColor("_Color", value); }
        public bool HasProperty(string name) => _props.ContainsKey(name) || (shader != null && shader.properties.Contains(name));
        public void SetColor(string name, Color v) => _props[name] = v;
        public void SetTexture(string name, Texture v) => _props[name] = v;
        public Texture GetTexture(string name) => _props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetFloat(string name, float v) => _props[name] = v;
        public void EnableKeyword(string k) => _props["keyword:" + k] = true;
    }

    public partial class Mesh : Object
    {
        public Bounds bounds;
        static Mesh _cube;
        // The built-in cube mesh is a shared asset, one unit on each side as Unity's.
        internal static Mesh Cube => _cube ??= new Mesh { name = "Cube", bounds = new Bounds(Vector3.zero, Vector3.one) };
    }

    public partial class AudioClip : Object { }

    public partial class AnimationCurve { }

    public enum SystemLanguage { English = 10, Portuguese = 28, Unknown = 43 }

    public static partial class Application
    {
        // From the two-letter ISO code of the current UI culture (the current culture when that is invariant).
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Equals(CultureInfo.InvariantCulture)) c = CultureInfo.CurrentCulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "pt": return SystemLanguage.Portuguese;
                    case "en": case "iv": return SystemLanguage.English; // "iv": the invariant culture
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public static partial class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public Scene(int handle) { this.handle = handle; }
        public int handle { get; }
    }

    /// <summary>Loaded scenes as plain data: the game's main scene, "SampleSceneRelay", loaded anew (with a new
    /// handle) by each EngineLoop.Reset. Loading lays out no objects (the host does that).</summary>
    public static partial class SceneManager
    {
        static readonly List<Scene> Scenes = new List<Scene>();
        static int _nextHandle = 1000;
        static SceneManager() => ResetScenes();
        internal static void ResetScenes() { Scenes.Clear(); Scenes.Add(new Scene(_nextHandle += 2)); }
        public static int sceneCount => Scenes.Count;
        public static Scene GetSceneAt(int index) => Scenes[index];
    }
}
