using UnityEngine;

namespace Solvira
{
    /// <summary>
    /// A behaviour of which the scene holds one instance, found on first use.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T s_instance;

        public static T Instance
        {
            get
            {
                if (!s_instance)
                {
                    s_instance = FindObjectOfType<T>();
                }
                return s_instance;
            }
        }
    }

    /// <summary>
    /// A behaviour of which one instance lives for the whole run: the first one awoken is kept
    /// across scene loads, and any later one destroys its object.
    /// </summary>
    public class PersistentSingleton<T> : Singleton<T> where T : MonoBehaviour
    {
        protected bool DuplicatedSingleton { get; private set; }

        protected virtual void Awake()
        {
            if (Instance && Instance != this)
            {
                DuplicatedSingleton = true;
                Destroy(gameObject);
                return;
            }
            s_instance = this as T;
            DontDestroyOnLoad(gameObject);
        }
    }
}
