// Stand-in for the Unity engine: frame loop, messages, coroutines, Invoke, destruction, scenes and Resources,
// and Engine, the stand-in's own control surface for the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// Runs a frame loop over scene objects: step advances the clock, calls Start on new behaviours,
/// and broadcasts FixedUpdate, Update and LateUpdate by reflection. It then fires due Invoke
/// entries and resumes coroutines, destroys doomed objects, and loads any scene that was requested.
/// Behaviours get Awake and OnEnable when they are added or activated, but while a scene builder
/// runs these are held back until it returns. A coroutine keeps a stack of nested enumerators and
/// resumes once its wait has passed, a frame has gone by, or the Coroutine it waits on has ended.
/// reset clears all of this shared state between runs.
/// </summary>
public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

// Yielded, it runs as a nested IEnumerator: one MoveNext a frame until keepWaiting is false.
public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;

    public void Reset()
    {
    }
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal IEnumerator root;
    internal string method;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal object wait;
    internal double wake;
    internal int frame;
    internal bool done;
}

public static class Resources
{
    /// <summary>
    /// An unknown path logs an error here and gives null, unlike Unity, whose Resources.Load gives
    /// null without logging anything.
    /// </summary>
    public static Object Load(string path) => Engine.load_prefab(path);
    public static T Load<T>(string path) where T : Object => Engine.load_prefab(path) as T;
}

public static partial class Engine
{
    sealed class invoke_entry
    {
        public MonoBehaviour owner;
        public string method;
        public double time;
        public float rate;
        public bool dead;
    }

    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    internal static readonly List<GameObject> objects = new List<GameObject>();
    static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly List<invoke_entry> invokes = new List<invoke_entry>();
    static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
    static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
    static bool building;
    static string pending_scene;
    static bool quit_sent;
    internal static double now;

    public static string scene_name = "";
    public static bool quit;

    public static void register_scene(string name, Action build) => scenes[name] = build;
    public static void register_prefab(string path, GameObject prefab) => prefabs[path] = prefab;
    public static List<GameObject> roots() => objects.FindAll(g => !g.is_destroyed && g.transform.parent_t == null && !g.asset_root);

    // An asset root: it and everything under it get no messages and can't be found, their clones can.
    public static GameObject new_prefab(string name) => new GameObject(name) { asset_root = true };

    public static void step(float dt)
    {
        Time.deltaTime = dt;
        now += dt;
        Time.time = (float)now;
        Time.frameCount++;
        run_starts();
        broadcast("FixedUpdate");
        physics_step(dt);
        run_starts();
        broadcast("Update");
        run_invokes();
        animate();
        run_coroutines();
        broadcast("LateUpdate");
        foreach (KeyValuePair<Object, double> d in doomed.FindAll(d => now >= d.Value - 1e-6))
        {
            doomed.Remove(d);
            destroy_now(d.Key);
        }
        objects.RemoveAll(g => g.is_destroyed);
        if (quit && !quit_sent)
        {
            quit_sent = true;
            behaviours(b => true).ForEach(b => call(b, "OnApplicationQuit", null, false));
        }
        if (pending_scene != null)
        {
            load_scene(pending_scene);
        }
        Input.end_frame();
    }

    public static void reset()
    {
        foreach (GameObject g in roots())
        {
            destroy_now(g);
        }
        objects.RemoveAll(g => g.is_destroyed);
        foreach (IList list in new IList[] { deferred, coroutines, invokes, doomed, anim_events })
        {
            list.Clear();
        }
        touching.Clear();
        building = false;
        pending_scene = null;
        now = 0;
        Time.time = 0f;
        Time.deltaTime = 0f;
        Time.frameCount = 0;
        Input.clear();
        Screen.SetResolution(1920, 1080, true);
        scene_name = "";
        quit = false;
        quit_sent = false;
    }

    // Destroys the running scene (not DontDestroyOnLoad objects) and runs the builder. Awake and OnEnable of what
    // the builder adds wait until it returns, as Unity loads a whole scene before waking it.
    public static void load_scene(string name)
    {
        pending_scene = null;
        if (!scenes.TryGetValue(name, out Action build))
        {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            return;
        }
        foreach (GameObject g in roots())
        {
            if (!g.dont_destroy)
            {
                destroy_now(g);
            }
        }
        objects.RemoveAll(g => g.is_destroyed);
        scene_name = name;
        building = true;
        try
        {
            build();
        }
        finally
        {
            building = false;
        }
        MonoBehaviour[] woken = deferred.ToArray();
        deferred.Clear();
        foreach (MonoBehaviour b in woken)
        {
            if (!b.is_destroyed && !b.awake_called && runs(b.game_object))
            {
                awake(b);
            }
        }
    }

    // An unknown name logs its error at once.
    internal static void request_scene(string name)
    {
        if (scenes.ContainsKey(name))
        {
            pending_scene = name;
        }
        else
        {
            load_scene(name);
        }
    }

    internal static GameObject load_prefab(string path)
    {
        if (!prefabs.TryGetValue(path, out GameObject g))
        {
            Debug.LogError("Resources.Load: nothing at '" + path + "'");
        }
        return g;
    }

    // A live scene object, active in the hierarchy: only those get messages.
    internal static bool runs(GameObject g)
    {
        if ((object)g == null || g.is_destroyed)
        {
            return false;
        }
        Transform t = g.transform;
        for (; t.parent_t != null; t = t.parent_t)
        {
            if (!t.game_object.active_self)
            {
                return false;
            }
        }
        return t.game_object.active_self && !t.game_object.asset_root;
    }

    internal static Component add_component(GameObject g, Type type)
    {
        Component c = (Component)Activator.CreateInstance(type, true);
        c.game_object = g;
        fill(c, 0);
        g.comps.Add(c);
        wake(c as MonoBehaviour);
        return c;
    }

    // A new component: deferred while a scene is built, else woken at once if its object runs.
    static void wake(MonoBehaviour b)
    {
        if (b != null && !b.game_object.is_asset)
        {
            if (building)
            {
                deferred.Add(b);
            }
            else if (runs(b.game_object))
            {
                awake(b);
            }
        }
    }

    static void awake(MonoBehaviour b)
    {
        if (!b.awake_called)
        {
            b.awake_called = true;
            call(b, "Awake", null, false);
        }
        if (b.enabled_value && !b.enable_called && !b.is_destroyed && runs(b.game_object))
        {
            b.enable_called = true;
            call(b, "OnEnable", null, false);
        }
    }

    // Applies a change of active state or parent, then messages the part that starts or stops running.
    internal static void change_hierarchy(GameObject g, Action change)
    {
        bool was = runs(g);
        change();
        if (was != runs(g) && !building)
        {
            notify(g, !was);
        }
    }

    // Starting: Awake (if never called) and OnEnable. Stopping: OnDisable, and the coroutines end.
    static void notify(GameObject g, bool active)
    {
        foreach (Component c in g.comps.ToArray())
        {
            if (c is MonoBehaviour b && !b.is_destroyed)
            {
                if (active)
                {
                    awake(b);
                }
                else
                {
                    stop_coroutines(x => x.owner == b);
                    if (b.enable_called)
                    {
                        b.enable_called = false;
                        call(b, "OnDisable", null, false);
                    }
                }
            }
        }
        foreach (Transform t in g.transform.children.ToArray())
        {
            if (t.game_object.active_self)
            {
                notify(t.game_object, active);
            }
        }
    }

    internal static void destroy_later(Object o, float t)
    {
        if (o)
        {
            doomed.Add(new KeyValuePair<Object, double>(o, now + t));
        }
    }

    internal static void destroy_now(Object o)
    {
        if (!o)
        {
            return;
        }
        if (o is GameObject g)
        {
            if (runs(g))
            {
                notify(g, false);
            }
            kill(g);
            g.transform.parent_t?.children.Remove(g.transform);
        }
        else if (o is Component c && !(c is Transform))
        {
            if (c is MonoBehaviour b)
            {
                b.enabled = false;
                stop_coroutines(x => x.owner == b);
            }
            kill_component(c);
            c.game_object.comps.Remove(c);
        }
        else
        {
            o.is_destroyed = true;
        }
    }

    static void kill(GameObject g)
    {
        foreach (Transform t in g.transform.children.ToArray())
        {
            kill(t.game_object);
        }
        g.comps.ForEach(kill_component);
        g.is_destroyed = true;
    }

    static void kill_component(Component c)
    {
        if (c is MonoBehaviour b && b.awake_called)
        {
            call(b, "OnDestroy", null, false);
        }
        c.is_destroyed = true;
    }

    // messages

    static List<MonoBehaviour> behaviours(Predicate<MonoBehaviour> pick)
    {
        List<MonoBehaviour> list = new List<MonoBehaviour>();
        foreach (GameObject g in objects)
        {
            if (runs(g))
            {
                foreach (Component c in g.comps)
                {
                    if (c is MonoBehaviour b && b.enabled_value && b.awake_called && !b.is_destroyed && pick(b))
                    {
                        list.Add(b);
                    }
                }
            }
        }
        return list;
    }

    static bool still_runs(MonoBehaviour b) => b.enabled_value && !b.is_destroyed && runs(b.game_object);

    static void broadcast(string name)
    {
        foreach (MonoBehaviour b in behaviours(b => b.start_called && find(b.GetType(), name, false) != null))
        {
            if (still_runs(b))
            {
                call(b, name, null, false);
            }
        }
    }

    // Start comes before the first Update (and FixedUpdate); components added by a Start get theirs too.
    static void run_starts()
    {
        for (int pass = 0; pass < 8; pass++)
        {
            List<MonoBehaviour> list = behaviours(b => !b.start_called);
            foreach (MonoBehaviour b in list)
            {
                if (!b.start_called && still_runs(b))
                {
                    b.start_called = true;
                    call(b, "Start", null, false);
                }
            }
            if (list.Count == 0)
            {
                return;
            }
        }
    }

    // A method by name whatever its access, inherited too: [0] without parameters, [1] with one.
    static MethodInfo find(Type type, string name, bool has_value)
    {
        if (!methods.TryGetValue((type, name), out MethodInfo[] found))
        {
            methods[(type, name)] = found = new MethodInfo[2];
            for (Type t = type; t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n < 2 && found[n] == null)
                    {
                        found[n] = m;
                    }
                }
            }
        }
        return has_value ? found[1] ?? found[0] : found[0] ?? found[1];
    }

    // Calls the named method if the component has one (then true); a returned IEnumerator runs as a coroutine.
    internal static bool call(Component target, string name, object value, bool has_value)
    {
        MethodInfo m = find(target.GetType(), name, has_value);
        if (m != null && invoke_method(target, m, value, has_value) is IEnumerator e)
        {
            start_coroutine((MonoBehaviour)target, e, name);
        }
        return m != null;
    }

    // A method with no parameter is called without the value; errors are logged, as Unity does.
    static object invoke_method(Component target, MethodInfo m, object value, bool has_value)
    {
        object[] args = null;
        try
        {
            if (m.GetParameters().Length == 1)
            {
                Type type = m.GetParameters()[0].ParameterType;
                if (!has_value)
                {
                    throw new ArgumentException("calling " + m.Name + " with no parameters but the function requires 1");
                }
                args = new[] { value == null || type.IsInstanceOfType(value) ? value : (type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture)) };
            }
            return m.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            log_exception(e.InnerException);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to call function " + m.Name + " of class " + target.GetType().Name + ": " + e.Message);
        }
        return null;
    }

    internal static void send_message(GameObject g, string name, object value, bool has_value, SendMessageOptions options)
    {
        bool found = false;
        if (g && g.activeInHierarchy)
        {
            foreach (Component c in g.comps.ToArray())
            {
                found |= c is MonoBehaviour && !c.is_destroyed && call(c, name, value, has_value);
            }
        }
        if (!found && options == SendMessageOptions.RequireReceiver)
        {
            Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }

    internal static void log_exception(Exception e)
    {
        Debug.LogError(e.GetType().Name + ": " + e.Message + (e.StackTrace == null ? "" : " " + e.StackTrace.Split('\n')[0].Trim()));
    }

    // coroutines: yield null, WaitForSeconds, a nested IEnumerator (run to its end first), WWW, a Coroutine

    internal static Coroutine start_coroutine(MonoBehaviour b, IEnumerator routine, string method)
    {
        if (!b.game_object.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
            return null;
        }
        Coroutine c = new Coroutine { owner = b, root = routine, method = method };
        c.stack.Push(routine);
        coroutines.Add(c);
        advance(c);
        return c;
    }

    internal static Coroutine start_coroutine(MonoBehaviour b, string method, object value, bool has_value)
    {
        MethodInfo m = find(b.GetType(), method, has_value);
        if (m != null && invoke_method(b, m, value, has_value) is IEnumerator e)
        {
            return start_coroutine(b, e, method);
        }
        Debug.LogError("Coroutine '" + method + "' couldn't be started!");
        return null;
    }

    internal static void stop_coroutines(Predicate<Coroutine> which)
    {
        coroutines.FindAll(which).ForEach(c => c.done = true);
    }

    // Runs the coroutine to its next yield.
    static void advance(Coroutine c)
    {
        while (c.stack.Count > 0 && !c.done)
        {
            IEnumerator top = c.stack.Peek();
            try
            {
                if (!top.MoveNext())
                {
                    c.stack.Pop();
                    continue;
                }
            }
            catch (Exception e)
            {
                log_exception(e);
                break;
            }
            if (top.Current is IEnumerator inner)
            {
                c.stack.Push(inner);
                continue;
            }
            c.wait = top.Current;
            c.frame = Time.frameCount;
            c.wake = now + (c.wait is WaitForSeconds w ? w.seconds : 0f);
            return;
        }
        c.done = true;
    }

    static void run_coroutines()
    {
        foreach (Coroutine c in coroutines.ToArray())
        {
            if (!c.done && !runs(c.owner.game_object))
            {
                c.done = true;
            }
            if (!c.done && (c.wait is Coroutine other ? other.done : Time.frameCount > c.frame && now >= c.wake - 1e-6))
            {
                advance(c);
            }
        }
        coroutines.RemoveAll(c => c.done);
    }

    // Invoke and InvokeRepeating go on while the object is inactive, as in Unity, until destroyed or cancelled.

    internal static void invoke(MonoBehaviour b, string method, float time, float rate)
    {
        invokes.Add(new invoke_entry { owner = b, method = method, time = now + time, rate = rate });
    }

    internal static void cancel_invoke(MonoBehaviour b, string method)
    {
        invokes.FindAll(e => e.owner == b && (method == null || e.method == method)).ForEach(e => e.dead = true);
    }

    static void run_invokes()
    {
        foreach (invoke_entry e in invokes.ToArray())
        {
            for (int n = 0; n < 100 && !e.dead && now >= e.time - 1e-6; n++)
            {
                e.dead = e.rate < 0f || e.owner.is_destroyed;
                e.time += Math.Max(e.rate, 0.001f);
                if (!e.owner.is_destroyed && !call(e.owner, e.method, null, false))
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                }
            }
        }
        invokes.RemoveAll(e => e.dead);
    }
}
