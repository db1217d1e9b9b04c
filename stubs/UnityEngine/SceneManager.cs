// Stand-in for UnityEngine.SceneManagement: scenes are builders registered by the host in build order
// (no scene files). Loads and unloads are additive and run at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// A class rather than Unity's struct, so == and the sceneValue checks compare references.
    /// </summary>
    public class Scene
    {
        public string name { get; internal set; }
        internal bool loaded;
        public bool isLoaded => loaded;
        public bool IsValid() { return loaded; }
        public GameObject[] GetRootGameObjects()
        {
            return EngineLoop.gameObjects.Where(g => g.transform.parent == null && g.sceneValue == this).ToArray();
        }
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> builders = new List<KeyValuePair<string, Action>>();
        static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<Action> pending = new List<Action>();
        internal static Scene buildingScene;
        internal static readonly Scene dontDestroyScene = new Scene { name = "DontDestroyOnLoad", loaded = true };
        static readonly Scene runtimeScene = new Scene { name = "", loaded = false };

        /// <summary>Registers a scene's builder (the host's build settings).</summary>
        public static void Register(string name, Action build) { builders.Add(new KeyValuePair<string, Action>(name, build)); }

        public static int sceneCountInBuildSettings => builders.Count;
        internal static string PathAt(int index) { return "Assets/Scenes/" + builders[index].Key + ".unity"; }

        public static Scene GetSceneByName(string name)
        {
            return loaded.FirstOrDefault(s => s.name == name) ?? new Scene { name = name };
        }
        public static Scene GetActiveScene() { return loaded.FirstOrDefault() ?? runtimeScene; }

        /// <summary>
        /// The mode argument is ignored, so Single does not unload the scenes already loaded,
        /// unlike Unity.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add(() => { LoadNow(name); op.isDone = true; });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string name)
        {
            var op = new AsyncOperation();
            pending.Add(() => { UnloadNow(name); op.isDone = true; });
            return op;
        }

        /// <summary>Builds a scene's objects at once; Awake and OnEnable run once all of them are there.</summary>
        public static void LoadNow(string name)
        {
            var entry = builders.FirstOrDefault(b => b.Key == name);
            if (entry.Value == null) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            var scene = new Scene { name = name, loaded = true };
            loaded.Add(scene);
            Scene outer = buildingScene;
            EngineLoop.Batch(() =>
            {
                buildingScene = scene;
                try { entry.Value(); }
                finally { buildingScene = outer; }
            });
            Debug.Log("[Scene] loaded " + name);
        }

        static void UnloadNow(string name)
        {
            Scene scene = loaded.FirstOrDefault(s => s.name == name);
            if (scene == null) return;
            foreach (GameObject go in scene.GetRootGameObjects()) EngineLoop.DestroyNow(go);
            scene.loaded = false;
            loaded.Remove(scene);
            Debug.Log("[Scene] unloaded " + name);
        }

        internal static void RunPending()
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (Action a in now) a();
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) { return SceneManager.PathAt(buildIndex); }
    }
}
