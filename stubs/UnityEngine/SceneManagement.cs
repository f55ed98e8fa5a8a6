// Plain stand-in for Unity's scene management. There are no scene files: the host registers a
// builder for each scene name, and a load runs it on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }

        public bool isLoaded
        {
            get
            {
                int h = handle;
                return SceneManager.loaded.Any(s => s.handle == h);
            }
        }

        public bool IsValid()
        {
            return handle != 0;
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.objects.Where(o => o.scene.handle == h && o.transform.parent == null).ToArray();
        }
    }

    /// <summary>
    /// Carries no isDone, progress, allowSceneActivation or completed event, all of which Unity's
    /// AsyncOperation has.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<Scene> loaded = new List<Scene>();
        private static readonly List<(string name, LoadSceneMode mode)> pendingLoads = new List<(string, LoadSceneMode)>();
        private static readonly List<(Scene scene, int frame, AsyncOperation operation)> pendingUnloads = new List<(Scene, int, AsyncOperation)>();
        private static int nextHandle;
        private static Scene active;
        internal static Scene building;

        /// <summary>
        /// New objects go to the scene being built, else to the active one.
        /// </summary>
        internal static Scene sceneForNewObjects => building.handle != 0 ? building : active;

        public static int sceneCount => loaded.Count;

        /// <summary>
        /// Host side: the code that builds the named scene's objects.
        /// </summary>
        public static void Register(string name, Action builder)
        {
            builders[name] = builder;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered");
                return;
            }
            pendingLoads.Add((sceneName, mode));
        }

        /// <summary>
        /// The scene's objects are destroyed at the start of the next frame, before its scripts run.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (!scene.IsValid())
            {
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            pendingUnloads.Add((scene, Engine.frameCount, operation));
            return operation;
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            active = scene;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.FirstOrDefault(s => s.name == name);
        }

        public static Scene GetSceneAt(int index)
        {
            return loaded[index];
        }

        internal static void ProcessLoads()
        {
            List<(string name, LoadSceneMode mode)> loads = pendingLoads.ToList();
            pendingLoads.Clear();
            foreach ((string name, LoadSceneMode mode) in loads)
            {
                if (mode == LoadSceneMode.Single)
                {
                    loaded.ToList().ForEach(Unload);
                }
                Scene scene = new Scene { handle = ++nextHandle, name = name };
                loaded.Add(scene);
                if (active.handle == 0 || mode == LoadSceneMode.Single)
                {
                    active = scene;
                }
                building = scene;
                Engine.Run(builders[name]);
                building = default;
                foreach (GameObject gameObject in scene.GetRootGameObjects())
                {
                    gameObject.Awaken();
                }
            }
        }

        internal static void ProcessUnloads()
        {
            foreach (var unload in pendingUnloads.Where(u => u.frame < Engine.frameCount).ToList())
            {
                pendingUnloads.Remove(unload);
                Unload(unload.scene);
            }
        }

        private static void Unload(Scene scene)
        {
            foreach (GameObject gameObject in scene.GetRootGameObjects())
            {
                Engine.DestroyNow(gameObject);
            }
            loaded.RemoveAll(s => s.handle == scene.handle);
            if (active.handle == scene.handle)
            {
                active = loaded.FirstOrDefault();
            }
        }

        internal static void Reset()
        {
            loaded.Clear();
            pendingLoads.Clear();
            pendingUnloads.Clear();
            active = default;
            building = default;
        }
    }
}
