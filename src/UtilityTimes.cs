/*
 * Uses PlayerPrefs to store timestamps, integer counters and booleans under string keys; the
 * constants name the keys. Timestamps are written with DateTime.ToString and read back with
 * DateTime.Parse, so the culture used for reading must match the one used for writing.
 */
using UnityEngine;
using System;

public static class UtilityTimes {

    public const string KeyRaces = "races";
    public const string KeyRacesReview = "racesreview";
    public const string KeyRacesReviewRefused = "racesreviewrefused";
    public const string KeyFbLinkRaces = "fblinkraces";
    public const string KeyFbLinkTimes = "fblinktimes";
    public const string KeyLogins = "logins";
    public const string KeyLastLogin = "lastlogin";
    public const string KeyBundlePackRequest = "bundlepackrequest";

    public static void SetTimer(string key) {
        PlayerPrefs.SetString(key, DateTime.UtcNow.ToString());
    }

    public static void SetTimer(string key, DateTime timeStart) {
        PlayerPrefs.SetString(key, timeStart.ToString());
    }

    /// <summary>
    /// Gives the stored time minus UtcNow, so a past time comes out negative. A missing key
    /// defaults to one second before now, which gives about -1 second. The overload that takes
    /// timeStart stores it without converting it to UTC.
    /// </summary>
    public static TimeSpan GetTimer(string key) {
        return DateTime.Parse(PlayerPrefs.GetString(key, DateTime.UtcNow.AddSeconds(-1).ToString())) - DateTime.UtcNow;
    }

    public static double GetTimerSeconds(string key) {
        return GetTimer(key).TotalSeconds;
    }

    public static void SetCounterIncrement(string key, int value = 1) {
        // A missing key reads as 0, so the first increment by 1 stores 1.
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key) + value);
    }

    public static void SetCounter(string key, int value) {
        PlayerPrefs.SetInt(key, value);
    }

    public static int GetCounter(string key, int defaultValue = 0) {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetBool(string key , bool value) {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public static bool GetBool(string key, bool defaultValue = false) {
        // Any stored value other than 1 reads as false.
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }
}
