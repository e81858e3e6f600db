using System.Collections.Generic;

/// <summary>
/// 250-class stat values (percent of the bike's base stats) and C1 price per stat level (key, from 0).
/// </summary>
public class BikeStattsLevel250
{
    public static Dictionary<int, BikeStattsLevel250> objectList = new Dictionary<int, BikeStattsLevel250>();

    public int level;
    public float spd;
    public float acc;
    public float grp;
    public int cost;
}
