// Stand-in for the Unity engine: UnityEngine.SceneManagement. There is one scene, built by the host;
// loading or unloading another by name completes at once with nothing to load.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>The scene list: one active scene.</summary>
    public static partial class SceneManager
    {
        /// <summary>Loads a scene by name: no scene content exists beside the host's, so there is nothing to do.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return new AsyncOperation();
        }
    }
}
