using System.Collections.Generic;

/// <summary>
/// Upgrade cards keyed by catalog ItemId.
/// </summary>
public class CardData
{
    public static Dictionary<string, CardData> objectList = new Dictionary<string, CardData>();

    public string id;
    public string icon;
}
