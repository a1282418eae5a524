// Stand-in for Unity's built-in components (colliders, Physics.Raycast, renderers, audio, Animator, Camera, Canvas) as plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace = 2 }
    public enum AudioRolloffMode { Logarithmic, Custom = 2 }
    public enum AudioSourceCurveType { CustomRolloff }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        // Slab test against the world bounds of every enabled collider on an active object, nearest first.
        // A ray that starts inside a collider does not hit it, as in Unity. UseGlobal hits triggers, as
        // Unity's default physics settings do.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            bool triggers = queryTriggerInteraction != QueryTriggerInteraction.Ignore;
            var hits = new List<RaycastHit>();
            // Every collider is tested by its axis-aligned world bounds, so a rotated box can be
            // hit in the empty space around its corners, where Unity's exact shape test would
            // miss.
            foreach (var c in Object.Live(typeof(Collider), false, true).Cast<Collider>())
            {
                if (!c.enabled || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = d });
            }
            // Hits are sorted nearest first here, while Unity's RaycastAll returns them in no
            // guaranteed order.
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
        /// <summary>
        /// Any collider other than a BoxCollider gets zero-size bounds at its position, so a ray
        /// almost never hits it, unlike Unity's real collider shapes.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public partial class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => Physics.WorldBounds(transform, center, size);
    }

    public partial class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }
    public partial class MeshRenderer : Renderer { }
    public partial class SkinnedMeshRenderer : Renderer { }
    public partial class MeshFilter : Component { public Mesh sharedMesh; }

    // Nothing is heard: an audio source is its settings.
    public partial class AudioSource : Behaviour
    {
        public AudioMixerGroup outputAudioMixerGroup;
        public float spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f;
        public bool playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        readonly Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => _curves[type] = curve;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => _curves.TryGetValue(type, out var c) ? c : new AnimationCurve();
    }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => _bools[name] = value;
    }

    public partial class Camera : Behaviour { }

    public partial class Canvas : Behaviour { public RenderMode renderMode; }
    public partial class CanvasGroup : Behaviour { public float alpha = 1f; }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object { }
}
