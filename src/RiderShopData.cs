/// <summary>
/// Rider crate offer.
/// </summary>
public class RiderShopData
{
    public string id;
    public string icon;
    public string name;
    public string bike;
    public int bike_lv;
    public int vip_points;
}
