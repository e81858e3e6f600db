using UnityEngine;

/// <summary>
/// Base of the scene singletons. Instance is found on first use (and again after the object is destroyed), so it
/// does not depend on a base Awake.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
