// Stand-in for the Unity engine: GameObject (components, activation, layer, tag, SendMessage, primitives).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // In the order they were added; the Transform comes first.
        internal readonly List<Component> components = new List<Component>();

        // Kept by DontDestroyOnLoad: scene loads do not destroy it.
        internal bool persistent;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.AddGameObject(this);
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return activeSelf && (parent is null || parent.gameObject.activeInHierarchy);
            }
        }

        // Behaviours get Awake on first activation and OnEnable / OnDisable as the hierarchy turns on or off.
        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            Engine.RefreshActivation(transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Adds what [RequireComponent] asks for first, then the component; Awake / OnEnable run now
        // (or after the scene build or Instantiate that is under way).
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                        AddComponent(required);
                }
            }

            Component component = (Component)Activator.CreateInstance(componentType, true);
            SerializedFields.FillNulls(component);
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.AddComponent(component);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match)
                    return match;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                    return component;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match)
                    found.Add(match);
            }
            return found.ToArray();
        }

        // This object first, then its children depth-first; inactive ones only when asked.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(Transform transform, bool includeInactive, List<T> found)
        {
            GameObject gameObject = transform.gameObject;
            if (!includeInactive && !gameObject.activeInHierarchy)
                return;
            foreach (Component component in gameObject.components)
            {
                if (component is T match)
                    found.Add(match);
            }
            foreach (Transform child in transform.children)
                CollectInChildren(child, includeInactive, found);
        }

        // This object first, then its parents; inactive ones only when asked.
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                GameObject gameObject = current.gameObject;
                if (!includeInactive && !gameObject.activeInHierarchy)
                    continue;
                T match = gameObject.GetComponent<T>();
                if (match != null)
                    return match;
            }
            return default;
        }

        // Calls the named method (any visibility, base classes included) on every MonoBehaviour here:
        // without arguments if it takes none, with value if it takes one. Inactive objects get nothing.
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy)
                return;
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.destroyed)
                    Messages.Send(behaviour, methodName, value);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject gameObject = new GameObject(type.ToString());
            gameObject.AddComponent<MeshRenderer>();
            gameObject.AddComponent<SphereCollider>().radius = 0.5f;
            return gameObject;
        }

        internal void SetPersistent(bool value)
        {
            persistent = value;
            foreach (Transform child in transform.children)
                child.gameObject.SetPersistent(value);
        }
    }

    public enum PrimitiveType
    {
        Sphere = 0
    }
}
