// Stand-in for the Unity engine: GameObject (active flags, tag, layer, components, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true;
        // A prefab asset is not in the scene: no messages, not found, not unloaded.
        internal readonly bool m_IsAsset;
        internal bool m_DontDestroy;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, typeof(Transform))
        {
        }

        internal GameObject(string name, Type transformType)
        {
            this.m_Name = name;
            this.m_IsAsset = Engine.InAssetMode;
            if (!this.m_IsAsset) Engine.objects.Add(this);
            this.m_Transform = (Transform)this.Attach(transformType);
        }

        /// <summary>
        /// Any string is accepted here. Unity throws when the tag is not defined in its tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here. Unity only allows layers 0 to 31 and logs an error for
        /// anything else.
        /// </summary>
        public int layer { get; set; }

        public Transform transform => this.m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => this.m_Active;

        public bool activeInHierarchy => this.m_Active && (this.m_Transform.m_Parent is null || this.m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (this.m_Active == value) return;
            this.m_Active = value;
            this.RefreshTree();
        }

        // Sends Awake/OnEnable/OnDisable as the active state of the hierarchy now asks.
        internal void RefreshTree()
        {
            foreach (Component c in this.m_Components.ToArray()) Engine.Refresh(c);
            foreach (Transform child in this.m_Transform.m_Children.ToArray()) child.m_GameObject.RefreshTree();
        }

        // Adds a component without messages.
        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            Cloner.CreateEvents(c);
            c.m_Messages = Engine.MessagesOf(type);
            this.m_Components.Add(c);
            if (!this.m_IsAsset) Engine.Register(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)this.AddComponent(typeof(T));

        // Adds the [RequireComponent] types first; adding a RectTransform replaces the Transform.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in req.types)
                {
                    if (t != null && !t.IsAbstract && this.GetComponent(t) is null) this.AddComponent(t);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(this.m_Transform is RectTransform)) this.ReplaceTransform();
                return this.m_Transform;
            }
            Component c = this.Attach(type);
            Engine.Refresh(c);
            return c;
        }

        private void ReplaceTransform()
        {
            Transform old = this.m_Transform;
            var rt = (RectTransform)this.Attach(typeof(RectTransform));
            this.m_Components.Remove(rt);
            this.m_Components[this.m_Components.IndexOf(old)] = rt;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            rt.m_Children = old.m_Children;
            foreach (Transform child in rt.m_Children) child.m_Parent = rt;
            if (rt.m_Parent is not null) rt.m_Parent.m_Children[rt.m_Parent.m_Children.IndexOf(old)] = rt;
            this.m_Transform = rt;
            old.m_Destroyed = true;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in this.m_Components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in this.m_Components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in this.m_Components)
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() => this.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || this.activeInHierarchy) Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (Component c in go.m_Components)
            {
                if (c is T t) list.Add(t);
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_Active) Collect(child.m_GameObject, includeInactive, list);
            }
        }

        // An active scene object by name, or by path from a root ("a/b").
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject go in Engine.objects)
                {
                    if (go.m_Destroyed || go.m_Transform.m_Parent is not null || go.m_Name != parts[0]) continue;
                    Transform t = parts.Length > 1 ? go.m_Transform.Find(parts[1]) : go.m_Transform;
                    if (t is not null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.objects)
            {
                if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null here. Unity throws for such a tag.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Engine.objects)
            {
                if (!go.m_Destroyed && go.tag == tag && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
    }
}
