// Stand-in for the Unity engine (UnityEngine): the objects, behaviours, coroutines and player loop,
// PlayerPrefs, Resources and Application, with only the members that the tour's scripts call.
// The host (example/) drives PlayerLoop; the console is the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public override string ToString() => name;

        /// <summary>
        /// Finds only components on objects in PlayerLoop.objects and reads only each object's own
        /// activeSelf, so a child of a hidden object counts as active, unlike Unity, which goes by
        /// activeInHierarchy.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            PlayerLoop.objects.Where(o => includeInactive || o.activeSelf)
                .SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayerLoop.objects.Add(this);
        }

        public bool active { get => activeSelf; set => SetActive(value); }

        /// <summary>
        /// Only prints the change; Unity also sends OnEnable or OnDisable to the object's
        /// behaviours, which never happens here.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            PlayerLoop.Show(this, value ? "shown" : "hidden");
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            if (component is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Sets a value the player sees, and shows it when it changes.</summary>
        protected void Set<T>(ref T field, T value, string what)
        {
            if (Equals(field, value)) return;
            field = value;
            PlayerLoop.Show(gameObject, what + " " + value);
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Adds to the new parent's children without leaving the old parent's, and stores no
        /// parent, unlike Unity, which moves the child.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);

        public Transform GetChild(int index) => children[index];
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            PlayerLoop.routines.Add(coroutine);
            PlayerLoop.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => PlayerLoop.routines.Remove(routine);
    }

    public class Coroutine
    {
        internal readonly IEnumerator routine;
        internal float due;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        /// <summary>
        /// Any yield other than WaitForSeconds or an AsyncOperation resumes on the next frame,
        /// including a yielded Coroutine, which Unity would wait for.
        /// </summary>
        internal bool ready => routine.Current switch
        {
            WaitForSeconds _ => Time.time >= due,
            AsyncOperation operation => operation.isDone,
            _ => true
        };
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        readonly Task task;

        internal AsyncOperation(Task task) { this.task = task; }

        public bool isDone => task.IsCompleted;
    }

    /// <summary>
    /// The engine's side that the host drives: the open scene, built by the host's builder, and its
    /// frames: Start once, then Update, the coroutines that are ready, OnGUI, and a scene load at the
    /// end of the frame.
    /// </summary>
    public static class PlayerLoop
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static string pending;
        static bool building, fresh;

        public static Action<string> builder;
        public static string scene { get; private set; }

        public static void Open(string name)
        {
            objects = new List<GameObject>();
            routines = new List<Coroutine>();
            pending = null;
            scene = name;
            Console.WriteLine("scene " + name);
            building = fresh = true;
            builder(name);
            building = false;
        }

        /// <summary>
        /// Sends no Awake, OnEnable or LateUpdate, unlike Unity, and calls OnGUI once a frame where
        /// Unity calls it for each GUI event.
        /// </summary>
        public static void Frame()
        {
            fresh = false;
            Time.frameCount++;
            var behaviours = objects.Where(o => o.activeSelf)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours) Call(b, "Update");
            foreach (var c in routines.ToList())
                if (routines.Contains(c) && c.ready) Step(c);
            GUI.BeginFrame();
            foreach (var b in behaviours) Call(b, "OnGUI");
            GUI.EndFrame();
            if (pending != null) Open(pending);
        }

        /// <summary>Runs frames in real time until no coroutine waits and no scene is to start.</summary>
        public static void RunUntilIdle()
        {
            do
            {
                Frame();
                Thread.Sleep(10);
            } while (routines.Count > 0 || pending != null || fresh);
        }

        internal static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) routines.Remove(c);
                else if (c.routine.Current is WaitForSeconds wait) c.due = Time.time + wait.seconds;
            }
            catch (Exception e)
            {
                routines.Remove(c);
                Debug.Log(e);
            }
        }

        static void Call(MonoBehaviour b, string message)
        {
            try
            {
                b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static void Show(Object o, string what)
        {
            if (!building) Console.WriteLine(o.name + ": " + what);
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// Read live from a stopwatch, so it changes within a frame, while Unity's Time.time stays
        /// fixed for the whole frame.
        /// </summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static string streamingAssetsPath { get; set; } = Path.GetFullPath("StreamingAssets");

        public static event Action quitting;

        public static void OpenURL(string url) => Console.WriteLine("open URL " + url);

        public static void Quit()
        {
            Console.WriteLine("quit");
            quitting?.Invoke();
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } =
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    /// <summary>Kept in a text file, a "key=value" line each, so they outlast a run as on a device.</summary>
    public static class PlayerPrefs
    {
        public static string filePath = "PlayerPrefs.txt";

        static Dictionary<string, string> Read()
        {
            var prefs = new Dictionary<string, string>();
            if (File.Exists(filePath))
                foreach (var pair in File.ReadLines(filePath).Select(l => l.Split('=', 2)).Where(p => p.Length == 2))
                    prefs[pair[0].Trim()] = pair[1].Trim();
            return prefs;
        }

        static void Write(Action<Dictionary<string, string>> change)
        {
            var prefs = Read();
            change(prefs);
            File.WriteAllLines(filePath, prefs.Select(p => p.Key + "=" + p.Value));
        }

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static string GetString(string key) => Read().GetValueOrDefault(key, "");
        public static int GetInt(string key, int defaultValue = 0) =>
            int.TryParse(Read().GetValueOrDefault(key), out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => Write(p => p[key] = value);
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void DeleteKey(string key) => Write(p => p.Remove(key));
    }

    /// <summary>Loads an object named by its path when Resources/&lt;path&gt;.* is in the output folder.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            return Directory.Exists(folder) && Directory.GetFiles(folder, Path.GetFileName(path) + ".*").Length > 0
                ? new T { name = path } : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => PlayerLoop.pending = sceneName;
    }
}
