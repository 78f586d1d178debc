/*
 * CreateComebackNotifications schedules one message per entry in ms_comebackDays, and
 * CreateFFANotification schedules one for when PlayerData.FFATimer runs out. Schedule only logs
 * each request.
 */
using System;
using UnityEngine;

/// <summary>
/// Schedules the game's local notifications on the device.
/// </summary>
public class LocalNotificationWrapper : Singleton<LocalNotificationWrapper>
{
    /// <summary>
    /// The ids become comeback1, comeback3 and comeback7.
    /// </summary>
    private static readonly int[] ms_comebackDays = { 1, 3, 7 };

    public void CreateComebackNotifications()
    {
        foreach (int days in ms_comebackDays)
        {
            Schedule("comeback" + days, "Your fleet awaits, commander!", TimeSpan.FromDays(days));
        }
    }

    public void CreateFFANotification()
    {
        // A negative FFATimer is clamped to zero, which gives a delay of zero.
        Schedule("ffa", "Your fleet is ready for a fleet battle!", TimeSpan.FromSeconds(Mathf.Max(0f, PlayerData.FFATimer)));
    }

    private void Schedule(string id, string message, TimeSpan delay)
    {
        Debug.Log("Notification " + id + " in " + delay + ": " + message);
    }
}
