// Stand-in for Unity's coroutine scheduler and yield instructions: null (next frame),
// WaitForSeconds (virtual time), WaitForEndOfFrame, a nested IEnumerator, a Coroutine, a WWW or an
// AsyncOperation (until done). A coroutine stops with its behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waitingOn;
        internal double wakeAt;
        internal int steppedFrame = -1;
        internal bool endOfFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress is only 0 or 1 here. Unity reports fractions in between while the operation
        /// runs.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public int priority { get; set; }
    }
}

namespace UnityStandIn
{
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() { running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, object routine)
        {
            foreach (Coroutine c in running.ToList())
                if (c.owner == (object)owner && (c == routine || c.routine == routine)) Finish(c);
        }
        internal static void StopNamed(MonoBehaviour owner, string name)
        {
            foreach (Coroutine c in running.ToList())
                if (c.owner == (object)owner && c.routine != null && c.routine.GetType().Name.Contains("<" + name + ">")) Finish(c);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToList())
                if (c.owner == (object)owner) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.stack.Clear();
            running.Remove(c);
        }

        /// <summary>Resumes every coroutine whose wait is over (or, at the end of the frame, those waiting for it).</summary>
        internal static void Step(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (c.endOfFrame != endOfFrame) continue;
                if (Ready(c)) Advance(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.steppedFrame == Player.frameCount && !c.endOfFrame) return false;
            object w = c.waitingOn;
            if (w is WaitForSeconds) return Player.time + 1e-6 >= c.wakeAt;
            if (w is Coroutine co) return co.done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is WWW www) return www.isDone;
            return true;
        }

        static void Advance(Coroutine c)
        {
            c.waitingOn = null;
            c.endOfFrame = false;
            c.steppedFrame = Player.frameCount;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Player.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine co && co.done) continue;
                if (y is WaitForSeconds ws) c.wakeAt = Player.time + ws.seconds;
                if (y is WaitForEndOfFrame) c.endOfFrame = true;
                c.waitingOn = y;
                return;
            }
            Finish(c);
        }
    }
}
