// Stand-in for Unity's built-in components (colliders, Physics.Raycast, renderers, audio, Animator, Camera, Canvas) as plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider?.transform;
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        // Slab test against the world bounds of every enabled collider on an active object, nearest first.
        // A ray that starts inside a collider does not hit it, as in Unity.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var hits = new List<RaycastHit>();
            foreach (var c in Object.Live(typeof(Collider), false, true).Cast<Collider>())
            {
                if (!c.enabled || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = -ray.direction });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // World AABB of a local box (center, size) under a transform.
        internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center - h), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z)));
            return b;
        }
    }

    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public partial class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => Physics.WorldBounds(transform, center, size);
    }

    public partial class Rigidbody : Component { public bool isKinematic, useGravity = true; public Vector3 velocity; }

    public partial class Renderer : Component
    {
        Material[] _mats = new Material[1];
        bool _instanced;
        public bool enabled = true, forceRenderingOff, receiveShadows = true;
        public int sortingOrder;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Material sharedMaterial { get => _mats.Length > 0 ? _mats[0] : null; set { if (_mats.Length == 0) _mats = new Material[1]; _mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])_mats.Clone(); set => _mats = value != null ? (Material[])value.Clone() : new Material[0]; }
        // Reading material(s) gives this renderer its own copies, as Unity does.
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; _instanced = true; } }
        public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; _instanced = true; } }
        void Instance() { if (_instanced) return; _instanced = true; for (int i = 0; i < _mats.Length; i++) if (_mats[i] != null) _mats[i] = new Material(_mats[i]) { name = _mats[i].name + " (Instance)" }; }
        protected virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds bounds { get { var m = BoundsMesh; return m != null ? Physics.WorldBounds(transform, m.bounds.center, m.bounds.size) : new Bounds(transform.position, Vector3.zero); } }
    }
    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        protected override Mesh BoundsMesh => sharedMesh;
    }
    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public partial class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f, pitch = 1f, spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f, time;
        public bool loop, playOnAwake = true, mute, isPlaying;
        public AudioRolloffMode rolloffMode;
        readonly Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        /// <summary>Stand-in only: clips given to PlayOneShot, in order (nothing is heard).</summary>
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) PlayedOneShots.Add(clip); }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[type] = curve;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => _curves.TryGetValue(type, out var c) ? c : new AnimationCurve();
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> _p = new Dictionary<string, object>();
        public float speed = 1f;
        public void SetBool(string name, bool value) => _p[name] = value;
        public bool GetBool(string name) => _p.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => _p[name] = value;
        public float GetFloat(string name) => _p.TryGetValue(name, out var v) && v is float f ? f : 0;
        public void SetInteger(string name, int value) => _p[name] = value;
        public int GetInteger(string name) => _p.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => _p[name] = true;
        public void ResetTrigger(string name) => _p.Remove(name);
    }

    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
        public int cullingMask = -1;
        public bool orthographic;
        public static Camera main => Object.Live(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");
    }

    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public bool overrideSorting;
        public float scaleFactor = 1f;
    }
    public partial class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object { }
    public partial class AudioMixer : Object { }
}
