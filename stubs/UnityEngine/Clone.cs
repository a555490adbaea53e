// Stand-in for the Unity engine: Instantiate, and the serializer's rules for fields (none left null, copies on clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public static partial class Engine
{
    sealed class same_object : IEqualityComparer<Object>
    {
        public bool Equals(Object a, Object b) => ReferenceEquals(a, b);
        public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
    }

    static readonly object skip = new object();
    const BindingFlags all_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // The fields the serializer keeps: public or [SerializeField], not readonly or [NonSerialized], of the scripts' own types.
    static IEnumerable<FieldInfo> serialized_fields(Type type)
    {
        for (Type t = type; t != typeof(object) && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(all_fields))
            {
                if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                {
                    yield return f;
                }
            }
        }
    }

    static bool is_list(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

    static bool serializable_class(Type t) => t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
        && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

    /// <summary>
    /// Value types count as elements only when they are primitives, enums or the engine's own
    /// structs. So in this stub an array or list of a script-defined struct is neither copied by
    /// copy_value nor created by fill, while Unity's serializer copies arrays and lists of
    /// [Serializable] structs.
    /// </summary>
    static bool serializable_element(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
        || serializable_class(t) || (t.IsValueType && t.Assembly == typeof(Engine).Assembly);

    static Type element(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void)) : (is_list(t) ? t.GetGenericArguments()[0] : null);

    // Strings become "", arrays and lists empty, serializable classes new instances (filled the same way).
    static void fill(object o, int depth)
    {
        foreach (FieldInfo f in serialized_fields(o.GetType()))
        {
            Type t = f.FieldType;
            Type e = element(t);
            object v = null;
            if (t.IsValueType || f.GetValue(o) != null)
            {
                continue;
            }
            if (t == typeof(string))
            {
                v = "";
            }
            else if (e != null && serializable_element(e))
            {
                v = t.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(t);
            }
            else if (serializable_class(t) && depth < 7)
            {
                fill(v = Activator.CreateInstance(t), depth + 1);
            }
            if (v != null)
            {
                f.SetValue(o, v);
            }
        }
    }

    // A serializer-style copy: arrays, lists and serializable classes are new; objects inside the clone are repointed.
    static object copy_value(object v, Dictionary<Object, Object> map, int depth)
    {
        Type t = v?.GetType();
        Type e = t == null ? null : element(t);
        // Structs are returned whole. A [Serializable] script struct therefore keeps sharing any
        // array, list or class it holds with the original, and a struct without [Serializable] is
        // copied too. Unity deep-copies the first kind and leaves the second at its initial value.
        if (v == null || t.IsValueType || v is string)
        {
            return v;
        }
        if (v is Object o)
        {
            return map.TryGetValue(o, out Object m) ? m : o;
        }
        if (e != null && serializable_element(e))
        {
            IList from = (IList)v;
            IList to = t.IsArray ? Array.CreateInstance(e, from.Count) : (IList)Activator.CreateInstance(t);
            for (int i = 0; i < from.Count; i++)
            {
                object x = copy_value(from[i], map, depth);
                x = x == skip ? null : x;
                if (t.IsArray)
                {
                    to[i] = x;
                }
                else
                {
                    to.Add(x);
                }
            }
            return to;
        }
        // The new instance takes the value's runtime type, so a subclass stored in a base-class
        // field stays a subclass in the clone. Unity's serializer, without [SerializeReference],
        // rebuilds such a field as its declared type.
        if (serializable_class(t) && depth < 7)
        {
            object to = Activator.CreateInstance(t);
            copy_fields(v, to, map, depth + 1);
            return to;
        }
        return skip;
    }

    static void copy_fields(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        foreach (FieldInfo f in serialized_fields(from.GetType()))
        {
            object v = copy_value(f.GetValue(from), map, depth);
            if (v != skip)
            {
                f.SetValue(to, v);
            }
        }
    }

    // The engine's own components copy all their state (collections copied, objects repointed).
    static void copy_engine_fields(Component from, Component to, Dictionary<Object, Object> map)
    {
        for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.Assembly == typeof(Engine).Assembly ? t.GetFields(all_fields) : new FieldInfo[0])
            {
                object v = f.GetValue(from);
                if (v is Object o)
                {
                    v = map.TryGetValue(o, out Object m) ? m : o;
                }
                else if (v is ICollection)
                {
                    v = v is Array a ? a.Clone() : Activator.CreateInstance(v.GetType(), v);
                }
                f.SetValue(to, v);
            }
        }
    }

    // Copies the object with its children, components and fields; the clones get Awake and OnEnable if active.
    internal static Object instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
    {
        if (!original)
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        Dictionary<Object, Object> map = new Dictionary<Object, Object>(new same_object());
        List<GameObject> made = new List<GameObject>();
        GameObject root = clone_tree(source, map, made);
        root.name = source.name + "(Clone)";
        root.transform.localPosition = placed ? position : source.transform.position;
        root.transform.localRotation = placed ? rotation : source.transform.rotation;
        foreach (KeyValuePair<Object, Object> pair in map)
        {
            if (pair.Key is Component from && !(from is Transform))
            {
                Component to = (Component)pair.Value;
                copy_engine_fields(from, to, map);
                copy_fields(from, to, map, 0);
                fill(to, 0);
                if (from is Behaviour b)
                {
                    ((Behaviour)to).enabled_value = b.enabled_value;
                }
                to.after_clone();
            }
        }
        foreach (GameObject g in made)
        {
            foreach (Component c in g.comps.ToArray())
            {
                if (!c.is_destroyed && !(c is MonoBehaviour b && b.awake_called))
                {
                    wake(c as MonoBehaviour);
                }
            }
        }
        return original is GameObject ? root : map[original];
    }

    static GameObject clone_tree(GameObject source, Dictionary<Object, Object> map, List<GameObject> made)
    {
        GameObject g = new GameObject(source.name) { active_self = source.active_self, tag = source.tag, layer = source.layer };
        made.Add(g);
        map[source] = g;
        map[source.transform] = g.transform;
        g.transform.localPosition = source.transform.localPosition;
        g.transform.localRotation = source.transform.localRotation;
        g.transform.localScale = source.transform.localScale;
        foreach (Component c in source.comps)
        {
            if (!(c is Transform) && !c.is_destroyed)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.game_object = g;
                g.comps.Add(copy);
                map[c] = copy;
            }
        }
        foreach (Transform child in source.transform.children)
        {
            GameObject cg = clone_tree(child.game_object, map, made);
            cg.transform.parent_t = g.transform;
            g.transform.children.Add(cg.transform);
        }
        return g;
    }
}
