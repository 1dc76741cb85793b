// Stand-in for the engine's GameObject (UnityEngine), written from the calls the project makes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's scene object: it owns a component list whose first entry is its
    /// transform, and it passes activation, component and lookup calls on to an engine helper.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal string sceneName;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)))
        {
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            sceneName = Engine.SceneForNewObjects;
            var t = rectTransform ? new RectTransform() : new Transform();
            t.AttachTo(this);
            components.Add(t);
            Engine.Register(this);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene => new Scene(sceneName);

        internal void SetScene(string scene)
        {
            sceneName = scene;
            foreach (Transform child in transform)
            {
                child.gameObject.SetScene(scene);
            }
        }

        public bool CompareTag(string t)
        {
            return tag == t;
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.HierarchyActiveChanged(this, activeInHierarchy);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // Unity's AddComponent also adds every component named by RequireComponent, but this
            // stub acts on RequireComponent only to swap in a RectTransform and adds no other
            // required component.
            bool needsRect = type == typeof(RectTransform) || type.GetCustomAttributes(typeof(RequireComponent), true)
                .Cast<RequireComponent>().Any(r => r.Types.Contains(typeof(RectTransform)));
            if (needsRect && !(transform is RectTransform))
            {
                var rect = new RectTransform();
                rect.AttachTo(this);
                rect.CopyFrom(transform);
                Transform old = transform;
                Transform parent = old.parent;
                components[0] = rect;
                foreach (Transform child in old.children.ToArray())
                {
                    child.SetParent(rect, false);
                }
                old.SetParent(null, false);
                rect.SetParent(parent, false);
                old.destroyed = true;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.AttachTo(this);
            components.Add(c);
            Engine.FillSerializedFields(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(results, includeInactive);
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            result.AddRange(GetComponents<T>());
            foreach (Transform child in transform)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Unity's SendMessage skips inactive objects and by default logs an error when nothing
        /// receives the message; this stub calls every behaviour whatever its active state and
        /// never reports a missing receiver.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Engine.CallLifecycle(mb, methodName);
                }
            }
        }

        /// <summary>
        /// Calls the method, with the value when it takes one, on every behaviour of this object
        /// and of its parents; inactive objects get nothing. RequireReceiver logs an error when no
        /// behaviour has the method.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = activeInHierarchy ? transform : null; t != null; t = t.parent)
            {
                foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    received |= Engine.CallMessage(mb, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// Unity's Find also accepts a slash-separated hierarchy path, but this stub only compares
        /// whole names.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        /// <summary>
        /// Unity throws when the tag is not defined; this stub compares strings and returns null
        /// when nothing matches.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return Engine.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }
    }
}
