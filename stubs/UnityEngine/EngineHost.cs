// The host side of the engine stand-in (Unity's player loop): the player and the tests call it to
// run frames in Unity's order, press keys for one frame, quit and reset the world between tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Seconds that Time advances by at the end of each frame.</summary>
        public static float FixedStep = 1f / 60f;

        /// <summary>Raised by Reset, so that other stand-ins can clear their own state.</summary>
        public static event Action OnReset;

        internal static bool quitRequested;
        private static bool quitSent;
        private static readonly EngineSynchronizationContext context = new EngineSynchronizationContext();
        internal static Thread hostThread;

        public static bool QuitRequested { get { return quitRequested; } }

        /// <summary>Installs the engine's SynchronizationContext on the calling (host) thread.</summary>
        public static void Attach()
        {
            hostThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void PressKey(KeyCode key) { Input.Press(key); }

        public static void SetMouseButton(int button, bool held) { Input.SetMouse(button, held); }

        public static void Frame()
        {
            Attach();
            List<(SendOrPostCallback, object)> posted = context.Take();
            Input.BeginFrame();
            Time.deltaTime = FixedStep;

            RunStarts();
            foreach (Component c in World.LiveComponents())
                if (c.started && World.IsEnabled(c) && !c.destroyed && c.gameObject.activeInHierarchy) World.Send(c, "Update");

            foreach (MonoBehaviour mb in Behaviours())
                foreach (Coroutine co in mb.coroutines.ToList())
                    if (!co.finished && !co.WaitsForEndOfFrame && co.lastStep != Time.frameCount && co.Ready()) co.Step();

            foreach (var (callback, state) in posted)
            {
                try { callback(state); } catch (Exception e) { Debug.LogException(e); }
            }

            foreach (MonoBehaviour mb in Behaviours()) if (!mb.destroyed) mb.RunInvocations();

            foreach (Component c in World.LiveComponents())
                if (c.started && !c.destroyed && World.IsEnabled(c) && c.gameObject.activeInHierarchy) World.Send(c, "LateUpdate");

            Camera.RenderAll();

            foreach (MonoBehaviour mb in Behaviours())
                foreach (Coroutine co in mb.coroutines.ToList())
                    if (!co.finished && co.WaitsForEndOfFrame) co.Step();

            if (quitRequested && !quitSent) SendQuit();
            World.RunDestroyQueue();
            Input.EndFrame();
            Time.time += FixedStep;
            Time.frameCount++;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
                if (i % 20 == 19) Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>Asks the application to quit, as Application.Quit does, and runs the frame that does it.</summary>
        public static void Quit()
        {
            Application.Quit();
            Frame();
        }

        private static void SendQuit()
        {
            quitSent = true;
            foreach (Component c in World.SceneObjects().SelectMany(g => g.components).ToList())
                if (!c.destroyed) World.Send(c, "OnApplicationQuit");
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                List<Component> pending = World.LiveComponents().Where(c => !c.started).ToList();
                if (pending.Count == 0) return;
                foreach (Component c in pending)
                {
                    if (c.started || c.destroyed || !World.IsEnabled(c) || !c.gameObject.activeInHierarchy) continue;
                    c.started = true;
                    World.Send(c, "Start");
                }
            }
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return World.SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => !m.destroyed).ToList();
        }

        /// <summary>Destroys every scene object and clears time, input and pending work (between tests).</summary>
        public static void Reset()
        {
            Attach();
            World.Clear();
            context.Take();
            Input.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            quitRequested = false;
            quitSent = false;
            Resources.ClearCache();
            OnReset?.Invoke();
        }
    }

    /// <summary>Unity's main-thread SynchronizationContext: posted work runs in a later frame on the host thread.</summary>
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        private readonly List<(SendOrPostCallback, object)> queue = new List<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == EngineHost.hostThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        internal List<(SendOrPostCallback, object)> Take()
        {
            lock (queue)
            {
                var items = queue.ToList();
                queue.Clear();
                return items;
            }
        }
    }

}
