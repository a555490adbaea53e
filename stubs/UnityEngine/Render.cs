// Stand-in for the Unity engine: rendering, sound, particles, animation and cameras keep their values and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public enum LightShadows
{
    None,
    Hard,
    Soft
}

public enum LightRenderMode
{
    Auto,
    ForcePixel,
    ForceVertex
}

public class Material : Object
{
    readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

    public Material()
    {
    }

    public Material(Material source)
    {
        name = source.name;
        colors = new Dictionary<string, Color>(source.colors);
    }

    public Color color
    {
        get => GetColor("_Color");
        set => SetColor("_Color", value);
    }

    public void SetColor(string property, Color value) => colors[property] = value;
    public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.white;
}

// material is the renderer's own copy of sharedMaterial, made on first use, as in Unity.
public class Renderer : Behaviour
{
    Material shared = new Material();
    Material own;
    public bool receiveShadows = true;
    public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;

    public Material sharedMaterial
    {
        get => shared;
        // Setting sharedMaterial also makes material return that same object rather than a copy;
        // in Unity the next read of material would instance it.
        set => shared = own = value;
    }

    public Material material
    {
        get => own ?? (own = new Material(shared ?? new Material()));
        set => shared = own = value;
    }

    public Material[] materials => new[] { material };

    internal override void after_clone()
    {
        shared = own ?? shared;
        own = null;
    }
}

public class Light : Behaviour
{
    public Color color = Color.white;
    public float intensity = 1f;
    public LightShadows shadows;
    public LightRenderMode renderMode;
}

public class TextMesh : Component
{
    public string text = "";
    public Color color = Color.white;
}

public class Texture : Object
{
    public int width;
    public int height;
}

// Holds the bytes it was loaded from (stand-in member bytes).
public class Texture2D : Texture
{
    public byte[] bytes;

    public Texture2D(int width, int height)
    {
        this.width = width;
        this.height = height;
    }
}

public class AudioClip : Object
{
}

// play_count (stand-in member) counts Play calls.
public class AudioSource : Behaviour
{
    public AudioClip clip;
    public int play_count;
    public bool isPlaying { get; private set; }

    /// <summary>
    /// isPlaying stays true until Stop is called; Unity sets it back to false when the clip
    /// finishes.
    /// </summary>
    public void Play()
    {
        isPlaying = true;
        play_count++;
    }

    public void Stop() => isPlaying = false;
}

// emission.rateOverTime, shape.scale and shape.boxThickness write through to the system.
public class ParticleSystem : Component
{
    internal float rate = 10f;
    internal Vector3 shape_scale = Vector3.one;
    internal Vector3 box_thickness;

    public bool isPlaying { get; private set; }
    public EmissionModule emission => new EmissionModule { system = this };
    public ShapeModule shape => new ShapeModule { system = this };
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;

    public struct MinMaxCurve
    {
        public float constant;

        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
    }

    public struct EmissionModule
    {
        internal ParticleSystem system;

        public MinMaxCurve rateOverTime
        {
            get => system.rate;
            set => system.rate = value.constant;
        }
    }

    public struct ShapeModule
    {
        internal ParticleSystem system;

        public Vector3 scale
        {
            get => system.shape_scale;
            set => system.shape_scale = value;
        }

        public Vector3 boxThickness
        {
            get => system.box_thickness;
            set => system.box_thickness = value;
        }
    }
}

// Legacy animation: keeps whether it plays.
public class Animation : Behaviour
{
    public bool isPlaying { get; private set; }

    /// <summary>
    /// Always returns true and ignores the name; Unity returns false when no clip of that name can
    /// be played.
    /// </summary>
    public bool Play(string animation = "") => isPlaying = true;

    public void Stop() => isPlaying = false;
}

// Keeps its parameters; add_event (stand-in member) gives a state an animation event.
public class Animator : Behaviour
{
    internal sealed class anim_event
    {
        public string state;
        public float delay;
        public string method;
        public object value;
    }

    readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
    readonly Dictionary<int, int> entries = new Dictionary<int, int>();
    readonly List<anim_event> events = new List<anim_event>();
    public float speed = 1f;

    // When the Animator enters that state, after delay seconds it sends method(value) to its GameObject,
    // unless that layer changed state (or entered it anew) meanwhile.
    public void add_event(string state, float delay, string method, object value)
    {
        events.Add(new anim_event { state = state, delay = delay, method = method, value = value });
    }

    internal bool in_entry(int layer, int entry) => entries.TryGetValue(layer, out int e) && e == entry;

    // layer -1 means the first layer
    public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
    {
        layer = Math.Max(layer, 0);
        entries[layer] = (entries.TryGetValue(layer, out int e) ? e : 0) + 1;
        events.FindAll(ev => ev.state == stateName).ForEach(ev => Engine.schedule_event(this, layer, entries[layer], ev));
    }

    /// <summary>
    /// The transition duration is ignored and the state starts at once.
    /// </summary>
    public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(stateName, layer);
    public void SetFloat(string name, float value) => parameters[name] = value;
    public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
    public void SetBool(string name, bool value) => parameters[name] = value;
    public void SetInteger(string name, int value) => parameters[name] = value;
    public void SetTrigger(string name) => parameters[name] = true;
    /// <summary>
    /// Look-at IK does nothing in this stub.
    /// </summary>
    public void SetLookAtPosition(Vector3 position) { }
    public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
}

public class Camera : Behaviour
{
    public float fieldOfView = 60f;

    // The enabled camera tagged "MainCamera" in the running scene.
    public static Camera main => Array.Find((Camera[])FindObjectsOfType(typeof(Camera)), c => c.enabled_value && c.CompareTag("MainCamera"));

    // A perspective ray from the camera through the screen point.
    public Ray ScreenPointToRay(Vector3 screen_position)
    {
        float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        float nx = (2f * screen_position.x / Screen.width - 1f) * tan * Screen.width / Screen.height;
        float ny = (2f * screen_position.y / Screen.height - 1f) * tan;
        // The ray starts at the camera position, not on the near plane as in Unity, and always
        // uses a perspective projection.
        return new Ray(transform.position, transform.TransformDirection(nx, ny, 1f));
    }
}

public static partial class Engine
{
    sealed class pending_event
    {
        public Animator animator;
        public int layer;
        public int entry;
        public double due;
        public Animator.anim_event ev;
    }

    static readonly List<pending_event> anim_events = new List<pending_event>();

    internal static void schedule_event(Animator a, int layer, int entry, Animator.anim_event ev)
    {
        anim_events.Add(new pending_event { animator = a, layer = layer, entry = entry, due = now + ev.delay, ev = ev });
    }

    // The animation events that are due, then OnAnimatorIK on the scripts beside each running Animator.
    static void animate()
    {
        foreach (pending_event p in anim_events.FindAll(p => now >= p.due - 1e-6 || !p.animator))
        {
            anim_events.Remove(p);
            if (p.animator && p.animator.in_entry(p.layer, p.entry) && runs(p.animator.gameObject))
            {
                send_message(p.animator.gameObject, p.ev.method, p.ev.value, true, SendMessageOptions.RequireReceiver);
            }
        }
        foreach (Animator a in (Animator[])Object.FindObjectsOfType(typeof(Animator)))
        {
            foreach (MonoBehaviour b in a.enabled_value ? a.GetComponents<MonoBehaviour>() : new MonoBehaviour[0])
            {
                if (still_runs(b) && b.awake_called)
                {
                    // Sent each frame with layer 0 whether or not any layer has its IK pass on;
                    // Unity calls OnAnimatorIK only for layers with IK pass enabled, passing each
                    // layer's index.
                    call(b, "OnAnimatorIK", 0, true);
                }
            }
        }
    }
}
