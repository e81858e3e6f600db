using System.Collections.Generic;

/// <summary>
/// Career cities keyed by id.
/// </summary>
public class CareerCityData
{
    public static Dictionary<int, CareerCityData> objectList = new Dictionary<int, CareerCityData>();

    public int id;
    public string name;
    public string icon;
    public string icon2;
}
