using UnityEngine.UI;

/// <summary>
/// A Text that shows the localized text of a key, or the value itself when it is no key.
/// </summary>
public class UITextLocalized : Text
{
    public string loc_Text
    {
        set { RefreshText(value); }
    }

    public void RefreshText(string keyOrText)
    {
        text = LocalizedString.GetText(keyOrText);
    }
}
