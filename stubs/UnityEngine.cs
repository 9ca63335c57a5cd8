// Stand-in for the Unity engine: only the members that the game's scripts call, doing their plain work
// in memory. Nothing is rendered, played or simulated. PlayerLoop.Frame and SceneManager.scenes are
// the two members that Unity lacks: they play the part of its player loop and its build settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // As in Unity, a destroyed object compares equal to null and is false.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
        {
            // The copy gets shallow clones of the original's components but no children. It keeps
            // the original's name and starts active, and each clone keeps the awoken and started
            // flags it had. Unity copies the whole hierarchy and its active state, adds "(Clone)"
            // to the name and calls Awake on the new components.
            GameObject copy = new GameObject(original.name);
            foreach (Component component in original.gameObject.components.Where(c => !(c is Transform)))
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy.GetComponent<T>();
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// No callback runs on activation or in AddComponent; Awake and Start come on the next
        /// Frame. Unity calls Awake and OnEnable at once.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => !activeInHierarchy ? new T[0] :
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public void SendMessage(string methodName, object value)
        {
            // A method name that no behaviour has is skipped silently, whereas Unity's SendMessage
            // by default logs an error when nothing receives it.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                PlayerLoop.Call(behaviour, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        /// <summary>
        /// position and localPosition are separate fields that parenting never links. In Unity, one
        /// is derived from the other and from the parent.
        /// </summary>
        public Vector3 position, localPosition;
        public Quaternion rotation;
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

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
    }

    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, PlayerLoop.Flags);
            Coroutine coroutine = new Coroutine { owner = this, name = methodName, routine = (IEnumerator)method.Invoke(this, null) };
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(string methodName) => PlayerLoop.coroutines.RemoveAll(c => c.owner == this && c.name == methodName);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal string name;
        internal IEnumerator routine;
        internal float wait;

        internal void Step()
        {
            if (!routine.MoveNext())
                PlayerLoop.coroutines.Remove(this);
            else
                wait = routine.Current is WaitForSeconds w ? w.seconds : 0f;
        }
    }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForFixedUpdate { }

    // One frame of Unity's player loop: coroutines, Awake, Start, Update, then a pending scene load.
    public static class PlayerLoop
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<Coroutine> coroutines = new List<Coroutine>();

        internal static void Call(MonoBehaviour behaviour, string methodName, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, Flags);
            try { method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            // Those started in the last frame resume first, before this frame's Start.
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                    coroutines.Remove(c);
                else if ((c.wait -= Time.deltaTime) <= 1e-4f)
                    c.Step();
            }
            MonoBehaviour[] behaviours = GameObject.all.ToArray().SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();

            foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken && b.gameObject.activeInHierarchy))
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.enabled && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.started && b.enabled && b.gameObject.activeInHierarchy))
                Call(b, "Update");

            SceneManagement.SceneManager.Step();
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
    }

    public static class AudioListener { public static bool pause; }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for the process, so they survive scene loads but not a
        /// restart; Unity writes them to disk.
        /// </summary>
        static Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void DeleteAll() => values.Clear();
    }

    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

    public static class Application
    {
        public static event Action quitting;
        public static void OpenURL(string url) => Console.WriteLine("Opened " + url);
        public static void Quit() => quitting?.Invoke();
    }

    public static class Social
    {
        static Dictionary<string, double> progress = new Dictionary<string, double>();

        public static void ReportProgress(string achievementID, double progressDone, Action<bool> callback)
        {
            progress[achievementID] = progressDone;
            callback(true);
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        /// <summary>
        /// Math.Clamp throws when min exceeds max, while Unity's Mathf.Clamp returns a value
        /// without throwing.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Quaternion { }

    public struct Color { public float r, g, b, a; }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName) => Array.IndexOf(new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }, layerName);
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        internal int buildIndex;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, ignoreListenerPause;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color;
    }

    public class LensFlare : Behaviour
    {
        public float brightness;
        public Color color;
    }

    public class Collider : Component { public bool isTrigger; }
    public class Collision { public Vector3 relativeVelocity; }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour { public string text = ""; }
    /// <summary>
    /// value is not clamped, so the traffic slider can hold 5. Unity's Slider keeps value between
    /// minValue and maxValue, which are 0 and 1 by default.
    /// </summary>
    public class Slider : MonoBehaviour { public float value; }
    public class Button : MonoBehaviour { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public int buildIndex; }

    public static class SceneManager
    {
        // The scenes of the build, by build index: each builds its objects anew.
        public static List<Action> scenes = new List<Action>();
        static Scene activeScene;
        static AsyncOperation loading;

        public static Scene GetActiveScene() => activeScene;

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => loading = new AsyncOperation { buildIndex = sceneBuildIndex };

        // A load ends on its third frame: every object is destroyed and the scene is built again.
        internal static void Step()
        {
            // progress reads 0.45, then 0.9, then 1.35 on the frame the load ends, whereas Unity's
            // progress stays within 0 to 1.
            if (loading == null || (loading.progress += 0.45f) < 1f)
                return;

            foreach (MonoBehaviour b in GameObject.all.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.awoken).ToArray())
                PlayerLoop.Call(b, "OnDestroy");
            foreach (GameObject g in GameObject.all)
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
            GameObject.all.Clear();

            activeScene.buildIndex = loading.buildIndex;
            loading.isDone = true;
            loading = null;
            scenes[activeScene.buildIndex]();
        }
    }
}
