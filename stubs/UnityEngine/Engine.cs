// Stand-in for the Unity engine (not Unity's code): time, logging, settings, resources, scenes, and
// the frame loop that the host (example/, tests/) runs in place of Unity's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host's frame loop: Step() runs one frame of 0.02 s with one physics step, Reset()
    /// unloads the scene (objects marked DontDestroyOnLoad stay).
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Routine> Routines = new List<Routine>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, float>> PendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static long frames, fixedSteps;
        internal static float levelLoadTime;
        private const float EPSILON = 1e-4f;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public long afterFrame = -1, afterFixedStep = -1;
            public float until = -1;
        }

        internal class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        internal static List<GameObject> Live() { return Objects.Where(o => o.activeInHierarchy).ToList(); }

        static List<MonoBehaviour> Behaviours()
        {
            return Live().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => !b.destroyed).ToList();
        }

        /// <summary>Runs the game for the given seconds of game time.</summary>
        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i > 0; i--)
                Step();
        }

        public static void Step()
        {
            frames++;
            StartNew();
            Broadcast("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);
            fixedSteps++;
            RunRoutines(true);
            StartNew();
            Broadcast("Update");
            RunRoutines(false);
            foreach (Invocation inv in Invokes.ToList())
            {
                if (inv.owner.destroyed)
                    Invokes.Remove(inv);
                else if (Time.time >= inv.due - EPSILON)
                {
                    if (inv.repeat >= 0)
                        inv.due += inv.repeat;
                    else
                        Invokes.Remove(inv);
                    inv.owner.Call(inv.method);
                }
            }
            foreach (KeyValuePair<Object, float> pending in PendingDestroys.ToList())
            {
                if (Time.time >= pending.Value - EPSILON)
                {
                    PendingDestroys.Remove(pending);
                    DestroyNow(pending.Key);
                }
            }
        }

        /// <summary>Calls that method on every started, enabled behaviour of the live objects.</summary>
        static void Broadcast(string method)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                    b.Call(method);
        }

        static void StartNew()
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.awoken && !b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    b.Call("Start");
                }
            }
        }

        static void RunRoutines(bool fixedPhase)
        {
            foreach (Routine r in Routines.ToList())
            {
                if (!Routines.Contains(r))
                    continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
                {
                    Routines.Remove(r);
                    continue;
                }
                bool ready = fixedPhase
                    ? r.afterFixedStep >= 0 && fixedSteps > r.afterFixedStep
                    : (r.afterFrame >= 0 && frames > r.afterFrame) || (r.until >= 0 && Time.time >= r.until - EPSILON);
                if (ready)
                    Advance(r);
            }
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        internal static void Advance(Routine r)
        {
            bool more;
            try
            {
                more = r.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                Routines.Remove(r);
                return;
            }
            r.afterFrame = r.afterFixedStep = -1;
            r.until = -1;
            if (r.body.Current is WaitForSeconds wait)
                r.until = Time.time + wait.seconds;
            else if (r.body.Current is WaitForFixedUpdate)
                r.afterFixedStep = fixedSteps;
            else
                r.afterFrame = frames;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                    DestroyNow(child.gameObject);
                go.transform.SetParent(null, false);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToList())
                    DestroyComponent(c, active);
                go.destroyed = true;
                Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b && b.awoken)
            {
                if (active && b.enabled)
                    b.Call("OnDisable");
                b.Call("OnDestroy");
            }
            c.destroyed = true;
            Routines.RemoveAll(r => r.owner == c);
            Invokes.RemoveAll(i => i.owner == c);
        }

        /// <summary>Unloads the scene: every object not marked DontDestroyOnLoad goes at once.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToList())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad)
                    DestroyNow(go);
            PendingDestroys.Clear();
            Physics.Clear();
            levelLoadTime = Time.time;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static float deltaTime { get { return fixedDeltaTime; } }
        public static float time { get { return (float)(EngineLoop.frames * 0.02); } }
        public static float timeSinceLevelLoad { get { return time - EngineLoop.levelLoadTime; } }
        public static float realtimeSinceStartup { get { return (float)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds; } }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        internal static void Raise(string message, string stackTrace, LogType type)
        {
            lock (typeof(Application))
            {
                Console.WriteLine(type == LogType.Log ? message : type + ": " + message + (type == LogType.Exception ? "\n" + stackTrace : ""));
                logMessageReceived?.Invoke(message, stackTrace, type);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Raise(message?.ToString(), "", LogType.Log); }
        public static void LogWarning(object message) { Application.Raise(message?.ToString(), "", LogType.Warning); }
        public static void LogError(object message) { Application.Raise(message?.ToString(), "", LogType.Error); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogException(Exception exception)
        {
            Application.Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) { return Axes.TryGetValue(axisName, out float v) ? v : 0; }

        /// <summary>For the host: the value that GetAxis reads, as a device would give it.</summary>
        public static void SetAxis(string axisName, float value) { Axes[axisName] = value; }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) { return Ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Ints[key] = value; }
        public static void DeleteAll() { Ints.Clear(); }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        private static GameObject _holder;
        private static readonly Dictionary<string, GameObject> Placeholders = new Dictionary<string, GameObject>();

        /// <summary>
        /// A TextAsset from Resources/&lt;path&gt;.json beside the running program; a GameObject is a
        /// blank placeholder prefab named and tagged path (the art is missing here).
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                return File.Exists(file) ? (T)(Object)new TextAsset { name = path, text = File.ReadAllText(file) } : null;
            }
            if (typeof(T) != typeof(GameObject))
                return null;
            if (!_holder)
            {
                _holder = new GameObject("Resources");
                _holder.SetActive(false);
                Object.DontDestroyOnLoad(_holder);
                Placeholders.Clear();
            }
            if (!Placeholders.TryGetValue(path, out GameObject prefab))
            {
                prefab = new GameObject(path) { tag = path };
                prefab.transform.SetParent(_holder.transform, false);
                Placeholders[path] = prefab;
            }
            return (T)(Object)prefab;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();

        public Material() { }
        public Material(Material source) { _offsets = new Dictionary<string, Vector2>(source._offsets); }

        public void SetTextureOffset(string propertyName, Vector2 offset) { _offsets[propertyName] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { return _offsets.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.zero; }
    }

    public class MeshRenderer : Component
    {
        public Material[] sharedMaterials = { new Material() };
        private Material[] _materials;

        /// <summary>This renderer's own copies of its materials, made on first use.</summary>
        public Material[] materials
        {
            get { return _materials ?? (_materials = sharedMaterials.Select(m => new Material(m)).ToArray()); }
        }

        public Material material { get { return materials[0]; } }
    }

    public class Texture2D : Object { }
    public class Sprite : Object { }
    public class AudioClip : Object { }
    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip oneShot) { }
    }

    /// <summary>There is no Java VM here: each call logs the Java call that it stands for.</summary>
    public class AndroidJavaObject
    {
        private readonly string _description;

        public AndroidJavaObject(string className, params object[] args)
            : this(true, "new " + className + "(" + Arguments(args) + ")") { }

        internal AndroidJavaObject(bool log, string description)
        {
            _description = description;
            if (log)
                Debug.Log("Java: " + description);
        }

        protected static string Arguments(object[] args)
        {
            return string.Join(", ", args.Select(a => a is string s ? "\"" + s + "\"" : Convert.ToString(a)));
        }

        public T GetStatic<T>(string fieldName) { return Result<T>(_description + "." + fieldName); }
        public T Call<T>(string methodName, params object[] args) { return Result<T>(_description + "." + methodName + "(" + Arguments(args) + ")"); }
        public void CallStatic(string methodName, params object[] args) { Result<object>(_description + "." + methodName + "(" + Arguments(args) + ")"); }

        static T Result<T>(string call)
        {
            AndroidJavaObject result = new AndroidJavaObject(true, call);
            return result is T t ? t : default(T);
        }

        public override string ToString() { return _description; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(false, className) { }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        [SerializeField] private float _fillAmount = 1;

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex;
    }

    /// <summary>Scenes have no content here: only the set of loaded scene indices is kept.</summary>
    public static class SceneManager
    {
        private static readonly List<int> Loaded = new List<int> { 0 };

        public static int sceneCount { get { return Loaded.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene { buildIndex = Loaded[index] }; }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                Loaded.Clear();
            if (!Loaded.Contains(sceneBuildIndex))
                Loaded.Add(sceneBuildIndex);
            Debug.Log("Scene " + sceneBuildIndex + " loaded");
        }

        public static bool UnloadScene(int sceneBuildIndex)
        {
            if (!Loaded.Remove(sceneBuildIndex))
                return false;
            Debug.Log("Scene " + sceneBuildIndex + " unloaded");
            return true;
        }
    }
}
