// Stand-in for Unity's player loop and its static services (Application, Debug, Time, SceneManager), not Unity:
// scenes are built by the host's builder, then Awake, Start, Update and coroutines run frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float lastFrame;
        internal static volatile int pendingScene = -1;

        // The host's scene builder: makes scene n's objects and sets their fields
        public static Action<int> Builder;

        public static int Scene { get; private set; }

        static float Now => (float)clock.Elapsed.TotalSeconds;

        // Every object not kept by DontDestroyOnLoad goes, then the scene is built and woken
        public static void Load(int index)
        {
            objects.Where(o => !o.kept && o.transform.parent == null).ToList().ForEach(Object.Destroy);
            Scene = index;
            Builder(index);
            Call("Awake", 0);
        }

        public static void Frame()
        {
            float now = Now;
            Time.deltaTime = now - lastFrame;
            lastFrame = now;
            Call("Awake", 0);
            Call("Start", 1);
            Call("Update", 2);
            foreach (Routine routine in routines.ToList())
            {
                if (!routine.Step())
                {
                    routines.Remove(routine);
                }
            }
            int scene = pendingScene;
            if (scene >= 0)
            {
                pendingScene = -1;
                Load(scene);
            }
        }

        // OnApplicationQuit on every live behaviour, then everything goes
        public static void Quit()
        {
            behaviours.Where(b => !b.destroyed).ToList().ForEach(b => Invoke(b, "OnApplicationQuit"));
            objects.ToList().ForEach(Object.Destroy);
            behaviours.Clear();
            routines.Clear();
            pendingScene = -1;
        }

        static void Call(string message, int state)
        {
            behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour behaviour in behaviours.ToList())
            {
                if (behaviour.state == state && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.state = Math.Min(state + 1, 2);
                    Invoke(behaviour, message);
                }
            }
        }

        static void Invoke(MonoBehaviour behaviour, string message)
        {
            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // A coroutine runs to its first yield at once, then on each frame once its wait is over
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine started = new Routine { owner = owner, routine = routine };
            if (started.Step())
            {
                routines.Add(started);
            }
        }

        class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator routine;
            object wait;
            float since;

            // False once the routine has ended, failed or lost its behaviour
            internal bool Step()
            {
                try
                {
                    if (owner.destroyed)
                    {
                        return false;
                    }
                    bool ready = wait is WaitForSeconds seconds ? Now - since >= seconds.seconds
                        : wait is WaitUntil until ? until.predicate()
                        : !(wait is AsyncOperation operation) || operation.isDone;
                    if (!ready)
                    {
                        return true;
                    }
                    bool more = routine.MoveNext();
                    wait = routine.Current;
                    since = Now;
                    return more;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return false;
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        // A Kiosk_Data folder beside the executable, as a Unity build has
        public static string dataPath => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Kiosk_Data")).FullName;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Takes effect at the end of the frame
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
    }
}
