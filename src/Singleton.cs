using UnityEngine;

/// <summary>
/// Scene-wide single instance of T: the cached live one, else one found in the scene, else a new
/// object named after T with T added.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_Instance;

    public static T instance
    {
        get
        {
            if (Find() == null)
                s_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
            return s_Instance;
        }
    }

    /// <summary>
    /// The cached instance while it lives, else the first one found; null when there is none.
    /// </summary>
    protected static T Find()
    {
        if (s_Instance == null)
            s_Instance = FindObjectOfType<T>();
        return s_Instance;
    }
}
