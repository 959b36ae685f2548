/*
 * Gives each component type one static instance, set by the first Awake. Later copies only log an
 * error and stay active. Reading Instance before any Awake logs an error and returns null.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                Debug.LogError("Something went wrong in the singleton getter...  " + typeof(T).Name);
            }

            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = GetComponent<T>();
        }
        else
        {
            Debug.LogError("Singleton Init failed... " + typeof(T).Name);
        }
    }
}
