// Stand-in for Unity's UnityEngine.GameObject (engine not available here): components, active state,
// tag, layer, scene, SendMessage, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_IsAsset;
        internal SceneData m_Scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.Exists(components, t => t == typeof(RectTransform));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = Engine.Building ?? Engine.ActiveScene;
            Engine.Objects.Add(this);
            if (components != null)
                foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws for a tag that is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => new Scene(m_Transform.root.m_GameObject.m_Scene);
        public bool activeSelf => m_ActiveSelf;
        // A prefab (EngineHost.Prefab) is never active in the hierarchy, as in Unity.
        public bool activeInHierarchy =>
            m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent != null ? m_Transform.m_Parent.m_GameObject.activeInHierarchy : !m_IsAsset);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.BecomeRect();
            if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_Components.Find(c => c.IsAlive && type.IsInstanceOfType(c));
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = Collect<T>(includeInactive, false);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(includeInactive, false).ToArray();
        public T GetComponentInParent<T>()
        {
            var list = Collect<T>(false, true);
            return list.Count > 0 ? list[0] : default;
        }

        // Depth first through the children, or up through the parents.
        List<T> Collect<T>(bool includeInactive, bool parents)
        {
            var result = new List<T>();
            void Walk(GameObject go)
            {
                if (includeInactive || go.activeInHierarchy)
                    foreach (Component c in go.m_Components) if (c is T t && c.IsAlive) result.Add(t);
                if (parents) { if (go.m_Transform.m_Parent != null) Walk(go.m_Transform.m_Parent.m_GameObject); }
                else foreach (Transform ch in go.m_Transform.m_Children) Walk(ch.m_GameObject);
            }
            Walk(this);
            return result;
        }

        // Calls the method on every MonoBehaviour of this object (not sent to inactive objects).
        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour mb && c.IsAlive && Engine.CallMessage(mb, methodName, value)) received = true;
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Only an exact name is matched here, so a path such as "Parent/Child" finds nothing,
        /// while Unity's GameObject.Find accepts such paths.
        /// </summary>
        public static GameObject Find(string name) => Engine.Objects.Find(go => go.name == name && go.activeInHierarchy);
    }
}
