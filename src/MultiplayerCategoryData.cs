using System.Collections.Generic;

/// <summary>
/// Multiplayer tiers keyed 0..Count-1; key 0 is also the tier of the post-tutorial dummy race.
/// </summary>
public class MultiplayerCategoryData
{
    public static Dictionary<int, MultiplayerCategoryData> objectList = new Dictionary<int, MultiplayerCategoryData>();

    public int id;
    public int bet;
    public CurrencyType betCurType;
    public int reward;
    public CurrencyType rewCurType;
    public int rew_tk;
    public int rew_ltk;
    public int playerlvl;
    public int[] trackIds;
    public string category;
    public string icon;
    public string title;
}
