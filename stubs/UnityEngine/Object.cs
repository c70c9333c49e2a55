// Stand-in for the Unity engine: objects, components, their messages and the scene that holds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            // Destroys at once, calling OnDisable and OnDestroy now, while Unity delays the
            // destruction until after the current Update loop.
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyAll();
            }
            else if (obj is Component component)
            {
                component.Destroy();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return FindFirstObjectByType<T>();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            lock (scene)
            {
                return scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = a is object && !a.destroyed;
            bool bAlive = b is object && !b.destroyed;
            return aAlive && bAlive ? ReferenceEquals(a, b) : aAlive == bAlive;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj && this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            lock (scene)
            {
                scene.Add(this);
            }
        }

        public bool activeInHierarchy => active && !destroyed;

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            lock (scene)
            {
                components.Add(component);
            }
            if (activeInHierarchy)
            {
                component.Enable();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            lock (scene)
            {
                return components.OfType<T>().FirstOrDefault();
            }
        }

        public void SetActive(bool value)
        {
            if (value == active || destroyed)
            {
                return;
            }
            active = value;
            foreach (Component component in Snapshot())
            {
                if (value)
                {
                    component.Enable();
                }
                else
                {
                    component.Disable();
                }
            }
        }

        internal Component[] Snapshot()
        {
            lock (scene)
            {
                return components.ToArray();
            }
        }

        internal void DestroyAll()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Component component in Snapshot())
            {
                component.Destroy();
            }
            destroyed = true;
            lock (scene)
            {
                scene.Remove(this);
            }
        }
    }

    public class Component : Object
    {
        internal bool awake;
        internal bool started;
        internal bool enabledNow;

        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal void Enable()
        {
            if (!awake)
            {
                awake = true;
                Send("Awake");
            }
            if (!destroyed && gameObject.activeInHierarchy && !enabledNow)
            {
                enabledNow = true;
                Send("OnEnable");
            }
        }

        internal void Disable()
        {
            if (enabledNow)
            {
                enabledNow = false;
                Send("OnDisable");
            }
        }

        internal void Destroy()
        {
            if (destroyed)
            {
                return;
            }
            Disable();
            if (awake)
            {
                Send("OnDestroy");
            }
            destroyed = true;
            lock (scene)
            {
                gameObject.components.Remove(this);
            }
        }

        // Unity finds its messages by name, at any access.
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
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
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, while Unity's returns a Coroutine that can be passed to StopCoroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Player.Resume(this, routine);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
