using System.Collections.Generic;

/// <summary>
/// Career championships keyed by id; citys holds CareerCityData ids.
/// </summary>
public class CareerChampionshipData
{
    public static Dictionary<int, CareerChampionshipData> objectList = new Dictionary<int, CareerChampionshipData>();

    public int id;
    public string name;
    public string icon;
    public List<int> citys = new List<int>();
}
