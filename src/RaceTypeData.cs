using System.Collections.Generic;

/// <summary>
/// Career race types keyed by id_race_type; name is a loc key.
/// </summary>
public class RaceTypeData
{
    public static Dictionary<int, RaceTypeData> objectList = new Dictionary<int, RaceTypeData>();

    public int id;
    public string name;
}
