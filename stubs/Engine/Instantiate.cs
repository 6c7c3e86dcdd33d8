// Stand-in for Unity's Object.Instantiate: deep copy of a hierarchy with its serialized fields, references into the copy remapped.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stubs;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Object), typeof(object) };

        internal static T Instantiate<T>(T original, Transform parent, bool withParent) where T : Object
        {
            var w = World.Require();
            // Any other Object type throws here, while Unity can also instantiate assets such as a
            // ScriptableObject.
            var src = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Instantiate needs a GameObject or a Component");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(src, null, map);
            copy.objectName = src.objectName + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);

            var t = copy.transform;
            if (withParent && parent != null)
            {
                t.Detach();
                t.parentT = parent;
                parent.children.Add(t);
                t.m_LocalPosition = src.transform.m_LocalPosition;
            }
            else t.m_LocalPosition = src.transform.position;

            if (copy.activeInHierarchy && !w.Building) Lifecycle.Activate(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.objectName, parent is null) { active = src.active };
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.m_LocalPosition = src.transform.m_LocalPosition;
            t.m_LocalScale = src.transform.m_LocalScale;
            t.m_LocalEulerAngles = src.transform.m_LocalEulerAngles;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var ch in src.transform.children)
                if (!ch.destroyed) CopyTree(ch.gameObject, t, map);
            return go;
        }

        static FieldInfo[] Fields(Type type) => fieldCache.GetOrAdd(type, t =>
        {
            var list = new List<FieldInfo>();
            for (; !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType))
                        list.Add(f);
            return list.ToArray();
        });

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(type)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Serializable(Type t)
        {
            // Every struct counts as serializable here, whereas Unity serializes only its own
            // structs and those marked Serializable.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && Serializable(e);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null class field stays null in the copy. Unity's serializer has no null for
                // such fields and gives the clone a new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(CopyValue(x, map));
                    return list;
                case PersistentCall p:
                    return new PersistentCall { target = (Object)CopyValue(p.target, map), method = p.method, args = (object[])CopyValue(p.args, map) };
            }
            var type = v.GetType();
            // A struct is returned as is, so Object references inside it still point at the
            // original. Unity remaps them as it does in other serialized fields.
            if (type.IsValueType) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, type, map);
            return copy;
        }
    }
}
