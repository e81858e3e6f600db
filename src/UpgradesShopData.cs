/// <summary>
/// Upgrade-card crate offer.
/// </summary>
public class UpgradesShopData
{
    public string dt_id;
    public int quantity;
    public int quantity_card;
    public CurrencyType currency_type;
}
