// Stand-in for the Unity engine, which can't run here: the types and members the plug-in uses, and one call that steps every live behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<Object> live = new List<Object>();

    public Object()
    {
        live.Add(this);
    }

    public virtual string name { get; set; }
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
}

public static class Engine
{
    public static void Step()
    {
        MonoBehaviour[] starting;
        while ((starting = Resources.FindObjectsOfTypeAll<MonoBehaviour>().Where(behaviour => behaviour.enabled && !behaviour.started).ToArray()).Length > 0)
        {
            foreach (MonoBehaviour behaviour in starting)
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
        }

        // Each step sends FixedUpdate exactly once, before Update and LateUpdate; Unity may run
        // FixedUpdate zero or several times per frame.
        foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
        {
            foreach (MonoBehaviour behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>().Where(behaviour => behaviour.enabled))
            {
                behaviour.Send(message);
            }
        }
    }
}

public class GameObject : Object
{
    private readonly List<Component> components = new List<Component>();
    public int layer;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    public T GetComponentInParent<T>(bool includeInactive) where T : class =>
        GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>(includeInactive);

    public T[] GetComponentsInChildren<T>() where T : class =>
        components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

    public T GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        component.Send("Awake");
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();

    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
}

public class MonoBehaviour : Component
{
    internal bool started;
    public bool enabled = true;

    /// <summary>
    /// Ignores whether the game object is active; Unity also requires that.
    /// </summary>
    public bool isActiveAndEnabled => enabled;
}

public class Transform : Component
{
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 position;

    public Transform parent
    {
        get => parentTransform;
        set
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    /// <summary>
    /// Subtracts the position only; Unity also undoes rotation and scale here and in the two
    /// methods below.
    /// </summary>
    public Vector3 InverseTransformPoint(Vector3 point) => point - position;

    public Vector3 InverseTransformVector(Vector3 vector) => vector;

    public Vector3 TransformVector(Vector3 vector) => vector;
}

public struct Vector3
{
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public Vector3 normalized => magnitude > 1E-05f ? this * (1.0f / magnitude) : new Vector3();

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;

    public static Vector3 operator -(Vector3 a) => a * -1.0f;

    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
}

public struct Bounds
{
    public Vector3 center;
    public Vector3 size;

    public Bounds(Vector3 center, Vector3 size)
    {
        this.center = center;
        this.size = size;
    }

    public Vector3 extents => size * 0.5f;

    public Vector3 min => center - extents;

    public Vector3 max => center + extents;

    public bool Contains(Vector3 point) =>
        point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);

    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

    public static float Clamp01(float value) => Math.Clamp(value, 0.0f, 1.0f);
}

public static class Random
{
    private static readonly System.Random random = new System.Random();

    public static Vector3 onUnitSphere
    {
        get
        {
            Vector3 point = new Vector3(random.NextSingle() * 2.0f - 1.0f, random.NextSingle() * 2.0f - 1.0f, random.NextSingle() * 2.0f - 1.0f);
            return point.magnitude is > 0.01f and <= 1.0f ? point.normalized : onUnitSphere;
        }
    }
}

public static class Time
{
    public static float fixedDeltaTime = 0.02f;
}

public static class Physics
{
    public static float bounceThreshold = 2.0f;
}

public enum PhysicsMaterialCombine
{
    Minimum,
    Maximum
}

public class PhysicsMaterial : Object
{
    public float bounciness;
    public PhysicsMaterialCombine bounceCombine;
    public float dynamicFriction;
    public float staticFriction;
    public PhysicsMaterialCombine frictionCombine;
}

public enum CollisionDetectionMode
{
    Discrete,
    ContinuousDynamic
}

public enum ForceMode
{
    VelocityChange
}

public class Rigidbody : Component
{
    public float linearDamping { get; set; }
    public float angularDamping { get; set; }
    /// <summary>
    /// Nothing here moves a body by its velocity or caps it at maxLinearVelocity, as Unity's
    /// physics step does.
    /// </summary>
    public Vector3 linearVelocity { get; set; }
    public float maxLinearVelocity { get; set; }
    public float maxAngularVelocity { get; set; }
    public bool isKinematic { get; set; }
    public CollisionDetectionMode collisionDetectionMode { get; set; }
    public float mass { get; set; } = 1.0f;

    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force;
}

public class Collider : Component
{
    public PhysicsMaterial sharedMaterial;
    /// <summary>
    /// A plain settable field here; in Unity, bounds is read-only and follows the collider's shape
    /// and transform.
    /// </summary>
    public Bounds bounds;
}

public class ControllerColliderHit
{
    public Rigidbody rigidbody;
}

public enum AudioRolloffMode
{
    Logarithmic,
    Linear
}

public class AudioClip : Object
{
}

public class AudioSource : Component
{
    public AudioClip clip;
    public bool playOnAwake;
    public bool loop;
    public float spatialBlend;
    public float minDistance;
    public float maxDistance;
    public float dopplerLevel;
    public float volume = 1.0f;
    public float pitch = 1.0f;
    public AudioRolloffMode rolloffMode;

    public bool isPlaying { get; private set; }

    public void Play() => isPlaying = true;
}

public class AssetBundle : Object
{
    private string[] assetNames;

    /// <summary>
    /// Reads a text file of asset names rather than a Unity bundle, and LoadAsset builds a new
    /// empty object with the requested name.
    /// </summary>
    public static AssetBundle LoadFromFile(string path) =>
        File.Exists(path) ? new AssetBundle { assetNames = File.ReadAllLines(path) } : null;

    public T LoadAsset<T>(string name) where T : Object, new() =>
        assetNames.Contains(name) ? new T { name = name } : null;
}

public struct AudioConfiguration
{
    public int numVirtualVoices;
    public int numRealVoices;
}

public static class AudioSettings
{
    private static AudioConfiguration configuration;

    public static AudioConfiguration GetConfiguration() => configuration;

    public static void Reset(AudioConfiguration config) => configuration = config;
}
