// Stand-in for the Unity engine, which can't be had here: only the types and members that the
// game's scripts and the console host call, and a frame loop (Engine) that the host drives.
// No renderer, no physics solver: rigidbodies only move by their velocity and forces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using N = System.Numerics;

namespace UnityEngine;

public class HideInInspector : Attribute { }

public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

public enum KeyCode { Space }

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float magnitude => ((N.Vector3)this).Length();
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

    public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
    public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
    public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => N.Quaternion.Identity;

    public static implicit operator N.Quaternion(Quaternion q) => new N.Quaternion(q.x, q.y, q.z, q.w);
    public static implicit operator Quaternion(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Lerp(a, b, Mathf.Clamp(t, 0, 1));

    public static Quaternion AngleAxis(float angle, Vector3 axis) =>
        N.Quaternion.CreateFromAxisAngle(axis.normalized, angle * MathF.PI / 180);

    public static Quaternion LookRotation(Vector3 forward)
    {
        var f = forward.normalized;
        return f.magnitude == 0 ? identity : N.Quaternion.CreateFromYawPitchRoll(MathF.Atan2(f.x, f.z), -MathF.Asin(f.y), 0);
    }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
}

public static class Time
{
    public static float deltaTime, time, timeScale = 1;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class PlayerPrefs
{
    private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    public static int GetInt(string key) => ints.TryGetValue(key, out var value) ? value : 0;
    public static void SetInt(string key, int value) => ints[key] = value;
}

/// <summary>Set by the host: the axes, the keys down this frame and the tilt.</summary>
public static class Input
{
    public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    public static Vector3 acceleration;
    /// <summary>
    /// The host's value comes back at once with no easing, unlike Unity's GetAxis, which moves
    /// keyboard axes smoothly toward their target.
    /// </summary>
    public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0;
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}

public class Object
{
    public string name;
    internal virtual bool Alive => true;

    public static implicit operator bool(Object o) => o != null && o.Alive;

    /// <summary>The object leaves the scene at the end of the frame.</summary>
    public static void Destroy(GameObject obj) => Engine.doomed.Add(obj);

    public static T FindObjectOfType<T>() => Engine.Components<T>().FirstOrDefault();

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        // The copy is always active, unlike Unity, where cloning an inactive object gives an
        // inactive clone.
        var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
        foreach (var component in original.components.Where(c => !(c is Transform)))
        {
            // Components are shallow copies, so reference fields still point at the original's
            // objects, unlike Unity, which remaps references to the original's own parts onto the
            // copy.
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }

        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }
}

public class GameObject : Object
{
    public string tag = "Untagged";
    internal bool destroyed;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        SceneManager.objects.Add(this);
    }

    public Transform transform { get; }

    /// <summary>Inactive objects (prefabs, hidden panels) are out of the scene's searches and frames.</summary>
    public bool activeSelf { get; private set; } = true;

    internal override bool Alive => !destroyed;
    public void SetActive(bool value) => activeSelf = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    internal override bool Alive => gameObject;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

/// <summary>No parent hierarchy, so local and world position are one.</summary>
public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 localPosition => position;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * new Vector3(1, 0, 0);
    public void Translate(Vector3 translation) => position += rotation * translation;
}

public class MonoBehaviour : Component
{
    public bool enabled = true;
    internal bool awoken, started;

    public void StartCoroutine(string methodName) => Engine.Run(this, (IEnumerator)Engine.Send(this, methodName));
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class WaitForEndOfFrame { }

public class Rigidbody : Component
{
    public Vector3 velocity, centerOfMass;
    public float mass = 1;
    private Vector3 force;

    public void AddForce(Vector3 added) => force += added;

    internal void Move()
    {
        velocity += force * (Time.deltaTime / mass);
        force = Vector3.zero;
        transform.position += velocity * Time.deltaTime;
    }
}

public class Collider : Component { }

public class WheelCollider : Collider
{
    public float steerAngle, motorTorque;

    /// <summary>
    /// This gives only the transform and the steer angle, unlike Unity, whose pose also carries
    /// suspension travel and wheel spin.
    /// </summary>
    public void GetWorldPose(out Vector3 pos, out Quaternion quat)
    {
        pos = transform.position;
        quat = (N.Quaternion)transform.rotation * Quaternion.AngleAxis(steerAngle, Vector3.up);
    }
}

public struct ContactPoint
{
    public Vector3 point, normal;
}

public class Collision
{
    public Collider collider;
    public GameObject gameObject;
    public Vector3 relativeVelocity;
    public ContactPoint[] contacts;
}

public class Camera : Component
{
    public float fieldOfView = 60;

    public static Camera main =>
        Engine.Active().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c);
}

public class AudioSource : Component
{
    public float volume = 1;
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class ParticleSystem : Component
{
    private bool emitting = true;
    public EmissionModule emission => new EmissionModule { system = this };

    public struct EmissionModule
    {
        internal ParticleSystem system;

        public bool enabled { get => system.emitting; set => system.emitting = value; }
    }
}

/// <summary>The frame loop and the physics reports, driven by the host.</summary>
public static class Engine
{
    private record Routine(MonoBehaviour owner, IEnumerator steps, object wait, float until, int frame);

    private static readonly List<Routine> routines = new List<Routine>();
    internal static readonly List<GameObject> doomed = new List<GameObject>();
    private static int frame;

    internal static List<GameObject> Active() => SceneManager.objects.Where(g => g.activeSelf).ToList();

    /// <summary>The components of type T on active scene objects, as they stand now.</summary>
    internal static List<T> Components<T>() => Active().SelectMany(g => g.components).OfType<T>().ToList();

    /// <summary>One frame of the given real seconds, in Unity's order.</summary>
    public static void Frame(float seconds)
    {
        frame++;
        Time.deltaTime = seconds * Time.timeScale;
        Time.time += Time.deltaTime;
        // Awake waits for the start of the next frame, unlike Unity, which calls it as soon as an
        // active object's component is added.
        foreach (var b in Components<MonoBehaviour>().Where(b => !b.awoken))
        {
            b.awoken = true;
            Send(b, "Awake");
        }

        foreach (var b in Components<MonoBehaviour>().Where(b => b.enabled && !b.started))
        {
            b.started = true;
            if (Send(b, "Start") is IEnumerator steps)
                Run(b, steps);
        }

        // Only Update is sent; FixedUpdate and LateUpdate are never called, while Unity calls
        // both.
        foreach (var b in Components<MonoBehaviour>().Where(b => b.enabled))
            Send(b, "Update");
        Resume(r => r.wait == null ? r.frame < frame : r.wait is WaitForSeconds && Time.time >= r.until);
        foreach (var body in Components<Rigidbody>())
            body.Move();
        Resume(r => r.wait is WaitForEndOfFrame);
        foreach (var g in doomed)
        {
            g.destroyed = true;
            SceneManager.objects.Remove(g);
        }

        doomed.Clear();
        routines.RemoveAll(r => !r.owner);
        Input.keysDown.Clear();
    }

    /// <summary>Each of the two objects gets OnCollisionEnter about the other.</summary>
    public static void Collide(GameObject a, GameObject b)
    {
        Touch(a, b);
        Touch(b, a);
    }

    private static void Touch(GameObject self, GameObject other)
    {
        Vector3 from = self.transform.position, to = other.transform.position;
        var contact = new ContactPoint { point = (from + to) * 0.5f, normal = (from - to).normalized };
        var collision = new Collision
        {
            collider = other.GetComponent<Collider>(), gameObject = other,
            relativeVelocity = Velocity(self) - Velocity(other), contacts = new[] { contact }
        };
        foreach (var b in self.components.OfType<MonoBehaviour>().ToList())
            Send(b, "OnCollisionEnter", collision);
    }

    private static Vector3 Velocity(GameObject g) => g.GetComponent<Rigidbody>()?.velocity ?? Vector3.zero;

    /// <summary>Calls a message by name, private or public.</summary>
    internal static object Send(MonoBehaviour b, string message, params object[] args) =>
        b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);

    /// <summary>Runs a coroutine's next step at once, then keeps it until its wait is over.</summary>
    internal static void Run(MonoBehaviour owner, IEnumerator steps)
    {
        if (!steps.MoveNext())
            return;
        var wait = steps.Current;
        routines.Add(new Routine(owner, steps, wait, Time.time + ((wait as WaitForSeconds)?.seconds ?? 0), frame));
    }

    private static void Resume(Func<Routine, bool> due)
    {
        foreach (var r in routines.Where(r => r.owner && due(r)).ToList())
        {
            routines.Remove(r);
            Run(r.owner, r.steps);
        }
    }

    internal static void StopAll() => routines.Clear();
}
