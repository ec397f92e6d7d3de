// Stand-in for the cloning behind Unity's Object.Instantiate (engine not available here): copies a
// GameObject tree with its components; references into the tree point at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcRoot == null)
            {
                var copy = (Object)s_MemberwiseClone.Invoke(original, null);
                copy.m_Id = Object.NewId();
                copy.name = original.name + "(Clone)";
                // An object that is neither a GameObject nor a component has every field
                // deep-copied here, private and non-serialized ones included, while Unity's
                // Instantiate copies only its serialized data.
                CopyFields(original, copy, typeof(Object), map, true);
                return copy;
            }
            Engine.BeginDefer();
            try
            {
                GameObject root = CloneTree(srcRoot, null, map);
                root.name = srcRoot.name + "(Clone)";
                // Fields of components are copied once every clone exists, so in-tree references can be remapped.
                foreach (object src in new List<object>(map.Keys))
                    if (src is Component c && !(c is Transform)) CopyFields(c, map[c], StopType(c), map, false);
                Transform rt = root.m_Transform, st = srcRoot.m_Transform;
                if (st.m_Parent != null && (parent == null || worldStays)) { rt.position = st.position; rt.rotation = st.rotation; }
                if (parent != null) rt.SetParent(parent, worldStays);
                if (place.HasValue) { rt.position = place.Value.pos; rt.rotation = place.Value.rot; }
                return original is GameObject ? root : (Object)map[original];
            }
            finally { Engine.EndDefer(); }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : null)
            { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            go.m_Transform.CopyLocalFrom(src.m_Transform);
            if (parent != null) { go.m_Transform.m_Parent = parent; parent.m_Children.Add(go.m_Transform); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || !c.IsAlive) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
                Engine.Added(copy);
            }
            foreach (Transform child in src.m_Transform.m_Children) CloneTree(child.m_GameObject, go.m_Transform, map);
            return go;
        }

        // Fields declared by the engine's own base classes are set by the cloner itself.
        static Type StopType(Component c) => c is MonoBehaviour ? typeof(MonoBehaviour) : c is Behaviour ? typeof(Behaviour) : typeof(Component);

        static void CopyFields(object src, object dst, Type stop, Dictionary<object, object> map, bool all)
        {
            Assembly engine = typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!all && t.Assembly != engine && !Serialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
        }

        // Unity copies serialized fields only: public or [SerializeField], not readonly or [NonSerialized].
        static bool Serialized(FieldInfo f) =>
            !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return DeepCopied(t);
        }

        static bool DeepCopied(Type t) =>
            t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && (t.Assembly == typeof(Object).Assembly || (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System")));

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate) return v;
            // References met twice during one clone map to one copy, so a plain serializable
            // object shared by two fields stays shared; Unity's default serialization gives each
            // field its own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                if (t.GetElementType().IsValueType) return map[v] = a.Clone();
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || v is IDictionary))
            {
                object copy = Activator.CreateInstance(t);
                map[v] = copy;
                if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)copy)[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                else foreach (object e in (IList)v) ((IList)copy).Add(CopyValue(e, map));
                return copy;
            }
            if (!DeepCopied(t)) return v;
            object clone = s_MemberwiseClone.Invoke(v, null);
            map[v] = clone;
            CopyFields(v, clone, typeof(object), map, true);
            return clone;
        }
    }
}
