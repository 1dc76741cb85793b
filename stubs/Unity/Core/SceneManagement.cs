// Stand-in for the engine's scene manager (UnityEngine.SceneManagement). The host registers a
// builder per scene name; loading a scene runs its builder, as loading a scene file would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool isLoaded => SceneManager.IsLoaded(name);

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(name);
        }

        public GameObject[] GetRootGameObjects()
        {
            string sceneName = name;
            return Engine.LiveGameObjects().Where(g => g.sceneName == sceneName && g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<string> loaded = new List<string>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static string active = "";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount => loaded.Count;

        /// <summary>Host set-up: what loading the named scene creates.</summary>
        public static void RegisterSceneBuilder(string sceneName, Action builder)
        {
            builders[sceneName] = builder;
        }

        public static Scene GetActiveScene()
        {
            return new Scene(active);
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.Contains(name) ? new Scene(name) : default;
        }

        internal static bool IsLoaded(string name)
        {
            return loaded.Contains(name);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The scene loads at once, inside this call, and a name with no builder throws from
            // the dictionary, after a Single load has already unloaded the open scenes. The engine
            // finishes the load in the next frame and only logs an error for a scene not in the
            // build settings.
            Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (!loaded.Contains(sceneName))
            {
                return null;
            }
            // The scene unloads at once and a finished operation comes back, even for the last
            // open scene. The engine unloads over later frames and refuses to unload the last
            // loaded scene.
            Unload(sceneName);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void ProcessPendingLoads()
        {
            var toLoad = pending.ToArray();
            pending.Clear();
            foreach (var (name, mode, op) in toLoad)
            {
                Load(name, mode);
                op.Complete();
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (string scene in loaded.ToArray())
                {
                    Unload(scene);
                }
            }
            loaded.Add(sceneName);
            if (mode == LoadSceneMode.Single || string.IsNullOrEmpty(active))
            {
                active = sceneName;
            }
            string previous = Engine.SceneForNewObjects;
            Engine.SceneForNewObjects = sceneName;
            Engine.BeginDeferred();
            try
            {
                builders[sceneName]();
            }
            finally
            {
                Engine.SceneForNewObjects = previous == "" || mode == LoadSceneMode.Single ? active : previous;
                Engine.EndDeferred();
            }
            Time.LevelLoaded();
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        private static void Unload(string sceneName)
        {
            loaded.Remove(sceneName);
            foreach (GameObject go in Engine.LiveGameObjects().Where(g => g.sceneName == sceneName && g.transform.parent == null).ToArray())
            {
                Engine.DestroyNow(go);
            }
            sceneUnloaded?.Invoke(new Scene(sceneName));
        }

        internal static void ResetScenes()
        {
            loaded.Clear();
            pending.Clear();
            active = "";
            Engine.SceneForNewObjects = "";
        }
    }
}
