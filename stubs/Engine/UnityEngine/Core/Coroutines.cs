// Stand-in for Unity's coroutine types (Unity engine): Coroutine, yield instructions, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float s; public WaitForSeconds(float seconds) { s = seconds; } }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitUntil(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => !p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> p; public WaitWhile(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => p();
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                bool w = Time.realtimeSinceStartup < until;
                if (!w) until = -1;
                return w;
            }
        }
        public override void Reset() => until = -1;
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> done;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed { add { if (isDone) value(this); else done += value; } remove => done -= value; }
        // Marks the operation done (progress 1) and raises completed.
        internal void Finish() { isDone = true; progress = 1; var d = done; done = null; d?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { Frame, Time, EndOfFrame, Fixed, Cond }
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal WaitKind wait;
        int frame; float until; object cond;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready(WaitKind phase)
        {
            if (done) return false;
            switch (wait)
            {
                case WaitKind.Frame: return phase == WaitKind.Frame && Time.frameCount > frame;
                case WaitKind.Time: return phase == WaitKind.Frame && Time.time >= until;
                case WaitKind.Cond: return phase == WaitKind.Frame && cond is AsyncOperation op && op.isDone;
                default: return phase == wait;
            }
        }

        // Runs the routine until it yields something that has to be waited for.
        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); if (stack.Count == 0) { Stop(); return; } continue; }
                frame = Time.frameCount;
                switch (top.Current)
                {
                    case null: wait = WaitKind.Frame; return;
                    case WaitForSeconds w: wait = WaitKind.Time; until = Time.time + w.s; return;
                    case WaitForEndOfFrame _: wait = WaitKind.EndOfFrame; return;
                    case WaitForFixedUpdate _: wait = WaitKind.Fixed; return;
                    case Coroutine c: if (c.done) continue; wait = WaitKind.Cond; cond = c; c.waiters.Add(this); return;
                    case AsyncOperation op: if (op.isDone) continue; wait = WaitKind.Cond; cond = op; return;
                    case IEnumerator e: stack.Push(e); continue;
                    default: wait = WaitKind.Frame; return;
                }
            }
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            Runtime.coroutines.Remove(this);
            foreach (var w in waiters.ToArray()) if (w.cond == this && !w.done) { w.cond = null; w.Advance(); }
            waiters.Clear();
        }
    }
}
