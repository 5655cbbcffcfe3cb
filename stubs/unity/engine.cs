// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): only the members that the
// project's scripts and its example call, plus the engine's own part, the frame loop (Engine.Frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
        internal bool started, destroyed;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            c.step();
            return c;
        }

        // As Unity does, an exception in a message is logged and the frame goes on.
        internal void call(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int yieldframe;
        internal bool done;

        // Runs the routine up to its next yield; an exception ends it and is logged.
        internal void step()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogError(e);
            }
            yieldframe = Time.frameCount;
        }
    }

    public class WaitUntil
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        internal bool ready() => predicate();
    }

    public class GameObject
    {
        public string name;
        bool active = true;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public bool activeSelf => active;
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b)
                Engine.behaviours.Add(b);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class AudioSource : Component
    {
        public void Play() { Console.WriteLine("son: " + gameObject.name); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("ERREUR " + message); }
    }

    public static class Time
    {
        public static int frameCount => Engine.frame;
    }

    public static class Application
    {
        public static string streamingAssetsPath => System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                fields[f.Name] = f.GetValue(obj);
            return System.Text.Json.JsonSerializer.Serialize(fields);
        }
    }

    // The engine's part: the scene's behaviours and coroutines, run one frame at a time by the host.
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;

        // Coroutines under way.
        public static int running => coroutines.Count;

        // One frame: Start once before the first Update, Update on every behaviour of an active GameObject, then coroutines.
        public static void Frame()
        {
            frame++;
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (b.destroyed || !b.gameObject.activeSelf)
                    continue;
                if (!b.started)
                {
                    b.started = true;
                    b.call("Start");
                }
                b.call("Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner.destroyed || c.yieldframe >= frame)
                    continue;
                if (c.routine.Current is WaitUntil w && !w.ready())
                    continue;
                c.step();
            }
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        // Ends the current scene: OnDestroy on each behaviour, which then gets no more frames.
        public static void End()
        {
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                b.destroyed = true;
                b.call("OnDestroy");
            }
            behaviours.Clear();
            coroutines.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The index of the last scene loaded, -1 before any.
        public static int loadedscene = -1;

        public static void LoadScene(int index)
        {
            Engine.End();
            loadedscene = index;
        }
    }
}
