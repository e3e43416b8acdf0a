// Stand-in for the Unity engine: UnityEngine.SceneManagement. There is one scene, built by the host;
// loading or unloading another by name completes at once with nothing to load.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>A scene, by name.</summary>
    [Serializable]
    public partial struct Scene : IEquatable<Scene>
    {
        internal string m_Name;

        public string name => m_Name;

        public bool Equals(Scene other) => m_Name == other.m_Name;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => m_Name?.GetHashCode() ?? 0;

        public static bool operator ==(Scene a, Scene b) => a.Equals(b);

        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    /// <summary>The scene list: one active scene.</summary>
    public static partial class SceneManager
    {
        internal const string s_ActiveName = "Main";

        /// <summary>Raised when a scene is loaded (once at start-up, by EngineHost.RunStartupMethods).</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { m_Name = s_ActiveName };

        /// <summary>Loads a scene by name: no scene content exists beside the host's, so it only raises sceneLoaded.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            sceneLoaded?.Invoke(new Scene { m_Name = sceneName }, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return new AsyncOperation();
        }

        internal static void RaiseSceneLoaded()
        {
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
        }
    }
}
