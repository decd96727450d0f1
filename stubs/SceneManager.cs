// Stand-in for the Unity engine: scenes the host registers by build index, SceneManager and AsyncOperation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }

        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, (string name, Action build)> registered = new Dictionary<int, (string, Action)>();
        private static readonly List<(int buildIndex, AsyncOperation operation)> pendingLoads = new List<(int, AsyncOperation)>();

        // Before any load there is no scene: objects made then belong to this unnamed one.
        private static Scene activeScene = new Scene("", -1);

        // Host API: the builder creates the scene's objects, as Unity would load them from the scene file.
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            registered[buildIndex] = (name, build);
        }

        public static Scene GetActiveScene() => activeScene;

        // Now: destroys the current scene's objects (not DontDestroyOnLoad ones), then runs the builder;
        // Awake / OnEnable of everything it made come after it returns.
        public static void LoadScene(int buildIndex)
        {
            if (!registered.TryGetValue(buildIndex, out (string name, Action build) scene))
            {
                Debug.LogError($"Scene with build index: {buildIndex} couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            foreach (Transform root in Engine.roots.ToArray())
            {
                if (!root.gameObject.persistent)
                    Engine.DestroyNow(root.gameObject);
            }

            activeScene = new Scene(scene.name, buildIndex);
            Engine.BeginDefer();
            try
            {
                scene.build();
            }
            finally
            {
                Engine.EndDefer();
            }
        }

        // At the end of this frame.
        public static AsyncOperation LoadSceneAsync(int buildIndex)
        {
            if (!registered.ContainsKey(buildIndex))
            {
                Debug.LogError($"Scene with build index: {buildIndex} couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            pendingLoads.Add((buildIndex, operation));
            return operation;
        }

        internal static void RunPendingLoads()
        {
            while (pendingLoads.Count > 0)
            {
                (int buildIndex, AsyncOperation operation) = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                LoadScene(buildIndex);
                operation.Complete();
            }
        }

        // Engine.Reset: no scene loaded, registrations kept.
        internal static void Reset()
        {
            pendingLoads.Clear();
            activeScene = new Scene("", -1);
        }
    }
}
