// Stand-in for the UnityEngine core module: game objects, their components and messages, in this process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly object Sync = new object();
        static readonly List<GameObject> live = new List<GameObject>();

        public string name { get; set; }

        internal static void Register(GameObject gameObject, bool alive)
        {
            lock (Sync)
            {
                if (alive) live.Add(gameObject);
                else live.Remove(gameObject);
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            GameObject[] active;
            lock (Sync) active = live.Where(o => o.activeInHierarchy).ToArray();
            return active.SelectMany(o => o.Components.Prepend<Object>(o)).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject gameObject) return (T)(Object)Clone(gameObject, null);
            var component = (Component)(Object)original;
            int index = Array.IndexOf(component.gameObject.Components, component);
            return (T)(Object)Clone(component.gameObject, null).Components[index];
        }

        public static GameObject Instantiate(GameObject original, Transform parent) => Clone(original, parent);

        static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = Copy(original, parent, original.name + "(Clone)");
            if (copy.activeInHierarchy) copy.Activate(true);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, string name)
        {
            var copy = new GameObject(name) { activeSelf = original.activeSelf };
            copy.transform.parent = parent;
            foreach (var component in original.Components) copy.Attach((Component)component.MemberwiseClone());
            foreach (Transform child in original.transform) Copy(child.gameObject, copy.transform, child.gameObject.name);
            return copy;
        }

        /// <summary>
        /// Only game objects are torn down, and at once; a component passed here is left as it is,
        /// whereas Unity removes it and defers any destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is not GameObject gameObject) return;
            gameObject.Teardown(gameObject.activeInHierarchy);
            gameObject.transform.parent = null;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name = null)
        {
            this.name = name;
            transform = new Transform(this);
            Register(this, true);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component[] Components
        {
            get { lock (Sync) return components.ToArray(); }
        }

        /// <summary>
        /// RequireComponent attributes are not honored here, whereas Unity also adds the components
        /// they name.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (activeInHierarchy) component.Enable(true);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            component.awake = false;
            lock (Sync) components.Add(component);
        }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (activeInHierarchy != wasActive) Activate(value);
        }

        /// <summary>
        /// A message that no component answers is ignored silently here, whereas Unity's
        /// SendMessage logs an error by default.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in Components) component.Message(methodName);
        }

        internal void Activate(bool enable)
        {
            foreach (var component in Components) component.Enable(enable);
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf) child.gameObject.Activate(enable);
        }

        internal void Teardown(bool disable)
        {
            disable &= activeSelf;
            foreach (var component in Components)
            {
                if (disable) component.Message("OnDisable");
                if (component.awake) component.Message("OnDestroy");
            }
            foreach (Transform child in transform) child.gameObject.Teardown(disable);
            Register(this, false);
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);

        internal void Enable(bool enable)
        {
            if (enable && !awake)
            {
                awake = true;
                Message("Awake");
            }
            Message(enable ? "OnEnable" : "OnDisable");
        }

        internal void Message(string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }
                return;
            }
        }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only runs the constructor, whereas Unity's CreateInstance also calls Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        internal Transform(GameObject owner) => gameObject = owner;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                lock (Sync)
                {
                    parentTransform?.children.Remove(this);
                    parentTransform = value;
                    value?.children.Add(this);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (Sync) return children.ToArray().GetEnumerator();
        }
    }

    public class Sprite : Object { }

    public class Canvas : MonoBehaviour
    {
        public bool enabled { get; set; } = true;
    }

    public enum LogType { Error, Warning, Log }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Time
    {
        /// <summary>
        /// Settable and never advanced here, whereas in Unity it is read-only and set by the engine
        /// each frame.
        /// </summary>
        public static float deltaTime { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SpaceAttribute : PropertyAttribute { }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}
