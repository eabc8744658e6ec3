/* Stand-in for the Unity engine: SceneManager. A scene is a named set of root objects; the scenes
 * that can be loaded by name are those the start registers with StandIn.Player.AddScene. A load
 * completes at the start of the next frame. */
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> buildable = new Dictionary<string, Action>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation operation)> loads =
            new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene> sceneUnloaded;

        // While an additive load's objects are built and wake, the scene active before it stays the active one.
        private static SceneData activeDuringLoad;

        public static Scene GetActiveScene() => new Scene(activeDuringLoad ?? World.ActiveScene);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            World.ActiveScene = scene.data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData scene in World.scenes)
                if (scene.name == name) return new Scene(scene);
            return default;
        }

        public static Scene CreateScene(string sceneName) => new Scene(World.NewScene(sceneName));

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.MoveToScene(scene.data);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!buildable.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var operation = new AsyncOperation();
            loads.Add((sceneName, mode, operation));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var operation = new AsyncOperation();
            if (!scene.IsValid()) return null;
            Unload(scene.data);
            operation.Complete();
            return operation;
        }

        private static void Unload(SceneData scene)
        {
            World.DestroyScene(scene);
            sceneUnloaded?.Invoke(new Scene(scene));
        }

        // Asked-for loads are built now: new objects go into the new scene while its builder runs
        // (GetActiveScene still gives the old one for an Additive load), and it stays active after a
        // Single load, which unloads every other scene first.
        internal static void CompletePending()
        {
            var batch = loads.ToArray();
            loads.Clear();
            foreach (var (name, mode, operation) in batch)
            {
                if (mode == LoadSceneMode.Single)
                    foreach (SceneData old in World.scenes.ToArray()) Unload(old);
                SceneData previous = World.ActiveScene;
                SceneData scene = World.NewScene(name);
                World.ActiveScene = scene;
                if (mode == LoadSceneMode.Additive) activeDuringLoad = previous;
                buildable[name]();
                activeDuringLoad = null;
                if (mode == LoadSceneMode.Additive) World.ActiveScene = previous;
                operation.Complete();
            }
        }

        internal static void Clear()
        {
            buildable.Clear();
            loads.Clear();
            sceneUnloaded = null;
            activeDuringLoad = null;
        }
    }
}
