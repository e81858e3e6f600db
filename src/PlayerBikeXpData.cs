using System;
using System.Collections.Generic;

/// <summary>
/// Levels of one bike the player owns (user data "playerBikeXp"), keyed by bike id. upgradeEnd is the end of a
/// timed bike-level upgrade in UNIX seconds UTC, 0 when none runs.
/// </summary>
public class PlayerBikeXpData
{
    public static Dictionary<string, PlayerBikeXpData> objectList = new Dictionary<string, PlayerBikeXpData>();

    public string ID;
    public int bike_lvl;
    public int spd_lvl;
    public int acc_lvl;
    public int grp_lvl;
    public long upgradeEnd;

    public bool IsUpgrading { get { return GetTimeToUpgrade() > DateTime.UtcNow; } }

    /// <summary>
    /// UTC end of the running upgrade.
    /// </summary>
    public DateTime GetTimeToUpgrade()
    {
        return DateTimeOffset.FromUnixTimeSeconds(upgradeEnd).UtcDateTime;
    }

    /// <summary>
    /// C2 price to end the upgrade now: 1 for each started minute left.
    /// </summary>
    public int GetPriceToUpgrade()
    {
        return IsUpgrading ? UtilClass.GetPriceOnTimeSteps(GetTimeToUpgrade(), 60, 1) : 0;
    }
}
