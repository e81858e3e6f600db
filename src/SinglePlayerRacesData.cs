using System.Collections.Generic;

/// <summary>
/// Career races, keyed by id (0..Count-1). Also sent whole to the "EndGame" cloud script.
/// </summary>
public class SinglePlayerRacesData
{
    public static Dictionary<int, SinglePlayerRacesData> objectList = new Dictionary<int, SinglePlayerRacesData>();

    public int id;
    public int id_race_type;
    public int id_city;
    public int id_championship;
    public int livello_player;
    public int cost;
    public CurrencyType cost_Type;
    public int price;
    public int price_2;
    public int price_l;
    public CurrencyType price_Type;
    public int rarity_opponentBike;
    public string id_track;
    public string id_opponent;
    public float goal_id;
}
