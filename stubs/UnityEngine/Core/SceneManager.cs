// Stand-in for the Unity engine: scenes. What a scene holds is the host's to build when
// sceneLoaded reports it; loading destroys what was not kept and sets the active scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement {

    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene> {
        static int nextHandle = 1;
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad");

        readonly int sceneHandle;
        readonly string sceneName;

        internal Scene(string name) { sceneHandle = nextHandle++; sceneName = name; }

        public int handle => sceneHandle;
        public string name => sceneName;
        /// <summary>
        /// This stub always returns -1. Unity gives -1 only for a scene that is not in the build
        /// settings.
        /// </summary>
        public int buildIndex => -1;
        public bool isLoaded => sceneHandle != 0;
        public bool IsValid() => sceneHandle != 0;
        public GameObject[] GetRootGameObjects() {
            Scene self = this;
            return World.GameObjects.Where(g => g.transform.parent == null && g.scene == self).ToArray();
        }
        public int rootCount => GetRootGameObjects().Length;

        public bool Equals(Scene other) => sceneHandle == other.sceneHandle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => sceneHandle;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager {
        static Scene active = new Scene("Untitled");
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        /// <summary>
        /// This stub accepts any scene and always returns true. Unity returns false for a scene
        /// that is invalid or not loaded.
        /// </summary>
        public static bool SetActiveScene(Scene scene) { active = scene; return true; }

        // As in the engine, the load completes at the end of the frame.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// Any name is queued here. Unity reports an error for a scene that is not in the build
        /// settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, null));

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        internal static void FinishLoads() {
            while (pending.Count > 0) {
                var (name, mode, op) = pending[0];
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                    foreach (GameObject go in World.GameObjects.ToArray())
                        if (go && go.transform.parent == null && go.scene != Scene.DontDestroyOnLoadScene) go.DestroyNow();
                var scene = new Scene(name);
                // The active scene changes here without any activeSceneChanged event, which Unity
                // raises.
                if (mode == LoadSceneMode.Single) active = scene;
                op?.Complete();
                sceneLoaded?.Invoke(scene, mode);
            }
        }

        internal static void Clear() {
            pending.Clear();
            sceneLoaded = null;
            active = new Scene("Untitled");
        }
    }
}
