// Stand-in for the Unity engine's Instantiate: copies a hierarchy; references inside it point at the
// copies, other engine objects are shared, other [Serializable] values, lists and arrays are copied;
// events are copied without the listeners added from code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags c_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var root = original is Component c ? c.gameObject : original as GameObject;
            if (root == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                var map0 = new Dictionary<object, object> { [original] = copy };
                CopyFields(original, copy, typeof(Object), map0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            var rootCopy = CopyObjects(root, map);
            rootCopy.name = root.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component oc) CopyFields(oc, pair.Value, typeof(Component), map);
            if (parent != null) rootCopy.transform.SetParent(parent, worldSpace);
            if (position.HasValue) rootCopy.transform.position = position.Value;
            if (rotation.HasValue) rootCopy.transform.rotation = rotation.Value;
            if (rootCopy.activeInHierarchy) Wake(rootCopy);
            return (Object)map[original];
        }

        static GameObject CopyObjects(GameObject go, Dictionary<object, object> map)
        {
            var copy = new GameObject(go.name, go.transform.GetType()) { layer = go.layer, tag = go.tag };
            copy.SetActive(go.activeSelf);
            map[go] = copy;
            map[go.transform] = copy.transform;
            foreach (var c in go.m_components.Skip(1).Where(c => c))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in go.transform.m_children)
                CopyObjects(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void Wake(GameObject go)
        {
            foreach (var b in go.m_components.OfType<Behaviour>().ToList()) b.Wake();
            foreach (var child in go.transform.m_children.ToList()) if (child.gameObject.activeSelf) Wake(child.gameObject);
        }

        /// <summary>
        /// Copies every non-readonly field, public or private, whether serialized or not, unlike
        /// Unity, which copies only serialized fields. A Behaviour keeps only m_enabled, and a
        /// Transform's parent and child links are skipped because CopyObjects has already built
        /// them.
        /// </summary>
        static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(c_fields))
                {
                    if (f.IsInitOnly || f.DeclaringType == typeof(Transform) && (f.Name == "m_parent" || f.Name == "m_children")) continue;
                    if (f.DeclaringType == typeof(Behaviour) && f.Name != "m_enabled") continue;
                    f.SetValue(to, Map(f.GetValue(from), map));
                }
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            var type = value.GetType();
            if (value is Events.UnityEventBase) return Activator.CreateInstance(type, true);
            if (value is Object || type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Map(item, map));
                return list;
            }
            if (type.IsValueType || !type.IsSerializable && type.GetCustomAttribute<SerializableAttribute>() == null) return value;
            var clone = Activator.CreateInstance(type, true);
            map[value] = clone;
            CopyFields(value, clone, typeof(object), map);
            return clone;
        }
    }
}
