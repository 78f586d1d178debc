using UnityEngine;

/// <summary>
/// Counts the seconds since the game started.
/// </summary>
public class TimeCounter : Singleton<TimeCounter>
{
    public long timeFromStart
    {
        get { return (long)Time.time; }
    }
}
