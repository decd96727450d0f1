// Stand-in for the Unity engine: the frame loop (Engine, the host's entry), object bookkeeping and message calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Every live GameObject in creation order, the root transforms in sibling order.
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();

        // MonoBehaviours by [DefaultExecutionOrder], then creation order.
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Animator> animators = new List<Animator>();
        private static readonly List<(Object target, double due)> pendingDestroys = new List<(Object, double)>();

        // While a scene is built or a hierarchy cloned, Awake / OnEnable wait until it is complete.
        private static int deferDepth;
        private static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();

        private static long lastSequence;
        internal static int fixedStepCount;

        // Unscaled seconds per frame.
        public static float FrameTime { get; set; } = 1f / 60f;

        // Set by Application.Quit().
        public static bool QuitRequested { get; set; }

        // One frame in Unity's order.
        public static void Step()
        {
            UnityEngine.InputSystem.InputSystem.Update();
            Time.BeginFrame(FrameTime);

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    Messages.Call(behaviour, "Start");
                }
            }

            while (Time.BeginFixedStep())
            {
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                fixedStepCount++;
                Coroutine.ResumeFixedUpdate();
                Time.EndFixedStep();
            }

            CallAll("Update");
            // Animators advance here, before Coroutine.ResumeFrame, whereas Unity resumes
            // coroutines waiting on yield return null ahead of its internal animation update. An
            // animator parameter that such a coroutine sets therefore reaches the animator only at
            // the next frame's Advance here, not in the same frame as in Unity.
            foreach (Animator animator in animators.ToArray())
            {
                if (animator.isActiveAndEnabled)
                    animator.Advance(Time.deltaTime);
            }
            Coroutine.ResumeFrame();
            CallAll("LateUpdate");
            Coroutine.ResumeEndOfFrame();

            RunDestroys();
            SceneManager.RunPendingLoads();
        }

        // Destroys every object at once without callbacks and starts over: no scene loaded, time at 0.
        // Registered scene builders and layer names stay.
        public static void Reset()
        {
            foreach (GameObject gameObject in gameObjects)
            {
                gameObject.destroyed = true;
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                    if (component is MonoBehaviour behaviour)
                        behaviour.live = false;
                }
            }
            gameObjects.Clear();
            roots.Clear();
            behaviours.Clear();
            animators.Clear();
            pendingDestroys.Clear();
            deferred.Clear();
            deferDepth = 0;
            fixedStepCount = 0;
            Coroutine.Reset();
            SceneManager.Reset();
            Time.Reset();
            UnityEngine.InputSystem.InputSystem.ResetDevices();
            Physics.ResetState();
            QuitRequested = false;
        }

        private static void CallAll(string method)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.live && behaviour.started)
                    Messages.Call(behaviour, method);
            }
        }

        internal static void AddGameObject(GameObject gameObject)
        {
            gameObjects.Add(gameObject);
            roots.Add(gameObject.transform);
        }

        internal static void AddComponent(Component component)
        {
            if (component is Animator animator)
                animators.Add(animator);
            if (!(component is MonoBehaviour behaviour))
                return;

            Type type = behaviour.GetType();
            DefaultExecutionOrder order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            behaviour.executionOrder = order != null ? order.order : 0;
            behaviour.sequence = ++lastSequence;
            int index = behaviours.Count;
            while (index > 0 && behaviours[index - 1].executionOrder > behaviour.executionOrder)
                index--;
            behaviours.Insert(index, behaviour);

            if (deferDepth > 0)
            {
                behaviour.pendingAwake = true;
                deferred.Add(behaviour);
            }
            else
            {
                behaviour.RefreshState();
            }
        }

        internal static void BeginDefer()
        {
            deferDepth++;
        }

        // Awake / OnEnable of what was created meanwhile, in creation order, once the outermost build ends.
        internal static void EndDefer()
        {
            if (--deferDepth > 0)
                return;
            MonoBehaviour[] created = deferred.ToArray();
            deferred.Clear();
            foreach (MonoBehaviour behaviour in created)
            {
                behaviour.pendingAwake = false;
                behaviour.RefreshState();
            }
        }

        // Behaviours on this transform and below follow their GameObjects' activeInHierarchy.
        internal static void RefreshActivation(Transform transform)
        {
            foreach (Component component in transform.gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                    behaviour.RefreshState();
            }
            foreach (Transform child in transform.children.ToArray())
                RefreshActivation(child);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add((target, Time.Now + Math.Max(0f, delay)));
        }

        private static void RunDestroys()
        {
            while (true)
            {
                int index = pendingDestroys.FindIndex(pending => pending.due <= Time.Now + 1e-6);
                if (index < 0)
                    return;
                Object target = pendingDestroys[index].target;
                pendingDestroys.RemoveAt(index);
                DestroyNow(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
                return;
            switch (target)
            {
                case GameObject gameObject:
                    DestroyGameObject(gameObject);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                case ScriptableObject scriptableObject:
                    Messages.Call(scriptableObject, "OnDisable");
                    Messages.Call(scriptableObject, "OnDestroy");
                    target.destroyed = true;
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        // OnDisable on the whole hierarchy, then OnDestroy, then the objects are gone.
        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> hierarchy = new List<GameObject>();
            Collect(root.transform, hierarchy);

            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.live)
                    {
                        behaviour.live = false;
                        Messages.Call(behaviour, "OnDisable");
                    }
                }
            }
            foreach (GameObject gameObject in hierarchy)
            {
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        Coroutine.StopAll(behaviour);
                        if (behaviour.awoken)
                            Messages.Call(behaviour, "OnDestroy");
                    }
                }
            }

            Transform parent = root.transform.parent;
            (parent is null ? roots : parent.children).Remove(root.transform);
            foreach (GameObject gameObject in hierarchy)
            {
                gameObjects.Remove(gameObject);
                gameObject.destroyed = true;
                foreach (Component component in gameObject.components)
                    Forget(component);
            }
        }

        private static void Collect(Transform transform, List<GameObject> hierarchy)
        {
            hierarchy.Add(transform.gameObject);
            foreach (Transform child in transform.children)
                Collect(child, hierarchy);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour.live)
                {
                    behaviour.live = false;
                    Messages.Call(behaviour, "OnDisable");
                }
                Coroutine.StopAll(behaviour);
                if (behaviour.awoken)
                    Messages.Call(behaviour, "OnDestroy");
            }
            component.gameObject.components.Remove(component);
            Forget(component);
        }

        private static void Forget(Component component)
        {
            component.destroyed = true;
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Remove(behaviour);
                deferred.Remove(behaviour);
            }
            else if (component is Animator animator)
            {
                animators.Remove(animator);
            }
        }
    }

    // Finds and calls Unity's message methods (Awake, Update, OnTriggerEnter, animation events...) by name:
    // any visibility, declared on the type or a base class, cached per type.
    internal static class Messages
    {
        private readonly struct Candidate
        {
            internal Candidate(MethodInfo method)
            {
                this.method = method;
                ParameterInfo[] parameters = method.GetParameters();
                parameterType = parameters.Length == 1 ? parameters[0].ParameterType : null;
            }

            internal readonly MethodInfo method;

            // Null for a method without parameters.
            internal readonly Type parameterType;
        }

        private static readonly Dictionary<(Type, string), Candidate[]> cache = new Dictionary<(Type, string), Candidate[]>();

        // Calls the parameterless method if the object's class has one.
        internal static void Call(object target, string name)
        {
            foreach (Candidate candidate in Find(target.GetType(), name))
            {
                if (candidate.parameterType == null)
                {
                    Invoke(candidate.method, target, null);
                    return;
                }
            }
        }

        // Calls the method with value if it takes one parameter that fits, or without it if it takes none.
        internal static void Send(object target, string name, object value)
        {
            foreach (Candidate candidate in Find(target.GetType(), name))
            {
                Type parameterType = candidate.parameterType;
                if (parameterType == null)
                {
                    Invoke(candidate.method, target, null);
                    return;
                }
                if (value == null ? !parameterType.IsValueType : parameterType.IsInstanceOfType(value))
                {
                    Invoke(candidate.method, target, new[] { value });
                    return;
                }
            }
        }

        // Nearest class first.
        private static Candidate[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out Candidate[] candidates))
                return candidates;
            List<Candidate> found = new List<Candidate>();
            for (Type current = type; current != null && current != typeof(Object); current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1)
                        found.Add(new Candidate(method));
                }
            }
            candidates = found.ToArray();
            cache[(type, name)] = candidates;
            return candidates;
        }

        // An exception in game code is logged and the engine goes on, as in Unity.
        private static void Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
