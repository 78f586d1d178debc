using UnityEngine;

/// <summary>
/// A singleton component of the current scene: Instance is that scene's object, found again
/// after a scene change.
/// </summary>
public class NonPersistentSingleton<T> : MonoBehaviour where T : NonPersistentSingleton<T>
{
    private static T ms_instance;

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
}
