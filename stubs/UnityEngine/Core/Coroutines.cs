// Stand-in for Unity's coroutine scheduler and yield instructions: null, WaitForSeconds, WaitForFixedUpdate,
// WaitForEndOfFrame, nested IEnumerator/Coroutine, AsyncOperation and CustomYieldInstruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal object waitingOn;
        internal double waitUntil;
        internal Coroutines.Phase phase;
        internal bool finished;
        internal int startedFrame;
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        static List<Coroutine> running = new List<Coroutine>();

        internal static void Clear()
        {
            running.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { owner = owner, methodName = methodName, root = routine, startedFrame = Time.frameCount };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null) return;
            c.finished = true;
            running.Remove(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == owner && (c.root == routine || c.stack.Contains(routine))) Stop(c);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == owner && c.methodName == methodName) Stop(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
                if (ReferenceEquals(c.owner, owner)) Stop(c);
        }

        // Steps the coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine c)
        {
            while (!c.finished)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Finish(c);
                    Engine.ReportException(e);
                    return;
                }
                if (c.finished) return;
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator && !(y is CustomYieldInstruction))
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                SetWait(c, y);
                return;
            }
        }

        static void SetWait(Coroutine c, object y)
        {
            c.waitingOn = y;
            c.phase = Phase.Update;
            if (y is WaitForSeconds) c.waitUntil = Time.timeAsDouble + ((WaitForSeconds)y).seconds;
            else if (y is WaitForFixedUpdate) c.phase = Phase.FixedUpdate;
            else if (y is WaitForEndOfFrame) c.phase = Phase.EndOfFrame;
            c.startedFrame = Time.frameCount;
        }

        static void Finish(Coroutine c)
        {
            c.finished = true;
            running.Remove(c);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            if (c.phase != phase) return false;
            object y = c.waitingOn;
            if (phase == Phase.Update && c.startedFrame >= Time.frameCount && !(y is Coroutine)) return false;
            if (y == null) return true;
            if (y is WaitForSeconds) return Time.timeAsDouble >= c.waitUntil - 1e-9;
            if (y is Coroutine) return ((Coroutine)y).finished;
            if (y is CustomYieldInstruction) return !((CustomYieldInstruction)y).keepWaiting;
            if (y is AsyncOperation) return ((AsyncOperation)y).isDone;
            return true;
        }

        internal static void Resume(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.finished) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (!Ready(c, phase)) continue;
                Advance(c);
            }
        }
    }
}
