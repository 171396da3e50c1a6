// Stand-in for UnityEngine.SceneManagement: scenes are builders registered with UnityStandIn.Host; a load happens at the start of the next Host.Tick.
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex => Host.sceneOrder.IndexOf(name);
        public bool isLoaded => true;
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public static class SceneManager
    {
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => Host.sceneOrder.Count;
        public static Scene GetActiveScene() => new Scene { name = Host.ActiveScene };
        /// <summary>Destroys the current scene's roots (not DontDestroyOnLoad ones) and runs the registered builder, at the start of the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Host.LoadScene(sceneName);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Host.sceneOrder.Count) { Debug.LogError($"Scene index {sceneBuildIndex} is not registered"); return; }
            Host.LoadScene(Host.sceneOrder[sceneBuildIndex]);
        }
    }
}
