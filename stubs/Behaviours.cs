// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (lifecycle, coroutines) and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                if (this is MonoBehaviour behaviour)
                    behaviour.RefreshState();
            }
        }

        // For a MonoBehaviour: OnEnable has run and OnDisable has not since.
        public bool isActiveAndEnabled => this is MonoBehaviour behaviour
            ? behaviour.live
            : enabledValue && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state the engine keeps.
        internal bool pendingAwake;
        internal bool awoken;
        internal bool live;
        internal bool started;
        internal int executionOrder;
        internal long sequence;

        // Awake once the GameObject is active in the hierarchy, then OnEnable / OnDisable as
        // "active and enabled" turns on and off. Coroutines stop when the GameObject goes inactive.
        internal void RefreshState()
        {
            if (pendingAwake || destroyed)
                return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Messages.Call(this, "Awake");
                if (destroyed)
                    return;
                active = gameObject.activeInHierarchy;
            }

            bool shouldRun = active && enabledValue && awoken;
            if (shouldRun && !live)
            {
                live = true;
                Messages.Call(this, "OnEnable");
            }
            else if (!shouldRun && live)
            {
                live = false;
                Messages.Call(this, "OnDisable");
            }

            if (!gameObject.activeInHierarchy)
                Coroutine.StopAll(this);
        }

        // Runs the routine up to its first yield now, then on from the engine loop.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Start();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
                routine.Stop();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        // Awake and OnEnable run on creation, as in Unity.
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillNulls(instance);
            instance.Initialize();
            return instance;
        }

        internal void Initialize()
        {
            Messages.Call(this, "Awake");
            Messages.Call(this, "OnEnable");
        }
    }
}
