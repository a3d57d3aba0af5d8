// Stand-in for the Unity engine: nothing renders, colliders are spheres that only report contacts, the floor is at
// height 0, scale does not pass down to children. EngineLoop, its own, starts a scene and runs its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using N = System.Numerics;

namespace UnityEngine;

public class SerializeField : Attribute { }
public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public class CreateAssetMenuAttribute : Attribute { }

public struct Vector2(float x, float y)
{
    public float x = x, y = y;
    public Vector2 normalized { get { var n = ((Vector3)this).normalized; return new(n.x, n.y); } }
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static readonly Vector3 zero = default, one = new(1, 1, 1), up = new(0, 1, 0), down = new(0, -1, 0), forward = new(0, 0, 1), right = new(1, 0, 0);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    internal N.Vector3 Numeric => new(x, y, z);
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;
    public static Quaternion identity => new(0, 0, 0, 1);
    N.Quaternion Numeric => new(x, y, z, w);
    static Quaternion Of(N.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
    // Unity turns about z, then x, then y: System.Numerics' roll, pitch and yaw.
    public static Quaternion Euler(float x, float y, float z) => Of(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);
    public static Quaternion AngleAxis(float angle, Vector3 axis) => Of(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.Numeric), angle * Mathf.Deg2Rad));
    public static Quaternion Inverse(Quaternion q) => Of(N.Quaternion.Inverse(q.Numeric));
    public Vector3 eulerAngles => new(
        Degrees(MathF.Asin(Mathf.Clamp(2 * (w * x - y * z), -1, 1))),
        Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
        Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
    static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360 + 360) % 360;
    public static Quaternion operator *(Quaternion a, Quaternion b) => Of(a.Numeric * b.Numeric);
    public static Vector3 operator *(Quaternion q, Vector3 v) { var r = N.Vector3.Transform(v.Numeric, q.Numeric); return new(r.X, r.Y, r.Z); }
}

public struct Color(float r, float g, float b, float a = 1)
{
    public float r = r, g = g, b = b, a = a;
    public static readonly Color black = new(0, 0, 0), clear = new(0, 0, 0, 0);
    public static Color operator +(Color x, Color y) => new(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
    public static Color operator -(Color x, Color y) => x + y * -1;
    public static Color operator *(Color x, float d) => new(x.r * d, x.g * d, x.b * d, x.a * d);
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Min(float a, float b) => MathF.Min(a, b);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    internal static System.Random generator = new();
    public static Vector2 insideUnitCircle => Point(generator.NextSingle() * 2 * MathF.PI, MathF.Sqrt(generator.NextSingle()));
    static Vector2 Point(float angle, float radius) => new(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
}

public static class Time { public static float deltaTime, timeSinceLevelLoad; }

public enum KeyCode { Space }

// Input that the start or a test sets; a key or button press lasts one frame.
public static class Input
{
    public static readonly Dictionary<string, float> axes = new();
    public static readonly HashSet<KeyCode> keysPressed = new();
    public static readonly HashSet<int> buttonsPressed = new();
    public static bool GetKeyDown(KeyCode key) => keysPressed.Contains(key);
    /// <summary>
    /// The stub returns the set value at once, the same as GetAxisRaw, and 0 for a name never set;
    /// Unity smooths GetAxis over time and throws for an axis that is not defined.
    /// </summary>
    public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    public static bool GetMouseButtonDown(int button) => buttonsPressed.Contains(button);
}

/// <summary>
/// Always focused in this stub; Unity reports whether the player window has focus.
/// </summary>
public static class Application { public static bool isFocused = true; }
public enum CursorLockMode { None, Locked }
public static class Cursor { public static CursorLockMode lockState; }
public static class Debug { public static void Log(object message, Object context = null) => Console.WriteLine(message); }

/// <summary>
/// Layers are a fixed table in this stub, with -1 for any other name; Unity reads the layer names
/// set in the project.
/// </summary>
public static class LayerMask { public static int NameToLayer(string layerName) => layerName switch { "Enemy" => 8, "GhostEnemy" => 9, _ => -1 }; }

public class Object
{
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
        Instantiate(original, parent, (position, rotation));

    // Copies the whole hierarchy; references that point inside it are pointed at the copies.
    static T Instantiate<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? pose) where T : Object
    {
        var map = new Dictionary<object, object>();
        var root = (original as GameObject ?? ((Component)(object)original).gameObject).CopyTree(map);
        // Only fields holding an Object directly are redirected to the copies; arrays and lists
        // stay shared with the original after the memberwise copy and still point at its objects,
        // whereas Unity copies serialized arrays and lists and redirects references inside them
        // too.
        foreach (var component in map.Values.OfType<Component>())
            foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (field.GetValue(component) is Object value && map.TryGetValue(value, out var copy)) field.SetValue(component, copy);
        root.transform.Attach(parent);
        if (pose is var (position, rotation)) (root.transform.position, root.transform.rotation) = (position, rotation);
        root.Wake();
        return (T)map[original];
    }

    internal GameObject CopyTree(Dictionary<object, object> map)
    {
        var source = (GameObject)this;
        var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
        map[source] = copy;
        copy.components.Clear();
        foreach (var component in source.components)
        {
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            if (clone is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
            if (clone is Renderer renderer) renderer.material = new() { color = renderer.material.color };
            if (clone is Transform transform) (transform.parentTransform, transform.children) = (null, new());
            copy.components.Add(clone);
            map[component] = clone;
        }
        foreach (var child in source.transform.children) child.gameObject.CopyTree(map).transform.Attach(copy.transform);
        return copy;
    }

    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
        GameObject.all.Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

    public static void Destroy(Object obj)
    {
        // A component passed here is left in place in this stub, where Unity removes it; a
        // GameObject goes at once and without OnDestroy, where Unity destroys at the end of the
        // frame and calls OnDestroy.
        if (obj is not GameObject gameObject) return;
        gameObject.transform.Attach(null);
        gameObject.activeSelf = false;
        foreach (var transform in gameObject.GetComponentsInChildren<Transform>(true)) GameObject.all.Remove(transform.gameObject);
    }
}

public class ScriptableObject : Object { }

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> all = new();
    internal readonly List<Component> components;
    public string name;
    public int layer;
    public bool activeSelf { get; internal set; } = true;

    public GameObject(string name)
    {
        (this.name, components) = (name, [new Transform { gameObject = this }]);
        all.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

    /// <summary>
    /// No OnEnable or OnDisable is sent by this stub, unlike Unity.
    /// </summary>
    public void SetActive(bool value) { activeSelf = value; Wake(); }

    // Sends Awake, once, to each behaviour now active in the hierarchy.
    internal void Wake()
    {
        foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
        {
            if (behaviour.awoken || !behaviour.gameObject.activeInHierarchy) continue;
            behaviour.awoken = true;
            behaviour.Send("Awake");
        }
    }

    public T AddComponent<T>() where T : Component, new()
    {
        components.Add(new T { gameObject = this });
        Wake();
        return (T)components[^1];
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
        Tree(includeInactive).SelectMany(gameObject => gameObject.components.OfType<T>()).ToArray();

    IEnumerable<GameObject> Tree(bool includeInactive) => includeInactive || activeInHierarchy
        ? transform.children.SelectMany(child => child.gameObject.Tree(includeInactive)).Prepend(this) : [];
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class MonoBehaviour : Component
{
    internal bool awoken, started;

    internal void Send(string message, object argument = null) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, argument == null ? null : [argument]);
}

public class Transform : Component
{
    internal Transform parentTransform;
    internal List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    // Setting the parent keeps the world pose.
    public Transform parent
    {
        get => parentTransform;
        set { var (p, r) = (position, rotation); Attach(value); (position, rotation) = (p, r); }
    }

    internal void Attach(Transform newParent)
    {
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
    }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        var turn = Quaternion.AngleAxis(angle, axis);
        position = point + turn * (position - point);
        rotation = turn * rotation;
    }

    public void LookAt(Vector3 worldPosition)
    {
        var f = (worldPosition - position).normalized;
        rotation = Quaternion.Euler(-MathF.Asin(f.y) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
    }
}

public class Rigidbody : Component { public Vector3 velocity; }

// radius is the stand-in's own: every collider is a sphere of that radius about its object.
public class Collider : Component { public bool enabled = true, isTrigger; public float radius = 0.5f; }

public class CharacterController : Collider
{
    public bool isGrounded { get; private set; }

    /// <summary>
    /// The stub ignores every other collider and only stops at the floor; Unity's
    /// CharacterController slides along colliders in its way.
    /// </summary>
    public void Move(Vector3 motion)
    {
        if (!enabled) return;
        var p = transform.position + motion;
        isGrounded = p.y <= 0;
        transform.position = isGrounded ? new(p.x, 0, p.z) : p;
    }
}

public class Collision(Transform transform) { public readonly Transform transform = transform; }

public class ParticleSystem : Component { public bool isPlaying; public void Play() => isPlaying = true; public void Stop() => isPlaying = false; }

public class Material { public Color color = new(1, 1, 1); }
public class Renderer : Component { public Material material = new(); }

// The stand-in's own loop, which the start and the tests drive.
public static class EngineLoop
{
    class Context : SynchronizationContext
    {
        internal readonly Queue<(SendOrPostCallback, object)> posted = new();
        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
    }

    static Context context = new();
    static HashSet<(Collider, Collider)> touching = new();

    // Starts a new, empty scene and installs its SynchronizationContext on this thread.
    public static void NewScene()
    {
        GameObject.all.Clear();
        context = new();
        touching.Clear();
        Input.axes.Clear();
        Time.timeSinceLevelLoad = 0;
        Random.generator = new(0);
        SynchronizationContext.SetSynchronizationContext(context);
    }

    public static void Frame(float deltaTime)
    {
        SynchronizationContext.SetSynchronizationContext(context);
        Time.deltaTime = deltaTime;
        Time.timeSinceLevelLoad += deltaTime;
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (!behaviour.gameObject.activeInHierarchy) continue;
            if (!behaviour.started) { behaviour.started = true; behaviour.Send("Start"); }
            behaviour.Send("Update");
        }
        // Bodies keep their velocity here with no gravity, unlike a Unity Rigidbody, which falls
        // by default.
        foreach (var body in Object.FindObjectsOfType<Rigidbody>()) body.transform.position += body.velocity * deltaTime;
        var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
        // Pairs on different objects count if their spheres overlap; layers and Rigidbodies filter
        // nothing here, though Unity's physics consults both before sending contact messages.
        var now = colliders.SelectMany((a, i) => colliders.Skip(i + 1).Select(b => (a, b))).Where(p => p.a.gameObject != p.b.gameObject
            && (p.a.transform.position - p.b.transform.position).magnitude < p.a.radius + p.b.radius).ToHashSet();
        foreach (var (a, b) in now.Except(touching))
        {
            Contact(a, b);
            Contact(b, a);
        }
        touching = now;
        // Continuations posted during this run wait for the next frame.
        for (int n = context.posted.Count; n > 0; n--)
        {
            var (callback, state) = context.posted.Dequeue();
            callback(state);
        }
        Input.keysPressed.Clear();
        Input.buttonsPressed.Clear();
    }

    static void Contact(Collider self, Collider other)
    {
        foreach (var behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToArray())
        {
            if (self.isTrigger || other.isTrigger) behaviour.Send("OnTriggerEnter", other);
            else behaviour.Send("OnCollisionEnter", new Collision(other.transform));
        }
    }
}
