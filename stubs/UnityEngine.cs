// Stand-in for the Unity engine, which can't be had here: only the members that the game's scripts
// call, doing their work plainly, and Engine, the stand-in's own way to run frames and to start again
// from an empty scene. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: the scene, the frames, the messages and the coroutines. Each frame is 1/60 s of
    /// real time; it wakes new behaviours, starts them, updates them, steps the coroutines and then
    /// removes what was destroyed.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();

        public static IEnumerable<GameObject> Objects => scene;

        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / FrameTime); n > 0; n--)
                Frame();
        }

        /// <summary>Empties the scene and the kept state of the stand-ins, and sets the clocks back.</summary>
        public static void Reset()
        {
            scene.Clear();
            coroutines.Clear();
            destroyed.Clear();
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0;
            Time.timeScale = 1;
            Random.rng = new System.Random(0);
            Social.scores.Clear();
            Social.achievements.Clear();
        }

        static void Frame()
        {
            Time.realtimeSinceStartup += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> live = scene.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            // Awake comes at the start of the next frame here; Unity calls it as soon as a
            // behaviour on an active object is added or instantiated.
            foreach (MonoBehaviour b in live.Where(b => !b.awoken))
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (MonoBehaviour b in live.Where(b => b.enabled && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in live.Where(b => b.enabled))
                Send(b, "Update");
            // Coroutines keep stepping after their behaviour's object is destroyed or set
            // inactive, unlike Unity, which stops them then.
            foreach (IEnumerator routine in coroutines.ToList())
            {
                if (Ready(routine.Current) && !routine.MoveNext())
                    coroutines.Remove(routine);
            }
            foreach (GameObject o in destroyed)
            {
                o.transform.parent = null;
                // Only this object leaves the scene and its children stay in it, unlike Unity,
                // which destroys the whole hierarchy.
                scene.Remove(o);
            }
            destroyed.Clear();
        }

        // Messages are private methods found by name, as Unity finds them.
        static void Send(MonoBehaviour b, string message)
        {
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static bool Ready(object wait)
        {
            if (wait is WaitForSeconds scaled)
                return Time.time >= scaled.until;
            if (wait is WaitForSecondsRealtime real)
                return Time.realtimeSinceStartup >= real.until;
            return true;
        }
    }

    public class Object
    {
        public string name;

        /// <summary>Copies the object's name, tag, layer and components; the copy is active in the scene.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The copy is always active here; in Unity, the copy of an inactive original stays
            // inactive.
            GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Children are not copied, unlike Unity, which copies the whole hierarchy.
            foreach (Component c in original.components.Where(c => !(c is Transform)))
                copy.Add((Component)c.MemberwiseClone());
            return copy;
        }

        /// <summary>The object leaves the scene at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            // Destroying a component does nothing here; Unity removes that component from its
            // object.
            if (obj is GameObject o)
                Engine.destroyed.Add(o);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>A RectTransform takes the place of the plain Transform.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            if (c is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            return Add(c);
        }

        internal T Add<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.scene.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the routine to its first yield now; the engine steps the rest frame by frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Engine.coroutines.Add(routine);
        }
    }

    /// <summary>World positions only; a child keeps its own position.</summary>
    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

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

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }

    /// <summary>A box of the given size centred on its transform.</summary>
    public class Collider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
        public Bounds bounds => new Bounds(transform.position, size);
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = new Vector3(size.x / 2, size.y / 2, size.z / 2);
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        /// <summary>The colliders of active objects on the mask's layers whose bounds touch the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Engine.scene.Where(o => o.activeInHierarchy && (layerMask & 1 << o.layer) != 0)
                .SelectMany(o => o.components.OfType<Collider>())
                .Where(c =>
                {
                    Bounds b = c.bounds;
                    float dx = Math.Max(Math.Abs(position.x - b.center.x) - b.extents.x, 0);
                    float dy = Math.Max(Math.Abs(position.y - b.center.y) - b.extents.y, 0);
                    float dz = Math.Max(Math.Abs(position.z - b.center.z) - b.extents.z, 0);
                    return dx * dx + dy * dy + dz * dz <= radius * radius;
                }).ToArray();
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1, 0, 0, 1);

        public static Color Lerp(Color a, Color b, float t) =>
            new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

        public static float PingPong(float t, float length)
        {
            t %= 2 * length;
            return length - Math.Abs(t - length);
        }

        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Random
    {
        internal static System.Random rng = new System.Random();

        /// <summary>The maximum is left out.</summary>
        public static int Range(int min, int max) => rng.Next(min, max);

        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        internal static float realtimeSinceStartup;
        public static float timeScale = 1;
    }

    /// <summary>Waits on game time, which stands while timeScale is 0.</summary>
    public class WaitForSeconds
    {
        internal readonly float until;

        public WaitForSeconds(float seconds)
        {
            until = Time.time + seconds;
        }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float until;

        public WaitForSecondsRealtime(float seconds)
        {
            until = Time.realtimeSinceStartup + seconds;
        }
    }

    /// <summary>Kept in a file beside the running program.</summary>
    public static class PlayerPrefs
    {
        private static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, float> values;

        private static Dictionary<string, float> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(line => line.Split('='))
                .ToDictionary(pair => pair[0], pair => float.Parse(pair[1], CultureInfo.InvariantCulture))
            : new Dictionary<string, float>();

        public static float GetFloat(string key) => Values.TryGetValue(key, out float value) ? value : 0;

        public static void SetFloat(string key, float value)
        {
            // Each set writes the file at once, where Unity writes on PlayerPrefs.Save or on quit.
            Values[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        private static void Save()
        {
            File.WriteAllLines(file, Values.Select(pair => pair.Key + "=" + pair.Value.ToString(CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>Loads from the Resources folder beside the running program; null where there is no such file.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            bool found = Directory.Exists(folder) && Directory.EnumerateFiles(folder, name + ".*").Any();
            return found ? new T { name = name } : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    /// <summary>Editor drawing: there is no editor here, so nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color;

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class AudioClip : Object
    {
    }

    public class Texture : Object
    {
    }

    /// <summary>Says what would be heard.</summary>
    public class AudioSource : Behaviour
    {
        private bool paused;
        public bool mute;
        public float pitch = 1;
        public float volume = 1;

        public void PlayOneShot(AudioClip clip) => Debug.Log(gameObject.name + " plays " + clip.name);

        public void Stop() => Debug.Log(gameObject.name + " stops");

        public void Pause()
        {
            if (!paused)
                Debug.Log(gameObject.name + " pauses");
            paused = true;
        }

        public void UnPause()
        {
            if (paused)
                Debug.Log(gameObject.name + " goes on");
            paused = false;
        }
    }

    /// <summary>Keeps the state it was last told to play, and says so.</summary>
    public class Animator : Behaviour
    {
        private string state = "";

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            Debug.Log(gameObject.name + " plays " + stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
    }

    public struct AnimatorStateInfo
    {
        private readonly string state;

        internal AnimatorStateInfo(string state)
        {
            this.state = state;
        }

        public bool IsName(string name) => state == name;
    }
}
