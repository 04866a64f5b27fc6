// Stand-in for the Unity engine: objects, components, transforms and scripts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the whole tree with its components' public fields; listeners and non-public
        /// fields are not copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)original.Copy();
        }

        internal virtual Object Copy()
        {
            return (Object)MemberwiseClone();
        }
    }

    public class GameObject : Object
    {
        bool active = true;
        List<Component> components = new List<Component>();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only sets the flag. Unlike Unity, no OnEnable or OnDisable runs, and a script added
            // while its object was inactive never gets Awake when the object becomes active.
            active = value;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T), null);
        }

        Component AddComponent(Type type, Component from)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            if (from != null)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    field.SetValue(component, field.GetValue(from));
                }
            }
            components.Add(component);
            if (component is MonoBehaviour script)
            {
                Engine.Add(script);
            }
            return component;
        }

        internal override Object Copy()
        {
            GameObject copy = new GameObject(name);
            copy.active = active;
            foreach (Component component in components.Skip(1))
            {
                copy.AddComponent(component.GetType(), component);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                ((GameObject)transform.GetChild(i).gameObject.Copy()).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        List<Transform> children = new List<Transform>();

        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Finds a descendant by a path of names such as "goDown/btnStart", or null.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found?.children.Find(child => child.gameObject.name == part);
            }
            return found;
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.Schedule(time, Method(methodName));
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.stopped = true;
        }

        internal Action Method(string methodName)
        {
            return (Action)Delegate.CreateDelegate(typeof(Action), this, methodName, false, false);
        }
    }

    public sealed class Coroutine
    {
        IEnumerator routine;
        internal bool stopped;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal void Resume()
        {
            if (!stopped && routine.MoveNext())
            {
                // Only WaitForSeconds is handled here. Unity also accepts yield return null as a
                // one-frame wait, which fails in this stub.
                Engine.Schedule(((WaitForSeconds)routine.Current).seconds, Resume);
            }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
