using UnityEngine;

/// <summary>
/// A singleton component that lives across scenes. The first instance is kept with
/// DontDestroyOnLoad; a later duplicate (a scene loaded again) is flagged m_isDestroyed and its
/// object destroyed, so subclasses skip their own setup when the flag is set.
/// </summary>
public class BehaviourSingleton<T> : MonoBehaviour where T : BehaviourSingleton<T>
{
    private static T ms_instance;

    protected bool m_isDestroyed;

    public static T Instance
    {
        get
        {
            if (ms_instance == null)
            {
                ms_instance = FindObjectOfType<T>();
            }
            return ms_instance;
        }
    }

    protected virtual void Awake()
    {
        if (ms_instance != null && ms_instance != this)
        {
            Debug.Log("Duplicate " + typeof(T).Name + " destroyed");
            m_isDestroyed = true;
            Destroy(gameObject);
            return;
        }
        ms_instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }
}
