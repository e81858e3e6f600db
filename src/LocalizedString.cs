using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;

/// <summary>
/// Texts by key, from the table Resources/Localization/texts ({key: text}). A value that is no key is shown as it is.
/// </summary>
public static class LocalizedString
{
    private static Dictionary<string, string> texts;

    public static string GetText(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }
        if (texts == null)
        {
            TextAsset asset = Resources.Load<TextAsset>("Localization/texts");
            texts = asset != null ? PlayFabSimpleJson.DeserializeObject<Dictionary<string, string>>(asset.text) : new Dictionary<string, string>();
        }
        string text;
        return texts.TryGetValue(key, out text) ? text : key;
    }
}
