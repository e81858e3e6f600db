using System.Collections.Generic;

/// <summary>
/// One rider + bike of the catalogue (catalog "allitem", items of class "bike" or "bike19"), keyed by its ItemId.
/// </summary>
public class BikeData
{
    public static class Championship
    {
        public const championshipCategory _250SX = championshipCategory.c250x;
    }

    public static Dictionary<string, BikeData> objectList = new Dictionary<string, BikeData>();

    /// <summary>
    /// Bike ids and "bikeId-skin" ids got during this session, for the "new" badges.
    /// </summary>
    public static List<string> newBikes = new List<string>();
    public static List<string> newSkin = new List<string>();

    public string ID;
    public string DisplayName;
    public string itemClass;
    public string name;
    public string surname;
    public string number;
    public bikeManufacturer manufacturer;
    public string manufacturerName;
    public string model;
    public string modelName;
    public championshipCategory championship;
    public championshipRegion championship_region;
    public int variations;
    public string playstore;
}
