using System.Collections.Generic;
using UnityEngine;

public class PlayerLevelData
{
    public int Level;
    public int XP_Required;
    public int Reward_Bucks;
    public int Reward_Coins;
    /// <summary>
    /// PlayerData.level is kept below this value.
    /// </summary>
    static public int LevelMax;//actualizado en el cloud scrypted de load user data

    static public Dictionary<int, PlayerLevelData> objectList;

    public PlayerLevelData()
    {
        Level = 1;
        XP_Required = 0;
        Reward_Bucks = 0;
        Reward_Coins = 0;
    }
}
