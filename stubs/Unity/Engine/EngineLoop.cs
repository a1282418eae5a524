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

    // What the plug-in yields: null (next frame), WaitForSeconds and WaitForEndOfFrame.
    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, atEndOfFrame;
        internal int resumeFrame;
        internal float resumeTime;
    }

    /// <summary>Stand-in-only driver of the player loop: time, Start/Update/LateUpdate, coroutines.</summary>
    public static partial class EngineLoop
    {
        static readonly List<Coroutine> Routines = new List<Coroutine>();
        static bool _inEndOfFrame;

        /// <summary>One frame: advances Time, runs Start (first time) and Update on every active+enabled
        /// MonoBehaviour, steps coroutines, runs LateUpdate, then end-of-frame coroutines.</summary>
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
        }
        public static void Run(int frames, float deltaTime = 1f / 60f) { for (int i = 0; i < frames; i++) Frame(deltaTime); }
        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f) => Run((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime);

        /// <summary>Destroys every game object, DontDestroyOnLoad ones included, except those flagged DontSave
        /// (runtime prefabs and their holders, which belong to no scene); clears coroutines and keeps Time
        /// running, as Unity's clock does across scene loads.</summary>
        public static void Reset()
        {
            const HideFlags keep = HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
            foreach (var go in GameObject.All.ToArray())
                if (!go.destroyed && go.transform.parentT == null && (go.hideFlags & keep) == 0) go.DestroyTree();
            Routines.Clear();
            Time.deltaTime = 0;
            SceneManagement.SceneManager.ResetScenes();
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject != null && b.gameObject.activeInHierarchy;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Routines.Add(c);
            Advance(c);
            return c;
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
                if (Time.frameCount < c.resumeFrame || (!endOfFrame && Time.time < c.resumeTime)) continue;
                Advance(c);
            }
        }

        // Runs the coroutine until its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            c.atEndOfFrame = false; c.resumeTime = 0;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception ex) { Console.Error.WriteLine($"[Unity] Exception in coroutine on '{c.owner?.name}': {ex}"); Finish(c); return; }
            if (!more) { Finish(c); return; }
            switch (c.routine.Current)
            {
                case WaitForSeconds w: c.resumeTime = Time.time + w.seconds; c.resumeFrame = Time.frameCount + 1; return;
                case WaitForEndOfFrame _: c.atEndOfFrame = true; c.resumeFrame = _inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; return;
                default: c.resumeFrame = Time.frameCount + 1; return;
            }
        }
    }
}
