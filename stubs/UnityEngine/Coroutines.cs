// Stands in for the Unity engine: the frame loop, coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Stand-in only: the start runs the engine's frames with this.</summary>
    public static class EngineLoop
    {
        internal static int frame;

        /// <summary>UnityWebRequests sent and not yet seen done by a frame.</summary>
        public static int PendingRequests => Networking.UnityWebRequest.Pending;

        /// <summary>One frame: Start, Update, coroutines, destroys.</summary>
        public static void RunFrame()
        {
            frame++;
            Time.Advance();
            Input.Advance();
            var delivered = Networking.UnityWebRequest.Done();
            var behaviours = Engine.objects.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours)
                if (b.onEnabled && !b.started && !b.destroyed) { b.started = true; Engine.Send(b, "Start"); }
            // Unlike Unity, a frame here sends only Start and Update to behaviours; FixedUpdate
            // and LateUpdate are never called.
            foreach (var b in behaviours)
                if (b.onEnabled && b.started && !b.destroyed) Engine.Send(b, "Update");
            Coroutines.Step();
            Engine.RunDestroyQueue();
            Networking.UnityWebRequest.Delivered(delivered);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Advance()
        {
            while (stack.Count > 0 && !done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (!more) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = top.Current;
                waitFrame = EngineLoop.frame;
                return;
            }
            done = true;
        }

        internal bool Ready()
        {
            switch (wait)
            {
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value, of whatever type, resumes on the next frame, whereas
                // Unity times instructions such as WaitForSeconds by game time.
                default: return EngineLoop.frame > waitFrame;
            }
        }
    }

    /// <summary>Run as a nested routine: it yields each frame until the predicate holds.</summary>
    public sealed class WaitUntil : IEnumerator
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public object Current => null;
        public bool MoveNext() => !predicate();
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
    }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            running.Add(c);
            c.Advance();
            return c;
        }

        internal static void StopAll(Behaviour owner)
        {
            foreach (var c in running) if (c.owner == (object)owner) c.done = true;
        }

        internal static void Step()
        {
            foreach (var c in running.ToArray())
                if (!c.done && c.Ready()) c.Advance();
            running.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        internal static void Advance()
        {
            // Time here is wall-clock seconds since this class was first used, with none of the
            // Time.timeScale scaling or maximum delta clamp that Unity applies.
            float now = (float)clock.Elapsed.TotalSeconds;
            deltaTime = now - time;
            time = now;
        }
    }
}
