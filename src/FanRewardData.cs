using System.Collections.Generic;

/// <summary>
/// Fans challenge rewards keyed by id.
/// </summary>
public class FanRewardData
{
    public static Dictionary<string, FanRewardData> objectList = new Dictionary<string, FanRewardData>();

    public string id;
    public string name;
    public int rew;
    public CurrencyType rewType;
}
