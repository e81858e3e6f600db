using System.Collections.Generic;

/// <summary>
/// Rewarded-video rules keyed by id ("Ads_recharge"): sequence videos per frequency seconds.
/// </summary>
public class AdsData
{
    public static Dictionary<string, AdsData> objectList = new Dictionary<string, AdsData>();

    public string id;
    public int sequence;
    public int frequency;
    public CurrencyType currencytype;
}
