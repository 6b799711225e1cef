// Stand-in for the Unity engine: coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // What StartCoroutine returns; yielding it waits until that coroutine ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object waitFor;
        internal float resumeAt;
        internal bool done;
        internal Coroutine parent;
        internal int stamp;
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this one offers only isDone and progress, with no
    /// allowSceneActivation or priority.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static int stamp;

        internal static void Reset() { running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner || owner.gameObject.template || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "null") + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the routine to its next yield and notes what it waits for.
        static void Advance(Coroutine co)
        {
            co.stamp = stamp;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.done) return;
            if (!more)
            {
                co.done = true;
                running.Remove(co);
                Coroutine p = co.parent;
                if (p != null && !p.done) Advance(p);
                return;
            }
            object y = co.routine.Current;
            co.waitFor = y;
            if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
            if (y is Coroutine c)
            {
                if (c.done) co.waitFor = null; else c.parent = co;
            }
        }

        static bool Ready(Coroutine co)
        {
            object y = co.waitFor;
            if (y is WaitForEndOfFrame || y is Coroutine) return false;
            if (y is WaitForSeconds) return Time.time >= co.resumeAt;
            if (y is WWW www) return www.isDone;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        // After Update: coroutines waiting for a frame, time, a download or a scene load.
        internal static void ResumeFrame()
        {
            stamp++;
            foreach (Coroutine co in running.ToArray())
                if (!co.done && co.stamp != stamp && Ready(co)) Advance(co);
        }

        // After rendering: coroutines waiting for the end of the frame.
        internal static void ResumeEndOfFrame()
        {
            stamp++;
            foreach (Coroutine co in running.ToArray())
                if (!co.done && co.stamp != stamp && co.waitFor is WaitForEndOfFrame) Advance(co);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in running.ToArray())
                if (ReferenceEquals(co.owner, owner) && co.methodName == methodName) End(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if (ReferenceEquals(co.owner, owner)) End(co);
        }

        static void End(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
        }
    }
}
