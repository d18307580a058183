// Stand-in for the game engine (Unity): not the engine. It holds only what the project's scripts use:
// objects and components with the engine's lifecycle, Text, Image, Sprite, UnityEvent, the inspector
// attributes, Debug and the platform (Application.platform, which the host sets), and gives the host
// Engine.Frame (one frame of the player loop) and Engine.Unload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";

        /// <summary>The first component of type T on an active object, in the order the objects were made.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
        }

        /// <summary>Deactivates the object, calls OnDestroy on its woken behaviours and takes it out of the scene.</summary>
        public static void Destroy(GameObject obj)
        {
            obj.SetActive(false);
            foreach (MonoBehaviour behaviour in obj.components.OfType<MonoBehaviour>().Where(b => b.awake))
                behaviour.Call("OnDestroy");
            Engine.objects.Remove(obj);
        }
    }

    public class Sprite : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "")
        {
            this.name = name;
            Engine.objects.Add(this);
        }

        /// <summary>Adds what the type's RequireComponent asks for first; unset public strings are "", as serialised;
        /// on an active object the new behaviour wakes at once.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.type) == null)
                    AddComponent(require.type);
            Component component = (Component)Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields().Where(f => f.FieldType == typeof(string) && f.GetValue(component) == null))
                field.SetValue(component, "");
            component.gameObject = this;
            components.Add(component);
            if (activeSelf && component is MonoBehaviour behaviour)
                behaviour.Enable();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Awake (the first time) and OnEnable on activation, OnDisable on deactivation; no change, no calls.</summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;
            activeSelf = value;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                if (activeSelf != value)
                    break;
                if (value)
                    behaviour.Enable();
                else
                    behaviour.Call("OnDisable");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        internal void Enable()
        {
            if (!awake)
            {
                awake = true;
                Call("Awake");
            }
            Call("OnEnable");
        }

        /// <summary>Calls the engine message of that name, whatever its visibility, as the engine finds it.</summary>
        internal void Call(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    /// <summary>The host's side of the player loop.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>One frame: Start on the active behaviours that have not started, then Update on the active ones.</summary>
        public static void Frame()
        {
            foreach (MonoBehaviour behaviour in Behaviours())
                if (!behaviour.started && behaviour.gameObject.activeSelf)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            foreach (MonoBehaviour behaviour in Behaviours())
                if (behaviour.started && behaviour.gameObject.activeSelf)
                    behaviour.Call("Update");
        }

        /// <summary>Destroys every object, the last made first.</summary>
        public static void Unload()
        {
            for (int i = objects.Count - 1; i >= 0; i--)
                Object.Destroy(objects[i]);
        }

        static List<MonoBehaviour> Behaviours() => objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum RuntimePlatform { LinuxPlayer, IPhonePlayer }

    /// <summary>The platform that the game runs on: the host says which.</summary>
    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public struct Rect { }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) => this.text = text;
    }

    public class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SpaceAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>RemoveListener removes every registration of the listener; Invoke calls those registered when it began.</summary>
    public abstract class UnityEventBase
    {
        readonly List<Delegate> calls = new List<Delegate>();
        protected void Add(Delegate call) => calls.Add(call);
        protected void Remove(Delegate call) => calls.RemoveAll(c => c.Equals(call));
        protected Delegate[] Calls() => calls.ToArray();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction call in Calls()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls()) call(arg0); }
    }
}

// Stand-in for the tweening library: the scripts import its namespace and call nothing in it.
namespace DG.Tweening
{
    public static class DOTween { }
}
