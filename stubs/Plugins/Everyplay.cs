// Stand-in for the Everyplay gameplay-recording SDK: keeps and prints what it is told, records nothing.
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
    public static Dictionary<string, string> Metadata { get; } = new Dictionary<string, string>();
    public static bool IsRecording { get; private set; }

    public static void SetMetadata(string key, string value)
    {
        Metadata[key] = value;
        Debug.Log("Everyplay.SetMetadata " + key + "=" + value);
    }

    public static void StartRecording()
    {
        IsRecording = true;
        Debug.Log("Everyplay.StartRecording");
    }

    /// <summary>
    /// TakeThumbnail only logs; no thumbnail is captured or stored.
    /// </summary>
    public static void TakeThumbnail()
    {
        Debug.Log("Everyplay.TakeThumbnail");
    }

    public static void StopRecording()
    {
        IsRecording = false;
        Debug.Log("Everyplay.StopRecording");
    }
}
