// Stand-in for the Unity engine: the nav mesh is the ground plane y = 0; agents walk straight to their destination.
using System;

namespace UnityEngine.AI;

public struct NavMeshHit
{
    public Vector3 position;
    public float distance;
    public bool hit;
}

public static class NavMesh
{
    public const int AllAreas = -1;

    /// <summary>
    /// areaMask is ignored and the whole plane y = 0 counts as nav mesh, so any point within
    /// maxDistance of it is found; Unity samples only the baked mesh in the given areas.
    /// </summary>
    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        float d = Math.Abs(sourcePosition.y);
        hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z), distance = d, hit = d <= maxDistance };
        return hit.hit;
    }
}

// While enabled and not stopped, walks its transform toward the destination at speed and reports that velocity.
public class NavMeshAgent : Behaviour
{
    public float speed = 3.5f;
    public float stoppingDistance;
    public bool isStopped;
    Vector3 target;
    bool has_path;
    Vector3 moved;

    public Vector3 velocity => enabled_value ? moved : Vector3.zero;
    public bool hasPath => has_path;
    public float remainingDistance => has_path ? flat(target - transform.position).magnitude : 0f;

    public Vector3 destination
    {
        get => has_path ? target : transform.position;
        set => SetDestination(value);
    }

    public bool SetDestination(Vector3 target_position)
    {
        target = target_position;
        has_path = true;
        return true;
    }

    public void ResetPath()
    {
        has_path = false;
        moved = Vector3.zero;
    }

    internal override void enabled_changed() => ResetPath();

    static Vector3 flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    internal void walk(float dt)
    {
        Vector3 d = flat(target - transform.position);
        float dist = d.magnitude;
        moved = Vector3.zero;
        has_path &= dist > Math.Max(stoppingDistance, 0.001f);
        if (has_path && !isStopped && dt > 0f)
        {
            float step = Math.Min(speed * dt, dist);
            moved = d / dist * (step / dt);
            transform.position += d / dist * step;
        }
    }
}
