using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cooldown timers against the server's clock: the server tells how many seconds are left, and the timer
/// ends that long after the answer (UTC).
/// </summary>
public class TimerManager
{
    public static TimerManager instance = new TimerManager();

    const string freeCoinTimer = "freeCoinTimer";

    Dictionary<string, DateTime> timers = new Dictionary<string, DateTime>();

    public static bool existTimer(string key)
    {
        return instance.timers.ContainsKey(key);
    }

    public bool isTimerExpired(string key)
    {
        return !timers.ContainsKey(key) || DateTime.UtcNow >= timers[key];
    }

    /// <summary>
    /// Asks the server (cloud script "checkfreecoin") for the seconds left before the free coins and sets
    /// the "freeCoinTimer".
    /// </summary>
    public void checkserverTime()
    {
        PlayfabManager.Instance.checkServerTime(seconds =>
        {
            timers[freeCoinTimer] = DateTime.UtcNow.AddSeconds(Mathf.Max(0, seconds));
            Debug.Log("[TIMER MANAGER] " + freeCoinTimer + " ends in " + seconds + " s");
        });
    }
}
