// Stand-in for the Unity engine's object model, written for this repository so that the plug-in
// builds and runs without the engine. Objects, components, transforms, renderers, materials,
// audio and the frame loop are done plainly: nothing is rendered and no sound is heard. What the
// plug-in plays and draws is recorded in Host for the example and the tests to read. Positions
// add up through parents; a parent's rotation and scale do not move its children.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        bool destroyed;

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed()
        {
            destroyed = true;
        }

        /// <summary>
        /// Components of live objects that are active in the hierarchy.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>
        /// Calls the new component's Awake, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Host.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            IEnumerable<T> below = transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive));
            return components.OfType<T>().Concat(below).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        internal override void OnDestroyed()
        {
            Transform t = transform;
            foreach (Transform child in t.children.ToArray()) Destroy(child.gameObject);
            t.SetParent(null, true);
            foreach (Component c in components.ToArray()) c.OnDestroyed();
            all.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>
        /// Calls OnDestroy, as Unity does.
        /// </summary>
        internal override void OnDestroyed()
        {
            Host.Call(this, "OnDestroy");
            gameObject.components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent { get; private set; }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parent != null) parent.children.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new Material[] { value }; }
        }

        /// <summary>
        /// A unit cube at the renderer's position, scaled by its localScale.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, transform.localScale); }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every shader name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color;
        public int renderQueue = 2000;
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetInt(string property, int value)
        {
            ints[property] = value;
        }

        public int GetInt(string property)
        {
            int value;
            ints.TryGetValue(property, out value);
            return value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
    }

    public class MaterialPropertyBlock
    {
    }

    public class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public float nearClipPlane = 0.3f;
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;

        public static Camera main
        {
            get { return FindFirstObjectByType<Camera>(); }
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws for one frame: the draw is kept in Host.Draws until the next frame starts.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
        {
            Host.Draws.Add(new Host.Draw { mesh = mesh, matrix = matrix, material = material });
        }
    }

    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(data, 0, this.data, offsetSamples * channels, data.Length);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            System.Array.Copy(this.data, offsetSamples * channels, data, 0, data.Length);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public bool playOnAwake = true;
        public bool bypassListenerEffects;
        public bool loop;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        double playStart = -1;

        public bool isPlaying
        {
            get { return clip != null && playStart >= 0 && (loop || AudioSettings.dspTime < playStart + (double)clip.samples / clip.frequency); }
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Host.Record("PlayOneShot", clip, volume * volumeScale, AudioSettings.dspTime, transform.position);
        }

        public void PlayScheduled(double time)
        {
            playStart = time;
            Host.Record("PlayScheduled", clip, volume, time, transform.position);
        }

        public void Stop()
        {
            if (isPlaying) Host.Record("Stop", clip, volume, AudioSettings.dspTime, transform.position);
            playStart = -1;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            Host.Record("PlayClipAtPoint", clip, volume, AudioSettings.dspTime, position);
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float lowpassResonanceQ = 1f;
    }

    public class AudioChorusFilter : Behaviour
    {
        public float dryMix, wetMix1, wetMix2, wetMix3, delay, rate, depth;
    }

    public class AudioEchoFilter : Behaviour
    {
        public float delay, decayRatio, wetMix, dryMix;
    }

    public class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel;
    }

    public static class AudioSettings
    {
        public static double dspTime { get; internal set; }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    /// <summary>
    /// Stand-in only: the host's side of the engine, for the example and the tests.
    /// </summary>
    public static class Host
    {
        public class Sound
        {
            public string action, clip;
            public float volume;
            public double time;
            public Vector3 position;

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} vol {2:0.##} at {3:0.00}s {4}", action, clip, volume, time, position);
            }
        }

        public class Draw
        {
            public Mesh mesh;
            public Matrix4x4 matrix;
            public Material material;
        }

        /// <summary>
        /// Every sound started or stopped, in order.
        /// </summary>
        public static readonly List<Sound> Sounds = new List<Sound>();

        /// <summary>
        /// The meshes drawn in the last frame.
        /// </summary>
        public static readonly List<Draw> Draws = new List<Draw>();

        /// <summary>
        /// Advances one frame: time moves on, then Update and LateUpdate run on every enabled
        /// MonoBehaviour of an active object, and the frame's key presses end.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            AudioSettings.dspTime += deltaTime;
            Draws.Clear();
            MonoBehaviour[] live = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour b in live) Call(b, "Update");
            foreach (MonoBehaviour b in live) Call(b, "LateUpdate");
            if (Keyboard.current != null) Keyboard.current.EndFrame();
        }

        /// <summary>
        /// Destroys every object, as loading a new scene does, and clears the records.
        /// </summary>
        public static void LoadScene()
        {
            foreach (GameObject go in GameObject.all.ToArray()) Object.Destroy(go);
            Sounds.Clear();
            Draws.Clear();
        }

        internal static void Record(string action, AudioClip clip, float volume, double time, Vector3 position)
        {
            Sounds.Add(new Sound { action = action, clip = clip == null ? null : clip.name, volume = volume, time = time, position = position });
        }

        internal static void Call(Component component, string method)
        {
            // Only scripts get messages; a destroyed one gets none.
            if (!(component is MonoBehaviour) || component == null) return;
            MethodInfo m = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(component, null);
        }
    }
}
