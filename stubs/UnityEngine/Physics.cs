// Stand-in for the Unity engine: plain physics. Colliders are spheres, rigidbodies move by their velocity,
// overlaps that start send OnTriggerEnter / OnCollisionEnter, raycasts hit solid spheres.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum ForceMode
{
    Force = 0,
    Impulse = 1,
    VelocityChange = 2,
    Acceleration = 5
}

public enum QueryTriggerInteraction
{
    UseGlobal,
    Ignore,
    Collide
}

// A sphere of radius 0.5 (SphereCollider: radius) around center, scaled by the largest scale axis.
public class Collider : Behaviour
{
    public bool isTrigger;
    public Vector3 center;

    internal virtual float local_radius => 0.5f;
    internal Vector3 world_center => transform.TransformPoint(center);

    internal float world_radius
    {
        get
        {
            Vector3 s = transform.lossyScale;
            return local_radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public Rigidbody attachedRigidbody
    {
        get
        {
            for (Transform t = transform; t != null; t = t.parent_t)
            {
                Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    return rb;
                }
            }
            return null;
        }
    }
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;

    internal override float local_radius => radius;
}

// Each physics step moves it by its velocity, which drag slows (no gravity: everything stands on y = 0).
public class Rigidbody : Component
{
    public Vector3 velocity;
    public float drag;
    public float mass = 1f;
    public bool isKinematic;

    /// <summary>
    /// Empty in this stub: bodies never sleep here, so there is nothing to wake.
    /// </summary>
    public void WakeUp()
    {
    }

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
    {
        // The change lands on velocity at once, Force and Acceleration are scaled by
        // Time.deltaTime, and isKinematic is not checked; Unity applies forces during the next
        // physics step with its fixed time step and ignores them on kinematic bodies.
        float scale = mode == ForceMode.VelocityChange ? 1f : (mode == ForceMode.Impulse ? 1f / mass : (mode == ForceMode.Acceleration ? Time.deltaTime : Time.deltaTime / mass));
        velocity += force * scale;
    }
}

public struct ContactPoint
{
    public Vector3 point;
    public Vector3 normal;
}

public class Collision
{
    public Collider collider;
    public Rigidbody rigidbody;
    public ContactPoint[] contacts;

    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
}

public struct RaycastHit
{
    public Vector3 point;
    public Vector3 normal;
    public float distance;
    public Collider collider;

    public Transform transform => collider == null ? null : collider.transform;
}

public static class Physics
{
    public const int DefaultRaycastLayers = ~4;

    // Against the sphere colliders in the layer mask (triggers only with Collide); a ray that starts inside a sphere misses it.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        hitInfo = default(RaycastHit);
        Vector3 d = direction.normalized;
        foreach (Collider c in Engine.colliders())
        {
            // UseGlobal counts as Ignore here, so triggers are skipped unless Collide is given;
            // Unity's UseGlobal follows Physics.queriesHitTriggers, which hits triggers by
            // default.
            if ((c.isTrigger && queryTriggerInteraction != QueryTriggerInteraction.Collide) || (layerMask & (1 << c.gameObject.layer)) == 0)
            {
                continue;
            }
            Vector3 oc = origin - c.world_center;
            float b = Vector3.Dot(oc, d);
            float cc = oc.sqrMagnitude - c.world_radius * c.world_radius;
            float t = -b - (float)Math.Sqrt(Math.Max(b * b - cc, 0f));
            if (cc > 0f && b * b >= cc && t >= 0f && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
            {
                Vector3 p = origin + d * t;
                hitInfo = new RaycastHit { point = p, normal = (p - c.world_center).normalized, distance = t, collider = c };
            }
        }
        return hitInfo.collider != null;
    }
}

public static partial class Engine
{
    static HashSet<long> touching = new HashSet<long>();

    internal static List<Collider> colliders()
    {
        List<Collider> list = new List<Collider>();
        foreach (GameObject g in objects)
        {
            if (runs(g))
            {
                list.AddRange(g.comps.FindAll(c => c is Collider col && col.enabled_value && !c.is_destroyed).ConvertAll(c => (Collider)c));
            }
        }
        return list;
    }

    // Agents and rigidbodies move; then pairs (one side with a rigidbody) that start to overlap get their message.
    static void physics_step(float dt)
    {
        foreach (GameObject g in objects.FindAll(runs))
        {
            foreach (Component c in g.comps.ToArray())
            {
                if (c is AI.NavMeshAgent agent && agent.enabled_value)
                {
                    agent.walk(dt);
                }
                else if (c is Rigidbody rb && !rb.isKinematic)
                {
                    rb.velocity *= 1f / (1f + rb.drag * dt);
                    g.transform.position += rb.velocity * dt;
                }
            }
        }
        List<Collider> cols = colliders();
        HashSet<long> was = touching;
        touching = new HashSet<long>();
        List<Action> events = new List<Action>();
        for (int i = 0; i < cols.Count; i++)
        {
            for (int j = i + 1; j < cols.Count; j++)
            {
                Collider a = cols[i];
                Collider b = cols[j];
                Rigidbody ra = a.attachedRigidbody;
                Rigidbody rb = b.attachedRigidbody;
                float r = a.world_radius + b.world_radius;
                long key = ((long)Math.Min(a.uid, b.uid) << 32) | (uint)Math.Max(a.uid, b.uid);
                // Any Rigidbody on either side makes the pair report, kinematic or not; in Unity a
                // kinematic body meeting a collider without a non-kinematic body sends no
                // OnCollisionEnter, though triggers still fire.
                if ((ra == null && rb == null) || ReferenceEquals(ra, rb) || (a.world_center - b.world_center).sqrMagnitude >= r * r || !touching.Add(key) || was.Contains(key))
                {
                    continue;
                }
                bool trigger = a.isTrigger || b.isTrigger;
                object to_a = trigger ? (object)b : collision(a, b, rb);
                object to_b = trigger ? (object)a : collision(b, a, ra);
                string message = trigger ? "OnTriggerEnter" : "OnCollisionEnter";
                events.Add(() => physics_message(a, message, to_a));
                events.Add(() => physics_message(b, message, to_b));
            }
        }
        events.ForEach(e => e());
    }

    // What self receives: the other collider and one contact whose normal points from the other collider to self.
    static Collision collision(Collider self, Collider other, Rigidbody other_body)
    {
        Vector3 n = (self.world_center - other.world_center).normalized;
        ContactPoint cp = new ContactPoint { point = other.world_center + n * other.world_radius, normal = n };
        return new Collision { collider = other, rigidbody = other_body, contacts = new[] { cp } };
    }

    static void physics_message(Collider self, string name, object arg)
    {
        foreach (Component c in self.gameObject.comps.ToArray())
        {
            if (c is MonoBehaviour b && b.awake_called && !b.is_destroyed)
            {
                call(b, name, arg, true);
            }
        }
    }
}
