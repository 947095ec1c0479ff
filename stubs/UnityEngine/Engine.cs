// Stand-in for the Unity player and its runtime services. Engine loads the scene from the builder the host
// gives and runs its loop in fixed steps: Start, FixedUpdate, the physics step, Update, then the Invokes come due.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        static readonly List<(float due, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        static Action builder;
        static int frame;

        static float time => frame * Time.deltaTime;

        // A new run of the game: nothing is kept from an earlier one, and no key is held.
        public static void Start(Action build)
        {
            objects.Clear();
            invokes.Clear();
            Input.axes.Clear();
            frame = 0;
            builder = build;
            Load();
        }

        // Builds the scene anew, keeping the objects marked DontDestroyOnLoad; then Awake and Start.
        public static void Load()
        {
            objects.RemoveAll(o => !o.keptOnLoad);
            builder();
            foreach (GameObject o in objects.ToList())
            {
                Awake(o);
            }
            StartBehaviours();
        }

        public static GameObject Prefab(GameObject prefab)
        {
            objects.Remove(prefab);
            return prefab;
        }

        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Time.deltaTime); i > 0; i--)
            {
                Step();
            }
        }

        /// <summary>
        /// Each step runs FixedUpdate and Update once each; in Unity they run on separate clocks.
        /// </summary>
        public static void Step()
        {
            frame++;
            StartBehaviours();
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                behaviour.Call("FixedUpdate");
            }
            foreach (GameObject o in objects.Where(o => o.activeSelf).ToList())
            {
                o.GetComponent<Rigidbody>()?.Move(Time.deltaTime);
            }
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                behaviour.Call("Update");
            }
            foreach (var call in invokes.Where(i => i.due <= time + 0.001f).OrderBy(i => i.due).ToList())
            {
                invokes.Remove(call);
                if (objects.Contains(call.target.gameObject))
                {
                    call.target.Call(call.method);
                }
            }
            objects.RemoveAll(destroyed.Contains);
            destroyed.Clear();
        }

        internal static void Awake(GameObject o)
        {
            foreach (MonoBehaviour behaviour in o.components.OfType<MonoBehaviour>().Where(b => !b.awake))
            {
                behaviour.awake = true;
                behaviour.Call("Awake");
            }
        }

        internal static void Invoke(MonoBehaviour target, string method, float seconds)
        {
            invokes.Add((time + seconds, target, method));
        }

        static void StartBehaviours()
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at 0.02 s here; in Unity deltaTime varies with the frame rate.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0;
        }

        // The host holds a key: the axis keeps this value until it is set again (0 lets go).
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }

        public static void DeleteAll()
        {
            ints.Clear();
        }
    }

    public static class Application
    {
        public static int loadedLevel => 0;

        // The game has one scene: loading it builds it anew.
        public static void LoadLevel(int index)
        {
            // The index is ignored in this stub, unlike Unity, which loads the scene at that
            // index.
            Engine.Load();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
