// Stand-in for Unity's scene objects (UnityEngine.Object, GameObject, Component, Transform,
// Camera, MonoBehaviour, TextMesh): a real parent/child hierarchy with real position and rotation
// math, and Unity's "destroyed equals null" rule. Only the members this mod calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    static int _next;
    readonly int _id = ++_next;
    internal bool Destroyed;
    public virtual string name { get; set; } = "";
    public int GetInstanceID() => _id;

    /// <summary>
    /// Destruction takes effect at once here, so the object compares equal to null straight after
    /// the call; Unity delays it until the end of the current frame.
    /// </summary>
    public static void Destroy(Object? o)
    {
        if (o is GameObject go) go.Kill();
        else if (o is Component c) { c.gameObject.Components.Remove(c); c.Destroyed = true; }
    }

    static bool Dead(Object? o) => o is null || o.Destroyed;
    public static bool operator ==(Object? a, Object? b) => Dead(a) && Dead(b) || ReferenceEquals(a, b);
    public static bool operator !=(Object? a, Object? b) => !(a == b);
    public override bool Equals(object? o) => o is Object u && this == u;
    public override int GetHashCode() => _id;
    public static implicit operator bool(Object? o) => !Dead(o);
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();
    public GameObject(string name = "New Game Object") { this.name = name; AddComponent<Transform>(); }
    public Transform transform => (Transform)Components[0];

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        Components.Add(c);
        c.Added();
        return c;
    }

    public T? GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

    /// <summary>
    /// includeInactive is ignored because this stub has no active state; Unity leaves out inactive
    /// objects when it is false.
    /// </summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
        Components.OfType<T>().Concat(transform.Children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

    internal void Kill()
    {
        foreach (var child in transform.Children.ToArray()) child.gameObject.Kill();
        transform.SetParent(null, true);
        foreach (var c in Components) c.Destroyed = true;
        Destroyed = true;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; } = null!;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    internal virtual void Added() { }
}

public class Behaviour : Component { }
public class MonoBehaviour : Behaviour { }

public sealed class Transform : Component
{
    internal readonly List<Transform> Children = new();
    public Transform? parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = new(1, 1, 1);

    /// <summary>
    /// With worldPositionStays set, only world position and rotation are kept; Unity also adjusts
    /// local scale to keep the world scale.
    /// </summary>
    public void SetParent(Transform? p, bool worldPositionStays)
    {
        var (pos, rot) = (position, rotation);
        parent?.Children.Remove(this);
        parent = p;
        p?.Children.Add(this);
        if (worldPositionStays) { position = pos; rotation = rot; }
    }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p)
    {
        var inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parent == null ? inParent : parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        var inParent = parent == null ? p : parent.InverseTransformPoint(p);
        var v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
        return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
    }

    /// <summary>A child by name, or by a path of names split by '/'.</summary>
    public Transform? Find(string path) => path.Split('/').Aggregate((Transform?)this,
        (t, n) => t?.Children.FirstOrDefault(c => c.gameObject.name == n));
}

public sealed class Camera : Behaviour
{
    /// <summary>
    /// This is a settable static that stays null until a caller sets it; Unity's main is read-only
    /// and finds the enabled camera tagged MainCamera.
    /// </summary>
    public static Camera? main { get; set; }
}

/// <summary>3D text in the world; the stand-in only keeps what it was told to show.</summary>
public sealed class TextMesh : Component
{
    public string text { get; set; } = "";
    public float characterSize { get; set; } = 1f;
    public TextAnchor anchor { get; set; }
    public Color color { get; set; } = Color.white;
}

public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
