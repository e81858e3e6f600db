using System.Collections.Generic;

/// <summary>
/// Per bike level (key, from 1): the stat caps of the 250 and 450 classes and the token cost of the next level.
/// </summary>
public class BikeStatsLevel
{
    public static Dictionary<int, BikeStatsLevel> objectList = new Dictionary<int, BikeStatsLevel>();

    public int level;
    public int Max250;
    public int Max450;
    public int cost;
}
