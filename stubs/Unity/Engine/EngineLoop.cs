// Stand-in for Unity's player loop (stand-in-only EngineLoop), Time and coroutines (Coroutine, WaitForSeconds, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public partial class YieldInstruction { }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, atEndOfFrame;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitFor;
    }

    /// <summary>Stand-in-only driver of the player loop: time, Start/Update/LateUpdate, coroutines.</summary>
    public static partial class EngineLoop
    {
        static readonly List<Coroutine> Routines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> Pending = new List<(Object, float)>();
        static bool _inEndOfFrame;

        /// <summary>One frame: advances Time, runs Start (first time) and Update on every active+enabled
        /// MonoBehaviour, steps coroutines, runs LateUpdate, then end-of-frame coroutines and timed destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += Time.deltaTime; Time.unscaledTime += deltaTime; Time.realtimeSinceStartup += deltaTime;
            var all = GameObject.All.ToArray().SelectMany(g => g.comps.OfType<MonoBehaviour>().ToArray()).ToArray();
            foreach (var b in all) if (!b.started && Runs(b)) { b.started = true; Messages.Send(b, "Start"); }
            foreach (var b in all) if (b.started && Runs(b)) Messages.Send(b, "Update");
            Step(false);
            foreach (var b in all) if (b.started && Runs(b)) Messages.Send(b, "LateUpdate");
            _inEndOfFrame = true;
            try { Step(true); } finally { _inEndOfFrame = false; }
            foreach (var p in Pending.Where(p => p.at <= Time.time).ToList()) { Pending.Remove(p); Object.DestroyNow(p.obj); }
        }
        public static void Run(int frames, float deltaTime = 1f / 60f) { for (int i = 0; i < frames; i++) Frame(deltaTime); }
        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f) => Run((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime);

        /// <summary>Destroys every game object, DontDestroyOnLoad ones included, except those flagged DontSave
        /// (runtime prefabs and their holders, which belong to no scene); clears coroutines and timed destroys,
        /// and keeps Time running, as Unity's clock does across scene loads. With destroyAll, DontSave objects
        /// are destroyed too.</summary>
        public static void Reset(bool destroyAll = false)
        {
            const HideFlags keep = HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
            foreach (var go in GameObject.All.ToArray())
                if (!go.destroyed && go.transform.parentT == null && (destroyAll || (go.hideFlags & keep) == 0)) go.DestroyTree();
            Routines.Clear(); Pending.Clear();
            Time.deltaTime = 0;
            SceneManagement.SceneManager.ResetScenes();
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject != null && b.gameObject.activeInHierarchy;
        internal static void DestroyLater(Object obj, float at) => Pending.Add((obj, at));

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            Routines.Add(c);
            Advance(c);
            return c;
        }
        internal static void Stop(MonoBehaviour owner, Coroutine c, IEnumerator e)
        {
            foreach (var r in Routines.ToArray()) if (r.owner == owner && (r == c || (e != null && r.routine == e))) Finish(r);
        }
        internal static void StopAll(MonoBehaviour owner) { foreach (var r in Routines.ToArray()) if (ReferenceEquals(r.owner, owner)) Finish(r); }
        static void Finish(Coroutine c) { c.done = true; Routines.Remove(c); }

        static void Step(bool endOfFrame)
        {
            foreach (var c in Routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (c.atEndOfFrame != endOfFrame) continue;
                if (endOfFrame ? Time.frameCount < c.resumeFrame : (Time.frameCount < c.resumeFrame || Time.time < c.resumeTime || (c.waitFor != null && !c.waitFor.done))) continue;
                Advance(c);
            }
        }

        // Runs the coroutine until its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            c.atEndOfFrame = false; c.waitFor = null; c.resumeTime = 0;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Console.Error.WriteLine($"[Unity] Exception in coroutine on '{c.owner?.name}': {ex}"); Finish(c); return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case Coroutine other: if (other.done) continue; c.waitFor = other; c.resumeFrame = Time.frameCount; return;
                    case WaitForSeconds w: c.resumeTime = Time.time + w.seconds; c.resumeFrame = Time.frameCount + 1; return;
                    case WaitForEndOfFrame _: c.atEndOfFrame = true; c.resumeFrame = _inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; return;
                    default: c.resumeFrame = Time.frameCount + 1; return;
                }
            }
            Finish(c);
        }
    }
}
