// Stand-in for the game engine (not the engine's code): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new();
        internal object wait;
        internal int waitFrame;
        internal float resumeAt;
        internal bool done;

        internal void Stop()
        {
            done = true;
            Coroutines.running.Remove(this);
        }

        // Runs until the next yield that has to wait; a yielded IEnumerator runs nested to its end first.
        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Engine.Report(ex); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Stop();
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator e) { stack.Push(e); continue; }
                if (y is Coroutine c && c.done) continue;
                wait = y;
                waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            running.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.ToArray()) if (c.owner == (object)owner) c.Stop();
        }

        // fixedStep: resumes WaitForFixedUpdate waiters; otherwise yield null, elapsed WaitForSeconds, finished Coroutines.
        internal static void Resume(bool fixedStep)
        {
            foreach (var co in running.ToArray())
            {
                if (co.done || co.waitFrame >= Time.frameCount) continue;
                bool ready = co.wait is WaitForFixedUpdate ? fixedStep
                    : !fixedStep && (co.wait is WaitForSeconds ? Time.time >= co.resumeAt : !(co.wait is Coroutine c) || c.done);
                if (ready) co.Advance();
            }
        }
    }
}
