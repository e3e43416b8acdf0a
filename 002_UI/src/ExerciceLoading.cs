/*
 * Loads the exercise scene additively through a coroutine that polls each async operation once per
 * frame and logs its real-time duration; a reload unloads the current copy before loading a fresh
 * one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ExerciceLoading : MonoBehaviour
{
    private static ExerciceLoading _instance;

    /// <summary>
    /// Found lazily by searching loaded objects on first access; stays null when none exists.
    /// </summary>
    public static ExerciceLoading Instance
    {
        get
        {
            if (_instance == null)
            {
                try
                {
                    _instance = FindObjectOfType<ExerciceLoading>();
                }
                catch
                {
                    // ignored
                }
            }

            return _instance;
        }
    }

    private void Awake()
    {
        // The startup load passes false, so nothing is unloaded before the first copy is loaded.
        Load(false);
    }

    public string exerciceSceneName = "ExerciceScene";

    public void Load(bool unloadFirst = true)
    {
        StartCoroutine(LoadCoroutine(unloadFirst));
    }

    private System.Collections.IEnumerator LoadCoroutine(bool unloadFirst = true)
    {
        double timing = 0;
        AsyncOperation ao;
        if (unloadFirst)
        {
            timing = Time.realtimeSinceStartupAsDouble;
            ao = SceneManager.UnloadSceneAsync(exerciceSceneName);
            while (!ao.isDone)
            {
                yield return null;
            }
            Debug.Log("Unloading duration : " + (Time.realtimeSinceStartupAsDouble - timing));
        }

        timing = Time.realtimeSinceStartupAsDouble;
        // Additive mode keeps the scene holding this object loaded.
        ao = SceneManager.LoadSceneAsync(exerciceSceneName, LoadSceneMode.Additive);
        while (!ao.isDone)
        {
            yield return null;
        }
        Debug.Log("Loading duration : " + (Time.realtimeSinceStartupAsDouble - timing));
    }
}
