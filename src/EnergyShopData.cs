using System.Collections.Generic;

/// <summary>
/// Energy packs keyed by id; direct_buy is a (int)BuyType.
/// </summary>
public class EnergyShopData
{
    public static Dictionary<string, EnergyShopData> objectList = new Dictionary<string, EnergyShopData>();

    public string id;
    public int direct_buy;
    public int price;
    public CurrencyType price_type;
    public int quantity;
    public int vip_points;
    public string icon;
    public string text;
    public string storegoogle;
}
