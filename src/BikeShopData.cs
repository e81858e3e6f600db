using System.Collections.Generic;

/// <summary>
/// Bike crates sold in the shop, keyed by dt_id (a CratePerc.allBikecrates key); the price is quantity of currency_type.
/// </summary>
public class BikeShopData
{
    public static Dictionary<string, BikeShopData> objectList = new Dictionary<string, BikeShopData>();

    public string dt_id;
    public string name;
    public string icon;
    public int quantity;
    public CurrencyType currency_type;
}
