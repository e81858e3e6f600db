using System.Collections.Generic;

/// <summary>
/// Drop odds of one bike in a crate. allBikecrates: crate dt_id -> bike id -> odds.
/// </summary>
public class CratePerc
{
    public static Dictionary<string, Dictionary<string, CratePerc>> allBikecrates = new Dictionary<string, Dictionary<string, CratePerc>>();

    public string bikeId;
    public float perc;
}
