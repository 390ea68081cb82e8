/*
 * Lazily finds and caches the scene's instance of T. It first searches active objects, then the
 * active scene's root objects including inactive children.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    public static T Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed cached instance as missing,
            // which starts a new search.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }

            if (_instance == null)
            {
                foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects())
                {
                    _instance = go.GetComponentInChildren<T>(true);
                    if (_instance != null) break;
                }
            }
            return _instance;
        }
    }
}
