// Stand-in for the Unity engine: coroutines and the things they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // A running IEnumerator, stepped once a frame after Update. Nested IEnumerators run inside it.
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();

        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object wait;
        private double waitUntil;
        private int resumeFrame;
        internal bool done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.stack.Push(routine);
        }

        // The first step runs at once, as in Unity.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            owner.m_HasCoroutines = true;
            all.Add(co);
            co.Step();
            return co;
        }

        internal static void StepAll()
        {
            foreach (Coroutine co in all.ToArray()) co.Step();
            all.RemoveAll(co => co.done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in all)
            {
                if (ReferenceEquals(co.owner, owner)) co.done = true;
            }
        }

        private void Step()
        {
            if (this.done) return;
            // Stops for good when its behaviour is destroyed or its object deactivated.
            if (this.owner.m_Destroyed || !this.owner.m_GameObject.activeInHierarchy)
            {
                this.done = true;
                return;
            }
            try
            {
                if (Time.frameCount < this.resumeFrame || !this.Ready()) return;
                while (true)
                {
                    IEnumerator top = this.stack.Peek();
                    if (!top.MoveNext())
                    {
                        this.stack.Pop();
                        if (this.stack.Count == 0)
                        {
                            this.done = true;
                            return;
                        }
                        continue;
                    }
                    if (this.done) return;
                    object current = top.Current;
                    if (current is IEnumerator nested)
                    {
                        this.stack.Push(nested);
                        continue;
                    }
                    this.wait = current;
                    this.resumeFrame = Time.frameCount + 1;
                    if (current is WaitForSeconds w) this.waitUntil = Time.timeD + w.seconds;
                    else if (current is WaitForSecondsRealtime r) this.waitUntil = Time.unscaledTimeD + r.seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                this.done = true;
                Engine.LogException(e);
            }
        }

        private bool Ready()
        {
            switch (this.wait)
            {
                case WaitForSeconds _: return Time.timeD >= this.waitUntil;
                case WaitForSecondsRealtime _: return Time.unscaledTimeD >= this.waitUntil;
                case WaitUntil u: return u.predicate();
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.done;
                default: return true;
            }
        }
    }

    // Waits in game time (scaled).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// In Unity, WaitForSecondsRealtime and WaitUntil derive from CustomYieldInstruction, not
    /// YieldInstruction, while here the coroutine stepper recognises them by type.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) { this.seconds = time; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is kept here, while Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
