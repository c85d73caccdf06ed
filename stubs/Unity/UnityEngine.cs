// Stand-in for the Unity engine, not a rebuilt engine: only the members that src/ calls, plus what Player needs to build the scene and run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, Return, L, S }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = held;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class GameObject
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public readonly string name;

        public GameObject(string name) { this.name = name; scene.Add(this); }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => scene.Find(o => o.name == name);
    }

    public class Component
    {
        public GameObject gameObject;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Animator : Component
    {
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => Set(name, value);
        public void SetBool(string name, bool value) => Set(name, value);

        /// <summary>
        /// Any parameter name is accepted and stored here, whereas Unity warns when the controller
        /// has no such parameter.
        /// </summary>
        void Set(string name, object value)
        {
            if (parameters.TryGetValue(name, out object old) && old.Equals(value)) return;
            parameters[name] = value;
            Debug.Log("Animator " + name + " = " + value);
        }
    }

    public class MonoBehaviour : Component
    {
        class Routine { public IEnumerator steps; public float wait; }
        readonly List<Routine> routines = new List<Routine>();

        public static void print(object message) => Debug.Log(message);

        /// <summary>
        /// Unlike Unity, which runs the coroutine body up to its first yield at once and returns a
        /// Coroutine, this stub only queues it, so the first step runs at the next RunCoroutines
        /// call.
        /// </summary>
        public void StartCoroutine(string methodName) =>
            routines.Add(new Routine { steps = (IEnumerator)Call(methodName) });

        internal object Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        // One step of each coroutine whose WaitForSeconds has run out in frame time.
        internal void RunCoroutines()
        {
            foreach (Routine routine in routines.ToArray())
            {
                if ((routine.wait -= Time.deltaTime) > 0) continue;
                if (!routine.steps.MoveNext()) routines.Remove(routine);
                else routine.wait = (routine.steps.Current as WaitForSeconds)?.seconds ?? 0;
            }
        }
    }
}
