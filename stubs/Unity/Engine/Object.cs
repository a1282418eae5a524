// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject (Unity engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, DontSaveInEditor = 4, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None }
    public enum PrimitiveType { Cube = 3 }

    public partial class Object
    {
        static int _nextId;
        int _id = ++_nextId;
        string _name = "";
        internal bool destroyed;
        public HideFlags hideFlags;
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public int GetInstanceID() => _id;

        // A destroyed object compares equal to null, as Unity's native-backed objects do.
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && Dead(this);
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Clone(original, parent, instantiateInWorldSpace, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only game objects and components are copied here (nothing instantiates assets).
            GameObject src = original is GameObject g ? g : original is Component c ? c.gameObject : throw new NotSupportedException("Instantiate of an asset");
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(src, map);
            // References into the copied hierarchy point to the copies, as Unity's serializer remaps them.
            foreach (var pair in map) if (pair.Value is Component comp) Remap(comp, map);
            Transform rt = root.transform, st = src.transform;
            rt.parentT = null;
            if (parent != null && !worldStays && pos == null) { rt.SetParent(parent, false); }
            else
            {
                rt.localPosition = pos ?? st.position; rt.localRotation = rot ?? st.rotation;
                if (parent != null) rt.SetParent(parent, true);
            }
            root.name = src.name + "(Clone)";
            foreach (var go in map.Values.OfType<GameObject>().ToList())
                foreach (var comp in go.comps.ToList()) GameObject.Wake(comp);
            return original is GameObject ? root : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = (GameObject)src.MemberwiseCloneWithId();
            go.comps = new List<Component>();
            map[src] = go;
            GameObject.Register(go);
            foreach (var c in src.comps)
            {
                // Every field is copied, private and non-serialized ones included, and Remap below
                // rewrites those too. Unity's Instantiate copies only serialized fields, so
                // non-serialized fields of a Unity clone keep their defaults.
                var cc = (Component)c.MemberwiseCloneWithId();
                cc.gameObject = go; go.comps.Add(cc); map[c] = cc;
                if (cc is Behaviour b) b.ResetLifecycle();
                if (cc is Transform t) { t.children = new List<Transform>(); go.transformT = t; }
            }
            foreach (var child in src.transform.children)
            {
                var cg = CopyTree(child.gameObject, map);
                cg.transform.parentT = go.transform; go.transform.children.Add(cg.transform);
            }
            return go;
        }

        internal Object MemberwiseCloneWithId() { var o = (Object)MemberwiseClone(); o._id = ++_nextId; return o; }

        static void Remap(Component comp, Dictionary<Object, Object> map)
        {
            for (var t = comp.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Transform)) continue;
                    object v = f.GetValue(comp);
                    if (v is Object o) { if (map.TryGetValue(o, out var n)) f.SetValue(comp, n); }
                    else if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    {
                        var copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var n)) copy.SetValue(n, i);
                        f.SetValue(comp, copy);
                    }
                    else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)
                             && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var e in list) copy.Add(e is Object eo && map.TryGetValue(eo, out var n) ? n : e);
                        f.SetValue(comp, copy);
                    }
                }
        }

        /// <summary>
        /// Destruction happens at once here: the object compares equal to null and its OnDisable
        /// and OnDestroy run inside this call. Unity's Destroy only marks the object and destroys
        /// it after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        // No scene is unloaded here (EngineLoop.Reset destroys these too), so there is nothing to keep.
        public static void DontDestroyOnLoad(Object target) { }

        // Live objects: components and game objects of the registry, plus ScriptableObjects; objects flagged
        // DontSave (prefabs) are left out, as Unity's Find functions do.
        internal static IEnumerable<Object> Live(Type type, bool includeInactive, bool includeHidden = false)
        {
            const HideFlags hidden = HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
            foreach (var go in GameObject.All.ToArray())
            {
                if (go.destroyed || (!includeHidden && (go.hideFlags & hidden) != 0) || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.comps.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c) && (includeHidden || (c.hideFlags & hidden) == 0)) yield return c;
            }
            foreach (var so in ScriptableObject.All.ToArray())
                if (!so.destroyed && type.IsInstanceOfType(so) && (includeHidden || (so.hideFlags & hidden) == 0)) yield return so;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)Live(typeof(T), false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
    }

    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal List<Component> comps = new List<Component>();
        internal Transform transformT;
        bool _active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transformT = (Transform)Activator.CreateInstance(tt, true);
            transformT.gameObject = this; comps.Add(transformT);
            Register(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal static void Register(GameObject go) => All.Add(go);

        public Transform transform => transformT;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (transformT.parentT == null || transformT.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value) { if (_active != value) ChangeActivity(this, () => _active = value); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) { if (type == typeof(RectTransform)) transform.MakeRect(); return transform; }
            // UI components require a RectTransform, so the plain transform is swapped as Unity does.
            if (typeof(UI.Graphic).IsAssignableFrom(type) || type == typeof(Canvas)) transform.MakeRect();
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this; comps.Add(c);
            Wake(c);
            return c;
        }

        // Awake at once, then OnEnable when the behaviour is enabled and its object active.
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.awoken) return;
            b.awoken = true;
            // Awake is sent even when the game object is inactive. Unity holds Awake back until
            // the object first becomes active in the hierarchy.
            Messages.Send(b, "Awake");
            if (!b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Messages.Send(b, "OnEnable");
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => comps.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>(); Collect(transform, includeInactive, list); return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.comps) if (c is T x && !c.destroyed) list.Add(x);
            foreach (var ch in t.children.ToArray()) Collect(ch, inactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.comps) if (c is T x && !c.destroyed) list.Add(x);
            return list.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = Mesh.Cube; // the only primitive the plug-in makes
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.DefaultMaterial;
            go.AddComponent<BoxCollider>().size = mesh.bounds.size;
            return go;
        }

        // Runs a change of activity and sends OnDisable / OnEnable to the behaviours whose state it flips.
        internal static void ChangeActivity(GameObject root, Action change)
        {
            var before = Running(root); change(); var after = Running(root);
            foreach (var b in before) if (!after.Contains(b)) Messages.Send(b, "OnDisable");
            foreach (var b in after) if (!before.Contains(b)) Messages.Send(b, "OnEnable");
        }
        static HashSet<MonoBehaviour> Running(GameObject root)
        {
            var set = new HashSet<MonoBehaviour>();
            foreach (var b in root.GetComponentsInChildren<MonoBehaviour>(false)) if (b.enabled && b.awoken) set.Add(b);
            return set;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.enabled && activeInHierarchy && b.awoken) Messages.Send(b, "OnDisable");
                Messages.Send(b, "OnDestroy");
                EngineLoop.StopAll(b);
            }
            c.destroyed = true; comps.Remove(c);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in comps.ToArray()) if (!(c is Transform)) RemoveComponent(c);
            destroyed = true; transform.destroyed = true;
            transform.parentT?.children.Remove(transform);
            All.Remove(this);
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, started;
        internal void ResetLifecycle() { awoken = false; started = false; }
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour b && awoken && gameObject != null && gameObject.activeInHierarchy) Messages.Send(b, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!"); return null; }
            return EngineLoop.Start(this, routine);
        }
    }

    public partial class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> All = new List<ScriptableObject>();
        public ScriptableObject() { All.Add(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake"); Messages.Send(so, "OnEnable");
            return so;
        }
    }

    // Unity messages found by reflection on the runtime type and its bases, any access level, no parameters.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsAbstract);
                return Cache[(type, name)] = m;
            }
        }
        internal static void Send(Object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            // An exception thrown by a message is written to standard error and does not reach the
            // caller. Unity also carries on, but reports it in its own console through
            // Debug.LogException.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException ex) { Console.Error.WriteLine($"[Unity] Exception in {target.GetType().Name}.{name} on '{target.name}': {ex.InnerException}"); }
        }
    }
}
