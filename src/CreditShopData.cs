using System.Collections.Generic;

/// <summary>
/// C1/C2 packs sold for real money (store_google = SKU), keyed by id.
/// </summary>
public class CreditShopData
{
    public static Dictionary<string, CreditShopData> objectList = new Dictionary<string, CreditShopData>();

    public string id;
    public CurrencyType currency_type;
    public string store_google = string.Empty;
    public string icon;
    public int quantity;
    public int vip_points;
    public int discount_discount;
}
