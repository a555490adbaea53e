// Stand-in for the Unity engine: Transform with a real parent hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space
{
    World,
    Self
}

public class Transform : Component, IEnumerable
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
    internal Transform parent_t;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 position
    {
        get => parent_t == null ? localPosition : parent_t.TransformPoint(localPosition);
        set => localPosition = parent_t == null ? value : parent_t.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent_t == null ? localRotation : parent_t.rotation * localRotation;
        set => localRotation = parent_t == null ? value : Quaternion.Inverse(parent_t.rotation) * value;
    }

    public Vector3 eulerAngles
    {
        get => rotation.eulerAngles;
        set => rotation = Quaternion.Euler(value);
    }

    public Vector3 localEulerAngles
    {
        get => localRotation.eulerAngles;
        set => localRotation = Quaternion.Euler(value);
    }

    public Vector3 forward
    {
        get => rotation * Vector3.forward;
        set => rotation = Quaternion.LookRotation(value);
    }

    /// <summary>
    /// Scales are multiplied axis by axis and the parents' rotations are ignored. Unity's
    /// lossyScale also takes rotation into account, so the two agree only while no parent is
    /// rotated.
    /// </summary>
    public Vector3 lossyScale => parent_t == null ? localScale : Vector3.Scale(parent_t.lossyScale, localScale);

    // Setting the parent keeps the world position, rotation and scale.
    public Transform parent
    {
        get => parent_t;
        set => SetParent(value, true);
    }

    public Transform root => parent_t == null ? this : parent_t.root;
    public int childCount => children.Count;
    /// <summary>
    /// An index out of range throws the list's ArgumentOutOfRangeException in this stub, where
    /// Unity throws a UnityException ("Transform child out of bounds").
    /// </summary>
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        if (p != null && p.IsChildOf(this))
        {
            Debug.LogError("SetParent: a transform can't become its own descendant");
            return;
        }
        Vector3 wp = position;
        Quaternion wr = rotation;
        Vector3 ws = lossyScale;
        Engine.change_hierarchy(game_object, () =>
        {
            parent_t?.children.Remove(this);
            parent_t = p;
            p?.children.Add(this);
        });
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = divide(ws, p == null ? Vector3.one : p.lossyScale);
        }
    }

    static Vector3 divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

    // A child by name, or a path of names separated by "/".
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (string part in path.Split('/'))
        {
            t = t?.children.Find(c => c.name == part);
        }
        return t;
    }

    public bool IsChildOf(Transform p) => this == p || (parent_t != null && parent_t.IsChildOf(p));

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parent_t == null ? v : parent_t.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 v = parent_t == null ? p : parent_t.InverseTransformPoint(p);
        return divide(Quaternion.Inverse(localRotation) * (v - localPosition), localScale);
    }

    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }
        else
        {
            rotation = Quaternion.Euler(eulers) * rotation;
        }
    }

    public void Translate(Vector3 translation, Space relativeTo = Space.Self)
    {
        position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
    }

    public void LookAt(Vector3 target)
    {
        rotation = Quaternion.LookRotation(target - position);
    }
}
