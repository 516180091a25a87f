// Stand-in for the Unity engine: Transform (hierarchy, local and world placement) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get { return this.m_LocalPosition; } set { this.m_LocalPosition = value; } }

        public Quaternion localRotation { get { return this.m_LocalRotation; } set { this.m_LocalRotation = value; } }

        public Vector3 localScale { get { return this.m_LocalScale; } set { this.m_LocalScale = value; } }

        public Vector3 localEulerAngles
        {
            get { return this.m_LocalRotation.eulerAngles; }
            set { this.m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        // World values come from the parent chain.
        public Vector3 position
        {
            get { return this.m_Parent is null ? this.m_LocalPosition : this.m_Parent.TransformPoint(this.m_LocalPosition); }
            set { this.m_LocalPosition = this.m_Parent is null ? value : this.m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return this.m_Parent is null ? this.m_LocalRotation : this.m_Parent.rotation * this.m_LocalRotation; }
            set { this.m_LocalRotation = this.m_Parent is null ? value : Quaternion.Inverse(this.m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return this.rotation.eulerAngles; }
            set { this.rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 lossyScale => this.m_Parent is null ? this.m_LocalScale : Vector3.Scale(this.m_Parent.lossyScale, this.m_LocalScale);

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(this.position, this.rotation, this.lossyScale);

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = this.m_LocalPosition + this.m_LocalRotation * Vector3.Scale(this.m_LocalScale, p);
            return this.m_Parent is null ? q : this.m_Parent.TransformPoint(q);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (this.m_Parent is not null) p = this.m_Parent.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(this.m_LocalRotation) * (p - this.m_LocalPosition);
            return new Vector3(q.x / this.m_LocalScale.x, q.y / this.m_LocalScale.y, q.z / this.m_LocalScale.z);
        }

        public Transform parent
        {
            get { return this.m_Parent; }
            set { this.SetParent(value, true); }
        }

        public Transform root => this.m_Parent is null ? this : this.m_Parent.root;

        public int childCount => this.m_Children.Count;

        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException in this stub, unlike
        /// Unity, which throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => this.m_Children[index];

        public void SetParent(Transform parent) { this.SetParent(parent, true); }

        /// <summary>
        /// This stub does not check whether parent is this transform or one of its descendants, so
        /// such a call links the hierarchy into a loop, unlike Unity, which refuses a parent that
        /// would make a cycle.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool wasActive = this.m_GameObject.activeInHierarchy;
            Vector3 pos = this.position;
            Quaternion rot = this.rotation;
            Vector3 scale = this.lossyScale;
            this.m_Parent?.m_Children.Remove(this);
            this.m_Parent = parent;
            parent?.m_Children.Add(this);
            if (worldPositionStays)
            {
                this.position = pos;
                this.rotation = rot;
                Vector3 ps = parent is null ? Vector3.one : parent.lossyScale;
                this.m_LocalScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (wasActive != this.m_GameObject.activeInHierarchy) this.m_GameObject.RefreshTree();
        }

        // Finds a descendant by a path of child names ("a/b"), active or not.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.m_Children.Find(c => c.m_GameObject.m_Name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void Rotate(Vector3 axis, float angle) { this.m_LocalRotation = this.m_LocalRotation * Quaternion.AngleAxis(angle, axis); }

        public void Rotate(float xAngle, float yAngle, float zAngle) { this.m_LocalRotation = this.m_LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle); }

        public void Translate(float x, float y, float z) { this.position = this.position + this.rotation * new Vector3(x, y, z); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// The enumerator walks a copy of the child list taken when enumeration starts, so children
        /// added or removed during a foreach don't change what is visited. Unity's enumerator reads
        /// childCount and GetChild live at each step.
        /// </summary>
        public IEnumerator GetEnumerator() => this.m_Children.ToArray().GetEnumerator();
    }

    // Holds the layout values; with no layout engine, the rect is the size around the pivot.
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect => new Rect(-this.pivot.x * this.sizeDelta.x, -this.pivot.y * this.sizeDelta.y, this.sizeDelta.x, this.sizeDelta.y);

        // The upper right corner relative to the anchors; setting it keeps the lower left corner.
        public Vector2 offsetMax
        {
            get { return this.anchoredPosition + new Vector2(this.sizeDelta.x * (1f - this.pivot.x), this.sizeDelta.y * (1f - this.pivot.y)); }
            set
            {
                Vector2 d = value - this.offsetMax;
                this.sizeDelta = this.sizeDelta + d;
                this.anchoredPosition = this.anchoredPosition + new Vector2(d.x * this.pivot.x, d.y * this.pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = this.sizeDelta;
            if (axis == Axis.Horizontal) s.x = size;
            else s.y = size;
            this.sizeDelta = s;
        }
    }
}
