/*
 * Gives any MonoBehaviour subclass a static Instance that, on first read, searches the scene for
 * an object of type T and caches it. If there is none, it logs an error and returns null, and it
 * searches again on the next read.
 */
using UnityEngine;

/* This is a Singleton based from Wiki's page: http://wiki.unity3d.com/index.php/Singleton
 * Just attach it to any GameObject and you can access the script from anywhere, like:
 * someObj.transform.position = GameManager.Instance.someVector
 */

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                    Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
            }
            return instance;
        }
    }
}
