// Stand-in for the Unity engine (UnityEngine, UnityEditor): Unity is not here, so this plain
// replacement holds the members the game's scripts call. Components live on GameObjects, messages
// reach their methods, coroutines run to their end at once, and Start and Update run on the
// frames a host steps with EngineLoop.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEditor
{
}

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Destroy acts at once and only on a GameObject. A component passed in is left in place,
        /// and no OnDestroy is called. Unity also removes components, waits until the frame ends
        /// and calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                gameObject.transform.parent = null;
                gameObject.Remove();
            }
        }

        /// <summary>
        /// Only a GameObject can be cloned here, so passing a component fails. Unity clones the
        /// component's whole GameObject and returns the matching component copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject copy = (original as GameObject).Clone();
            if (copy.activeInHierarchy)
            {
                copy.Propagate(true);
            }
            return copy as T;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            live.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!components.Any(item => require.type.IsInstanceOfType(item)))
                {
                    AddComponent(require.type);
                }
            }
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy)
            {
                component.Enable(true);
            }
            return component;
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                Propagate(activeInHierarchy);
            }
        }

        // Calls the named method, private ones too, on every component that has it, with arg when
        // it takes one. With no receiver it logs an error, as Unity does.
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (Component component in components.ToArray())
            {
                received |= component.Call(methodName, value);
            }
            if (!received)
            {
                Debug.LogError(string.Format("SendMessage {0} has no receiver on {1}!", methodName, name));
            }
        }

        internal void Propagate(bool enable)
        {
            foreach (Component component in components.ToArray())
            {
                component.Enable(enable);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.Propagate(enable);
                }
            }
        }

        internal void Remove()
        {
            if (activeInHierarchy)
            {
                Propagate(false);
            }
            destroyed = true;
            components.ForEach(component => component.destroyed = true);
            live.Remove(this);
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Remove();
            }
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name + "(Clone)");
            copy.active = active;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.localRotation = transform.localRotation;
            foreach (Component component in components.Where(item => !(item is Transform)))
            {
                copy.components.Add(component.Copy(copy));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone().transform.parent = copy.transform;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(Transform node, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy)
            {
                return;
            }
            result.AddRange(node.gameObject.components.OfType<T>());
            foreach (Transform child in node.children)
            {
                Collect(child, includeInactive, result);
            }
        }

        internal virtual void Enable(bool enable)
        {
        }

        internal bool Call(string methodName, object value = null)
        {
            for (Type type = GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(item => item.Name == methodName && item.GetParameters().Length <= 1);
                if (method != null)
                {
                    method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { value });
                    return true;
                }
            }
            return false;
        }

        internal Component Copy(GameObject owner)
        {
            // MemberwiseClone shares every reference field with the original, so a list or a
            // reference into the hierarchy still points at the original's objects. Unity gives the
            // copy its own serialized values and remaps references inside the cloned hierarchy.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            copy.awoken = false;
            copy.started = false;
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                // localPosition is kept, so the world position moves with the new parent. In
                // Unity, assigning parent keeps the world position. No OnEnable or OnDisable runs
                // here when the new parent's active state differs.
                parentTransform = value;
                if (value != null)
                {
                    value.children.Add(this);
                }
            }
        }

        // World positions add up the local offsets of the parents; there is no rotation here.
        public Vector3 position
        {
            // The parents' scale is ignored as well, unlike Unity.
            get { return parent == null ? localPosition : parent.position + localPosition; }
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            // Only the world position is subtracted, while Unity also undoes this transform's
            // rotation and scale.
            return position - this.position;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (gameObject.activeInHierarchy)
                {
                    Call(value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal override void Enable(bool enable)
        {
            if (enable && !awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (isEnabled)
            {
                Call(enable ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
    }

    public class WaitForSeconds
    {
        /// <summary>
        /// The seconds are ignored and the coroutine goes on at once, while Unity resumes it only
        /// after that much game time.
        /// </summary>
        public WaitForSeconds(float seconds)
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // The engine runs no frames between the steps, so a coroutine runs through to its end.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                IEnumerator inner = routine.Current as IEnumerator;
                if (inner != null)
                {
                    StartCoroutine(inner);
                }
            }
            return new Coroutine();
        }
    }

    // What the engine does each frame: Start once for new behaviours, then Update, then the clock.
    public static class EngineLoop
    {
        public static void RunFrame()
        {
            List<Behaviour> behaviours = GameObject.live.Where(item => item.activeInHierarchy)
                .SelectMany(item => item.components.OfType<Behaviour>()).ToList();
            foreach (Behaviour behaviour in behaviours.Where(item => item.enabled && !item.started).ToList())
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (Behaviour behaviour in behaviours.Where(item => item.enabled && item.gameObject.activeInHierarchy).ToList())
            {
                behaviour.Call("Update");
            }
            Time.time += Time.deltaTime;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public override string ToString()
        {
            return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float w;

        public static Quaternion identity { get { return new Quaternion { w = 1f }; } }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Bounds
    {
        Vector3 min;
        Vector3 max;

        public Bounds(Vector3 center, Vector3 size)
        {
            min = center - size * 0.5f;
            max = center + size * 0.5f;
        }

        public Vector3 size { get { return max - min; } }

        public void Encapsulate(Bounds bounds)
        {
            min = new Vector3(Math.Min(min.x, bounds.min.x), Math.Min(min.y, bounds.min.y), Math.Min(min.z, bounds.min.z));
            max = new Vector3(Math.Max(max.x, bounds.max.x), Math.Max(max.y, bounds.max.y), Math.Max(max.z, bounds.max.z));
        }
    }

    public class Material
    {
        public Color color = Color.white;
    }

    // No art is drawn here: every renderer is a blank one-unit quad at its transform.
    public class Renderer : Component
    {
        Material instance;

        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }

        public Material material
        {
            get { return instance ?? (instance = new Material()); }
        }
    }

    [RequireComponent(typeof(Renderer))]
    public class TextMesh : Component
    {
        public Color color = Color.white;
    }

    // Particles are not drawn here.
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
    }

    public static class Time
    {
        /// <summary>
        /// RunFrame adds this fixed step to time each frame, while Unity's deltaTime is read-only
        /// and measured per frame.
        /// </summary>
        public static float deltaTime = 1f / 30f;
        public static float time { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }
    }

    public enum LogType
    {
        Error,
        Log
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Write(message, LogType.Log);
        }

        public static void LogError(object message)
        {
            Application.Write(message, LogType.Error);
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        // The host's network is the machine's; a host or test sets NotReachable to go offline.
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            // Only the quitting event is raised and the process keeps running, unlike a Unity
            // player, which exits.
            if (quitting != null)
            {
                quitting();
            }
        }

        internal static void Write(object message, LogType type)
        {
            Console.WriteLine(type == LogType.Error ? "Error: " + message : "Log: " + message);
            if (logMessageReceived != null)
            {
                // The stack trace passed on is always empty here, unlike Unity, which supplies it.
                logMessageReceived(string.Empty + message, string.Empty, type);
            }
        }
    }

    // Kept in memory for the life of the process.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void Save()
        {
        }
    }
}
