// Stand-in for the Unity engine: Object (names, fake null, Destroy, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal string m_Name = "";
        internal bool m_Destroyed;

        public HideFlags hideFlags { get; set; }

        // A component's name is its GameObject's name.
        public string name
        {
            get { return this is Component c && c.m_GameObject is not null ? c.m_GameObject.m_Name : this.m_Name; }
            set
            {
                if (this is Component c && c.m_GameObject is not null) c.m_GameObject.m_Name = value;
                else this.m_Name = value;
            }
        }

        // Fake null, as in Unity: a destroyed object equals null, but two live or destroyed
        // references compare by identity.
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.m_Destroyed;
            if (b is null) return a.m_Destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o is not null && !o.m_Destroyed;

        public override bool Equals(object other) => other is Object o ? ReferenceEquals(this, o) : other == null && this.m_Destroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => this.name + " (" + this.GetType().FullName + ")";

        // Destroy happens at the end of the frame (or t seconds of game time later).
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj is not null) Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        // Keeps the object's root through scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go is not null) go.m_Transform.root.m_GameObject.m_DontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, (position, rotation));
        }

        // Copies a GameObject hierarchy (or the hierarchy of a component, returning the matching
        // component), or a plain asset object such as a Material. References between the copied
        // objects are pointed at the copies; everything else is shared.
        private static Object Clone(Object original, Transform parent, (Vector3 position, Quaternion rotation)? place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source is null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Cloner.CopyFields(original, copy, map);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(source, map, pairs);
            foreach ((Component from, Component to) in pairs) Cloner.CopyFields(from, to, map);
            root.m_Name = source.m_Name + "(Clone)";
            Transform t = root.m_Transform;
            if (parent is not null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            else if (place != null)
            {
                t.m_LocalPosition = place.Value.position;
                t.m_LocalRotation = place.Value.rotation;
            }
            root.RefreshTree();
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_Name, src.m_Transform.GetType());
            go.m_Active = src.m_Active;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                Component copy = c is Transform ? go.m_Transform : go.Attach(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                Transform copy = CloneTree(child.m_GameObject, map, pairs).m_Transform;
                copy.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(copy);
            }
            return go;
        }
    }

    // Field copying for Instantiate, with Unity's serialization rules: public or [SerializeField]
    // fields of serializable types (the stand-in's own types copy all their state).
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        // Unity's serializer never leaves a serialized UnityEvent field null on a component.
        internal static void CreateEvents(Component c)
        {
            foreach (FieldInfo f in Fields(c.GetType()))
            {
                if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(c) is null) f.SetValue(c, Activator.CreateInstance(f.FieldType, true));
            }
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool engineState = t.Assembly == typeof(Object).Assembly;
                        // Public readonly fields pass this test and are copied, unlike Unity's
                        // serializer, which skips readonly fields.
                        bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType);
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && (engineState || serialized)) list.Add(f);
                    }
                }
                fieldCache[type] = fields = list.ToArray();
            }
            return fields;
        }

        private static bool Serializable(Type t)
        {
            // Every value type counts as serializable here, unlike Unity, which skips custom
            // structs without [Serializable]. Nested collections also pass, such as a List of
            // Lists reached by recursing on the element type, though Unity does not serialize
            // those.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return Plain(t);
        }

        private static bool Plain(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        private static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v is null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = v.GetType();
            // Listeners added at run time are not copied, as in Unity.
            if (v is UnityEventBase) return Activator.CreateInstance(t, true);
            // A plain object reached twice gives the same copy here, so shared references and
            // cycles survive. Unity's serializer copies such classes by value instead, so each
            // field that refers to the object gets its own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Array copy = t.GetElementType().IsValueType ? (Array)a.Clone() : Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                if (!t.GetElementType().IsValueType)
                {
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object e in (IList)v) copy.Add(CloneValue(e, map));
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (DictionaryEntry e in (IDictionary)v) copy[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                return copy;
            }
            if (Plain(t))
            {
                bool hasCtor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                object copy = hasCtor ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }
}
