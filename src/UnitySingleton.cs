/*
 * Gives each subclass T one shared instance: the cached one, else the first T found in the scene,
 * else a new GameObject named "_" plus the type name.
 */
using UnityEngine;

public class UnitySingleton<T> : MonoBehaviour where T : UnitySingleton<T>, new()
{
    private static T m_instance;

    public static T Instance
    {
        get
        {
            if(m_instance == null){

                T[] scripts = FindObjectsOfType<T>();
                m_instance = (scripts.Length > 0) ? scripts[0] : m_instance;
                if(m_instance == null){

                    m_instance = new GameObject("_" + typeof(T).ToString(), typeof(T)).GetComponent<T>();
                }
            }
            return m_instance;
        }
    }

    public virtual void Awake() {
        if(m_instance == null) {
            // Awake fills the slot only while empty, so later duplicates still run but Instance
            // keeps returning the first.
            m_instance = (T)this;
        }
    }
}
