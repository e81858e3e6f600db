using UnityEngine;
using PlayFab.Json;

/// <summary>
/// JSON helpers over the PlayFab SDK parser. Each method works both as an extension and called on the class.
/// </summary>
public static class JsonObjectExtensions
{
    public static T DeserializeObject<T>(this string json)
    {
        return PlayFabSimpleJson.DeserializeObject<T>(json);
    }

    /// <summary>
    /// The value of key as text, or null when the key is missing.
    /// </summary>
    public static string KeyToString(this JsonObject o, string key, bool logErrorFail = false)
    {
        object value;
        if (o != null && o.TryGetValue(key, out value) && value != null)
        {
            return value.ToString();
        }
        if (logErrorFail)
        {
            Debug.LogError("[JSON OBJECT EXTENSIONS] Key '" + key + "' not found.");
        }
        return null;
    }

    /// <summary>
    /// The value of key as an int; numbers stored as text ("-1") are parsed too. 0 when missing or not a number.
    /// </summary>
    public static int KeyToInt(this JsonObject o, string key, bool logErrorFail = false)
    {
        string value = KeyToString(o, key, logErrorFail);
        double result;
        if (value != null && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
        {
            return (int)result;
        }
        if (logErrorFail)
        {
            Debug.LogError("[JSON OBJECT EXTENSIONS] Key '" + key + "' is not a number.");
        }
        return 0;
    }
}
