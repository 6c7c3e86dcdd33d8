// Stand-in for Unity's coroutines and yield instructions (WaitForSeconds, WaitForSecondsRealtime, AsyncOperation, CustomYieldInstruction).
using System;
using System.Collections;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { internal volatile bool done; }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Derives from YieldInstruction in this stub. In Unity, WaitForSecondsRealtime is a
    /// CustomYieldInstruction.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool done;
        public bool isDone => done;
    }

    /// <summary>
    /// Unlike Unity's CustomYieldInstruction, this one doesn't implement IEnumerator. It can only
    /// be yielded and waited on, not iterated.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    internal sealed class CoroutineRunner
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly Coroutine handle;
        Func<World, bool> ready = w => true;
        internal bool done;
        int frame;

        internal CoroutineRunner(MonoBehaviour owner, IEnumerator routine, Coroutine handle)
        {
            this.owner = owner;
            this.handle = handle;
            stack.Push(routine);
        }

        internal void Stop() { done = true; handle.done = true; }

        internal void Advance(World w, bool first = false)
        {
            if (done) return;
            if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
            if (!first && (frame == w.Frame || !ready(w))) return;
            frame = w.Frame;
            try
            {
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                    ready = Wait(w, top.Current);
                    return;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            Stop();
        }

        static Func<World, bool> Wait(World w, object y)
        {
            switch (y)
            {
                case WaitForSeconds s: { var until = w.Time + s.seconds; return x => x.Time >= until; }
                case WaitForSecondsRealtime s: { var until = w.RealTime + s.seconds; return x => x.RealTime >= until; }
                case AsyncOperation op: return x => op.isDone;
                case CustomYieldInstruction c: return x => !c.keepWaiting;
                case Coroutine c: return x => c.done;
                default: return x => true;
            }
        }
    }
}
