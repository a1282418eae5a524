// Stand-in for Unity's assets as plain data (Texture2D, Sprite, Material, Shader, Mesh, AudioClip, AnimationCurve, ImageConversion), Application, Debug, scenes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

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
        public TextureFormat format { get; private set; }
        public bool isReadable { get; internal set; } = true;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { format = textureFormat; Reinitialize(width, height); }
        public bool Reinitialize(int width, int height) { this.width = width; this.height = height; _px = new Color32[Math.Max(0, width * height)]; return true; }
        public void SetPixels32(Color32[] colors) { if (colors.Length != _px.Length) throw new ArgumentException("Array size must match the texture size."); Array.Copy(colors, _px, _px.Length); }
        public Color32[] GetPixels32() => (Color32[])_px.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) isReadable = false; }
        internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t._px = (Color32[])_px.Clone(); return t; }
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
            if (markNonReadable) tex.isReadable = false;
            return true;
        }
        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        // pivot is normalized; Unity keeps it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        internal readonly HashSet<string> properties = new HashSet<string>();
        static Shader()
        {
            Register("HDRP/Lit", "_BaseColor", "_BaseColorMap", "_Color", "_MainTex", "_EmissiveColor", "_NormalMap", "_Metallic", "_Smoothness");
            Register("TextMeshPro/Distance Field", "_FaceColor", "_MainTex", "_OutlineColor", "_OutlineWidth", "_OutlineSoftness", "_FaceDilate", "_UnderlayColor");
        }
        /// <summary>Stand-in only: declares a shader (by name and property names) that Shader.Find can return.</summary>
        public static Shader Register(string name, params string[] propertyNames)
        {
            var s = new Shader { name = name };
            foreach (var p in propertyNames) s.properties.Add(p);
            return Known[name] = s;
        }
        public static Shader Find(string name) => name != null && Known.TryGetValue(name, out var s) ? s : null;
    }

    public partial class Material : Object
    {
        Dictionary<string, object> _props = new Dictionary<string, object>();
        public Shader shader;
        internal static readonly Material DefaultMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "Default-Material" };
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { name = source.name; shader = source.shader; CopyPropertiesFromMaterial(source); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string name) => _props.ContainsKey(name) || (shader != null && shader.properties.Contains(name));
        public void SetColor(string name, Color v) => _props[name] = v;
        public Color GetColor(string name) => _props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture v) => _props[name] = v;
        public Texture GetTexture(string name) => _props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetFloat(string name, float v) => _props[name] = v;
        public float GetFloat(string name) => _props.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void EnableKeyword(string k) => _props["keyword:" + k] = true;
        public void DisableKeyword(string k) => _props.Remove("keyword:" + k);
        public bool IsKeywordEnabled(string k) => _props.ContainsKey("keyword:" + k);
        public void CopyPropertiesFromMaterial(Material m)
        {
            _props = new Dictionary<string, object>(m._props);
        }
        internal override Object CloneAsset() { var m = (Material)base.CloneAsset(); m.CopyPropertiesFromMaterial(this); return m; }
    }

    public partial class Mesh : Object
    {
        public Bounds bounds;
        static readonly Dictionary<PrimitiveType, Mesh> Primitives = new Dictionary<PrimitiveType, Mesh>();
        // The built-in primitive meshes are shared assets, sized as Unity's.
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (Primitives.TryGetValue(type, out var m)) return m;
            Vector3 size = type switch { PrimitiveType.Capsule => new Vector3(1, 2, 1), PrimitiveType.Cylinder => new Vector3(1, 2, 1), PrimitiveType.Plane => new Vector3(10, 0, 10), PrimitiveType.Quad => new Vector3(1, 1, 0), _ => Vector3.one };
            return Primitives[type] = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
        }
    }

    public partial class AudioClip : Object
    {
        public float length { get; set; }
    }

    public partial class AnimationCurve { }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew,
        Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak,
        Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi = 42, Unknown = 43
    }

    public static partial class Application
    {
        // Two-letter ISO code of the current UI culture (falling back to the current culture when invariant).
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Equals(CultureInfo.InvariantCulture)) c = CultureInfo.CurrentCulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "pt": return SystemLanguage.Portuguese;
                    case "en": case "iv": return SystemLanguage.English;
                    case "es": return SystemLanguage.Spanish;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "it": return SystemLanguage.Italian;
                    case "nl": return SystemLanguage.Dutch;
                    case "ru": return SystemLanguage.Russian;
                    case "pl": return SystemLanguage.Polish;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "zh": return SystemLanguage.Chinese;
                    case "uk": return SystemLanguage.Ukrainian;
                    case "tr": return SystemLanguage.Turkish;
                    case "sv": return SystemLanguage.Swedish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
        public static string version { get; set; } = "1.0";
    }

    public static partial class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene
    {
        public Scene(int handle, string name) { this.handle = handle; this.name = name; }
        public int handle { get; }
        public string name { get; }
        public bool isLoaded { get { int h = handle; return SceneManager.Scenes.Exists(s => s.handle == h); } }
    }

    /// <summary>Loaded scenes as plain data; a fresh start has one scene, "SampleSceneRelay" (the game's main
    /// scene). Loading lays out no objects (the host does that); unloading destroys the scene's root objects.</summary>
    public static partial class SceneManager
    {
        internal static readonly List<Scene> Scenes = new List<Scene>();
        static int _nextHandle = 1000;
        static SceneManager() => ResetScenes();
        internal static int ActiveHandle => Scenes.Count > 0 ? Scenes[0].handle : 0;
        internal static void ResetScenes() { Scenes.Clear(); LoadScene("SampleSceneRelay", LoadSceneMode.Additive); }
        public static int sceneCount => Scenes.Count;
        public static Scene GetSceneAt(int index) => Scenes[index];
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) foreach (var s in Scenes.ToArray()) UnloadSceneAsync(s.name);
            Scenes.Add(new Scene(_nextHandle += 2, sceneName));
        }
        public static void UnloadSceneAsync(string sceneName)
        {
            int i = Scenes.FindIndex(s => s.name == sceneName);
            if (i < 0) return;
            int h = Scenes[i].handle;
            foreach (var go in GameObject.All.ToArray()) if (!go.destroyed && go.transform.parentT == null && go.scene.handle == h) Object.Destroy(go);
            Scenes.RemoveAt(i);
        }
    }
}
