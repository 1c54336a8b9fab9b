// Stand-in for the Unity engine: scenes, each put together by the builder the host registered for its name.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool IsValid() { return !string.IsNullOrEmpty(name); }
    }

    public static class SceneManager
    {
        static Scene s_active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() { return s_active; }

        /// <summary>Loads at the end of the current frame (at once outside a frame).</summary>
        public static void LoadScene(string sceneName) { EngineHost.LoadScene(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineHost.LoadScene(sceneName); }

        internal static Scene SetActive(string name) { return s_active = new Scene { name = name }; }

        internal static void RaiseLoaded(Scene scene) { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }

        internal static void RaiseUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }

        internal static void Reset()
        {
            s_active = new Scene { name = "" };
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
