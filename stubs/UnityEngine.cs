// Plain stand-in for the Unity engine, the host that loads the scripts: only the members the
// scripts call, and what a scene needs to be set up by hand. No physics simulation, no renderer;
// whoever plays the engine calls AddComponent, SendMessage and OnCollisionEnter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public float magnitude => (float)Math.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Project(Vector3 v, Vector3 onNormal)
        {
            float sq = Dot(onNormal, onNormal);
            return sq < 1e-15f ? zero : onNormal * (Dot(v, onNormal) / sq);
        }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The tooltip text is dropped in this stub, unlike Unity, which shows it over the field in
        /// the Inspector.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    public class GameObject
    {
        public string name;
        public Transform transform;
        private readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        // As the engine does, the new component's Awake runs before AddComponent returns.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        internal IEnumerable<T> GetComponents<T>() => m_components.OfType<T>();

        // Calls the named method on each MonoBehaviour of this object: the ticks the engine gives.
        public void SendMessage(string methodName)
        {
            // Disabled behaviours get the call too, while Unity gives Update and FixedUpdate only
            // to enabled ones; a name no behaviour has is skipped silently, while Unity's
            // SendMessage logs an error by default.
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToList())
            {
                Call(behaviour, methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
        }
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public override string ToString() => gameObject.name + " (" + GetType().Name + ")";

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// includeInactive is ignored, as nothing here is ever inactive; in Unity, false leaves
        /// inactive objects out.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return transform.SelfAndBelow().SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    // Positions are world positions; there is no rotation beyond the forward vector.
    public class Transform : Component
    {
        /// <summary>
        /// Moving a parent does not move its children here, unlike Unity.
        /// </summary>
        public Vector3 position;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Transform parent { get; private set; }
        private readonly List<Transform> m_children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        internal IEnumerable<Transform> SelfAndBelow() => new[] { this }.Concat(m_children.SelectMany(c => c.SelfAndBelow()));
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public class Joint : Component { }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    // Every sphere collider made stays in the scene that Physics.SphereCast searches.
    public class SphereCollider : Collider
    {
        internal static readonly List<SphereCollider> Scene = new List<SphereCollider>();
        public float radius = 0.5f;
        public SphereCollider() { Scene.Add(this); }
    }

    public enum QueryTriggerInteraction { Ignore }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        // Sweeps a sphere from origin along direction and returns the nearest sphere collider it
        // touches within maxDistance; colliders it already overlaps at the start are not hits.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // layerMask and queryTriggerInteraction are ignored and only sphere colliders can be
            // hit, while Unity filters by layer and trigger setting and hits any collider shape.
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 dir = direction.normalized;
            foreach (SphereCollider sphere in SphereCollider.Scene)
            {
                Vector3 toCentre = sphere.transform.position - origin;
                float along = Vector3.Dot(toCentre, dir);
                float reach = radius + sphere.radius;
                float sideSq = Vector3.Dot(toCentre, toCentre) - along * along;
                if (sideSq > reach * reach)
                {
                    continue;
                }
                float distance = along - (float)Math.Sqrt(reach * reach - sideSq);
                if (distance >= 0f && distance <= maxDistance && distance < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { collider = sphere, distance = distance };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    // Built by whoever plays the physics engine and handed to OnCollisionEnter.
    public class Collision
    {
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
        public Collider collider;
    }
}
