// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates and UnityEvent listener lists).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call) { this.calls.Add(call); }

        // Removes every registration of the same target and method, as Unity does.
        protected void RemoveCall(Delegate call) { this.calls.RemoveAll(c => c.Equals(call)); }

        // A snapshot, so listeners may add or remove listeners while the event runs.
        protected Delegate[] Calls() { return this.calls.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { this.AddCall(call); }
        public void RemoveListener(UnityAction call) { this.RemoveCall(call); }

        public void Invoke()
        {
            foreach (UnityAction call in this.Calls()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { this.AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { this.RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in this.Calls()) call(arg0);
        }
    }
}
