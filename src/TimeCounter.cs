using System.Diagnostics;

/// <summary>
/// Counts the seconds since the game started.
/// </summary>
public class TimeCounter : Singleton<TimeCounter>
{
    private readonly Stopwatch m_watch = Stopwatch.StartNew();

    public long timeFromStart
    {
        get { return (long)m_watch.Elapsed.TotalSeconds; }
    }
}
