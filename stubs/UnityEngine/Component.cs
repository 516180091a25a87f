// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal Engine.Messages m_Messages;
        // Lifecycle state: Awake sent, OnEnable sent (and no OnDisable since), Start sent.
        internal bool m_Awoken;
        internal bool m_On;
        internal bool m_Started;

        internal virtual bool IsEnabled => true;

        public GameObject gameObject => this.m_GameObject;

        public Transform transform => this.m_GameObject.m_Transform;

        public T GetComponent<T>() => this.m_GameObject.GetComponent<T>();

        public T[] GetComponents<T>() => this.m_GameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>() => this.m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => this.m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        internal override bool IsEnabled => this.m_Enabled;

        // OnEnable/OnDisable follow when the object is active.
        public bool enabled
        {
            get { return this.m_Enabled; }
            set
            {
                if (this.m_Enabled == value) return;
                this.m_Enabled = value;
                if (this.m_GameObject is not null) Engine.Refresh(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_HasCoroutines;

        /// <summary>
        /// If the object is inactive, the routine is only marked done on its first step and no
        /// error is logged. Unity does not start it and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);

        public static void print(object message) { Debug.Log(message); }
    }
}
