// Stand-in for Unity's UnityEngine.Transform and UnityEngine.Space (engine not available here):
// hierarchy and local/world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 value) => m_LocalPosition = value;

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }
        /// <summary>
        /// This is internal here, while Unity's Transform.lossyScale is a public read-only
        /// property.
        /// </summary>
        internal Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, point) + localPosition;
            return m_Parent != null ? m_Parent.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformPoint(point) : point;
            return Divide(Quaternion.Inverse(m_LocalRotation) * (v - localPosition), m_LocalScale);
        }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformVector(vector) : vector;
            return Divide(Quaternion.Inverse(m_LocalRotation) * v, m_LocalScale);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) =>
            Rotate(Quaternion.Euler(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Rotate(Quaternion.AngleAxis(angle, axis), relativeTo);
        void Rotate(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent != null ? m_Parent.root : this;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            for (Transform t = p; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            GameObject go = m_GameObject, oldRoot = root.m_GameObject;
            bool before = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else { go.m_Scene = oldRoot.m_Scene; go.m_IsAsset = oldRoot.m_IsAsset; }   // a new root stays in its scene
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                m_LocalScale = p != null ? Divide(ws, p.lossyScale) : ws;
            }
            if (before != go.activeInHierarchy) Engine.Sync(go);
        }

        internal virtual void CopyLocalFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }

        // AddComponent<RectTransform> on an object that has a plain Transform swaps it, as Unity does.
        internal void BecomeRect()
        {
            var rt = new RectTransform { m_GameObject = m_GameObject, m_Parent = m_Parent };
            rt.CopyLocalFrom(this);
            rt.m_Children.AddRange(m_Children);
            foreach (Transform c in m_Children) c.m_Parent = rt;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = rt;
            m_GameObject.m_Components[m_GameObject.m_Components.IndexOf(this)] = rt;
            m_GameObject.m_Transform = rt;
            m_Destroyed = true;
        }
    }
}
