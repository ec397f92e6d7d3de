// Stand-in for Unity's UnityEngine.Object (engine not available here): names, Unity null semantics,
// Instantiate, Destroy, DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_Id = NewId();
        string m_Name = "";
        internal bool m_Destroyed;

        internal static int NewId() => ++s_NextId;
        internal virtual Object NameOwner => this;
        internal bool IsAlive => !m_Destroyed;

        public string name { get => NameOwner.m_Name; set => NameOwner.m_Name = value ?? ""; }
        public int GetInstanceID() => m_Id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed object compares equal to null and converts to false, as in Unity.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_Id;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, (position, rotation));

        // Destroy takes effect at the end of the frame (or after t seconds).
        public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Engine.PendingDestroys.Add((obj, Time.time + t)); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the target's hierarchy is moved to the kept scene even when target is
            // not a root; Unity accepts only root objects and warns otherwise.
            if (!IsNull(go)) go.transform.root.gameObject.m_Scene = Engine.DontDestroyScene;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.FindAll(type)) return o;
            return null;
        }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => new List<T>(Engine.Live<T>()).ToArray();
    }
}
