// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine;

public enum SendMessageOptions
{
    RequireReceiver,
    DontRequireReceiver
}

public sealed class SerializeField : Attribute
{
}

public sealed class ExecuteInEditMode : Attribute
{
}

// A destroyed object compares equal to null.
public class Object
{
    static int next_uid;
    internal int uid = Interlocked.Increment(ref next_uid);
    internal bool is_destroyed;
    string object_name = "";

    public virtual string name
    {
        get => object_name;
        set => object_name = value;
    }

    public static bool operator ==(Object a, Object b)
    {
        bool an = (object)a == null || a.is_destroyed;
        bool bn = (object)b == null || b.is_destroyed;
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => (object)o != null && !o.is_destroyed;
    public override bool Equals(object other) => other == null ? is_destroyed : ReferenceEquals(this, other);
    public override int GetHashCode() => uid;

    public static void Destroy(Object obj, float t = 0f) => Engine.destroy_later(obj, t);
    public static void DestroyImmediate(Object obj) => Engine.destroy_now(obj);

    public static void DontDestroyOnLoad(Object target)
    {
        // Unity applies this only to root GameObjects and warns about a child, while this stub
        // marks the child's whole root as kept.
        GameObject g = target as GameObject ?? (target as Component)?.gameObject;
        if (g)
        {
            g.transform.root.gameObject.dont_destroy = true;
        }
    }

    public static Object FindObjectOfType(Type type)
    {
        Object[] found = FindObjectsOfType(type);
        return found.Length > 0 ? found[0] : null;
    }

    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

    // Active live objects only; the array's runtime type is type[] (scripts cast it with "as X[]").
    public static Object[] FindObjectsOfType(Type type)
    {
        // Only components are gathered, so typeof(GameObject) gives an empty array here, while
        // Unity returns the active GameObjects for it.
        List<Object> found = new List<Object>();
        foreach (GameObject g in Engine.objects)
        {
            if (Engine.runs(g))
            {
                found.AddRange(g.comps.FindAll(c => type.IsInstanceOfType(c) && !c.is_destroyed));
            }
        }
        Array result = Array.CreateInstance(type, found.Count);
        Array.Copy(found.ToArray(), result, found.Count);
        return (Object[])result;
    }

    public static Object Instantiate(Object original) => Engine.instantiate(original, false, Vector3.zero, Quaternion.identity);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.instantiate(original, true, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Engine.instantiate(original, false, Vector3.zero, Quaternion.identity);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.instantiate(original, true, position, rotation);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new List<Component>();
    internal bool active_self = true;
    internal bool dont_destroy;
    internal bool asset_root;
    public int layer;
    /// <summary>
    /// Any string is accepted as a tag in this stub, while Unity throws when a tag is set that the
    /// project does not define.
    /// </summary>
    public string tag = "Untagged";

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = new Transform { game_object = this };
        comps.Add(transform);
        Engine.objects.Add(this);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public bool activeSelf => active_self;

    public bool activeInHierarchy
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent_t)
            {
                if (!t.game_object.active_self)
                {
                    return false;
                }
            }
            return true;
        }
    }

    // an asset: part of a prefab made by Engine.new_prefab
    internal bool is_asset => transform.root.game_object.asset_root;

    public bool CompareTag(string t) => tag == t;
    public void SetActive(bool value) => Engine.change_hierarchy(this, () => active_self = value);
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) => Engine.add_component(this, type);
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public Component GetComponent(Type type) => comps.Find(c => type.IsInstanceOfType(c) && !c.is_destroyed);
    public T[] GetComponents<T>() => collect<T>(this, true, false, new List<T>()).ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => collect<T>(this, includeInactive, true, new List<T>()).Find(c => true);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => collect<T>(this, includeInactive, true, new List<T>()).ToArray();

    static List<T> collect<T>(GameObject g, bool include_inactive, bool deep, List<T> list)
    {
        if (include_inactive || g.activeInHierarchy)
        {
            foreach (Component c in g.comps)
            {
                if (c is T t && !c.is_destroyed)
                {
                    list.Add(t);
                }
            }
            foreach (Transform child in deep ? g.transform.children : new List<Transform>())
            {
                collect(child.game_object, include_inactive, true, list);
            }
        }
        return list;
    }

    public void SendMessage(string methodName) => Engine.send_message(this, methodName, null, false, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, object value) => Engine.send_message(this, methodName, value, true, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, SendMessageOptions options) => Engine.send_message(this, methodName, null, false, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options) => Engine.send_message(this, methodName, value, true, options);
    /// <summary>
    /// A tag that is not defined simply matches nothing here, unlike Unity, which throws a
    /// UnityException for an undefined tag.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.FindAll(g => g.tag == tag && Engine.runs(g)).ToArray();
}

public class Component : Object
{
    internal GameObject game_object;

    public GameObject gameObject => game_object;
    public Transform transform => game_object.transform;

    public override string name
    {
        get => game_object.name;
        set => game_object.name = value;
    }

    public string tag
    {
        get => game_object.tag;
        set => game_object.tag = value;
    }

    public bool CompareTag(string t) => game_object.tag == t;
    public T GetComponent<T>() => game_object.GetComponent<T>();
    public T[] GetComponents<T>() => game_object.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => game_object.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => game_object.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName) => game_object.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => game_object.SendMessage(methodName, value);
    public void SendMessage(string methodName, SendMessageOptions options) => game_object.SendMessage(methodName, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options) => game_object.SendMessage(methodName, value, options);

    // on the clone, after Instantiate copied the fields
    internal virtual void after_clone()
    {
    }
}

public class Behaviour : Component
{
    internal bool enabled_value = true;

    public bool enabled
    {
        get => enabled_value;
        set
        {
            if (enabled_value != value)
            {
                enabled_value = value;
                enabled_changed();
            }
        }
    }

    internal virtual void enabled_changed()
    {
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awake_called;
    internal bool start_called;
    internal bool enable_called;

    internal override void enabled_changed()
    {
        if (awake_called && Engine.runs(game_object) && enabled_value != enable_called)
        {
            enable_called = enabled_value;
            Engine.call(this, enabled_value ? "OnEnable" : "OnDisable", null, false);
        }
    }

    public static void print(object message) => Debug.Log(message);
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.start_coroutine(this, routine, null);
    public Coroutine StartCoroutine(string methodName) => Engine.start_coroutine(this, methodName, null, false);
    public Coroutine StartCoroutine(string methodName, object value) => Engine.start_coroutine(this, methodName, value, true);
    public void StopCoroutine(IEnumerator routine) => Engine.stop_coroutines(c => c.owner == this && c.root == routine);
    public void StopCoroutine(Coroutine routine) => Engine.stop_coroutines(c => c == routine);
    public void StopCoroutine(string methodName) => Engine.stop_coroutines(c => c.owner == this && c.method == methodName);
    public void StopAllCoroutines() => Engine.stop_coroutines(c => c.owner == this);
    public void Invoke(string methodName, float time) => Engine.invoke(this, methodName, time, -1f);
    public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invoke(this, methodName, time, repeatRate);
    public void CancelInvoke(string methodName = null) => Engine.cancel_invoke(this, methodName);
}
