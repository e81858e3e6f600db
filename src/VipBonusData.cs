using System.Collections.Generic;

/// <summary>
/// VIP tiers keyed by the VIP level as a string ("1", "2", ...).
/// </summary>
public class VipBonusData
{
    public static Dictionary<string, VipBonusData> objectList = new Dictionary<string, VipBonusData>();

    public string id;
    public string name;
    public string icon;
    public int vip_point_levelup;
    public int bonus_inappsoft;
    public int bonus_inapphard;
    public int bonus_xp;
    public int bonus_vip_point;
    public int bonus_free_coins;
    public int bonus_video;
    public int bonus_energy;
}
