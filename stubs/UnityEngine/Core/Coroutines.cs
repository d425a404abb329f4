// Stand-in for Unity's coroutines: Coroutine, YieldInstruction, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitUntil/While, CustomYieldInstruction, AsyncOperation, run on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        /// <summary>
        /// Never set in this stub, so the wait is always zero; Unity's WaitForSeconds(float) sets
        /// it from its argument.
        /// </summary>
        internal readonly float seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0f)
                {
                    until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < until)
                {
                    return true;
                }
                until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public override bool keepWaiting { get { return predicate(); } }
    }

    // Base of Unity's asynchronous operations; a stand-in that finishes one calls Complete().
    public class AsyncOperation : YieldInstruction
    {
        event Action<AsyncOperation> onCompleted;

        public bool isDone { get; private set; }
        public float progress { get; protected set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    onCompleted += value;
                }
            }
            remove { onCompleted -= value; }
        }

        // Stand-in only: marks the operation done and raises `completed`.
        public void Complete()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            progress = 1f;
            var handlers = onCompleted;
            onCompleted = null;
            UnityPlayer.Invoke(handlers, this);
        }
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> routines = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            routines.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.owner == owner)
            {
                c.done = true;
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in routines)
            {
                if (c.owner == owner && c.routine == routine)
                {
                    c.done = true;
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in routines)
            {
                if (c.owner == owner)
                {
                    c.done = true;
                }
            }
        }

        internal static void Clear()
        {
            routines.Clear();
        }

        // Runs the routine until its next yield.
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.owner);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = current;
                c.yieldFrame = Time.frameCount;
                if (current is WaitForSeconds w)
                {
                    c.resumeAt = Time.time + w.seconds;
                }
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.wait)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeAt;
                case CustomYieldInstruction y:
                    return !y.keepWaiting;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        // Resumes the routines whose wait is over; endOfFrame: only those waiting for WaitForEndOfFrame.
        internal static void Step(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                if (c.done)
                {
                    continue;
                }
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                if ((c.wait is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && c.yieldFrame == Time.frameCount) || !Ready(c))
                {
                    continue;
                }
                Advance(c);
            }
            routines.RemoveAll(r => r.done);
        }
    }
}
