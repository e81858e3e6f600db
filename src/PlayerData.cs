/*
 * Keeps the player's local copy of currencies, level, XP, owned bikes and equipped bike in one
 * object reached through the static Instance, which the constructor sets. Inventory results from
 * PlayFab overwrite the balances, rebuild the owned bikes and raise onUpdateMoney. Spending and
 * granting change the local balance first and forward the same amount to DataManager. XP gains
 * loop through the level table until the remainder falls below the next threshold. InventoryReady
 * and BikeStatsUpdate are static flags that callers can poll while requests run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Esta clase es la que manejara la informacion del player en el juego es como una copia local temporal de la info del usuario
/// cuando uno vuelve a entrar en el juego, los valores de esta clase son inicializados en un orden para que no ocurra
/// nada que no esperamos luego la informacion es enviada a DataManager para inicializar todos los valores score y carear data
/// </summary>
public class PlayerData
{

    public static PlayerData Instance;

    public DateTime createdDate = DateTime.MinValue;
    public string playerId;
    public string ProfileImageUrl = string.Empty;
    public Sprite profileImage;
    public List<int> RacesWon = new List<int>();
    public string email = string.Empty;
    public string name = string.Empty;
    public string credits = string.Empty;

    //Monedas
    public int curr1;
    public int curr2;
    public int curr3;
    public int en;
    public int sw;
    public int sp;

    /// <summary>
    /// Returns the local balance for the type, or 0 for any type not listed. It reads Instance, so
    /// a PlayerData must have been constructed first.
    /// </summary>
    public static int OwnedMoney(CurrencyType currencyType)
    {
        switch (currencyType)
        {
            default:
                return 0;
            case CurrencyType.C1:
                return Instance.curr1;
            case CurrencyType.C2:
                return Instance.curr2;
            case CurrencyType.C3:
                return Instance.curr3;
            case CurrencyType.EN:
                return Instance.en;
            case CurrencyType.SW:
                return Instance.sw;
            case CurrencyType.SP:
                return Instance.sp;
        }
    }

    /// <summary>
    /// True when the local balance covers the amount; for example, 50 owned and 50 asked gives
    /// true.
    /// </summary>
    public static bool HasMoney(CurrencyType currencyType, int quantity)
    {
        return OwnedMoney(currencyType) >= quantity;
    }

    /// <summary>
    /// Overwrites the local balance only, without calling DataManager; types outside the six listed
    /// are ignored.
    /// </summary>
    public static void UpdateLocalCurrency(CurrencyType currencyType, int quantity)
    {
        switch (currencyType)
        {
            case CurrencyType.C1:
                Instance.curr1 = quantity;
                break;
            case CurrencyType.C2:
                Instance.curr2 = quantity;
                break;
            case CurrencyType.C3:
                Instance.curr3 = quantity;
                break;
            case CurrencyType.EN:
                Instance.en = quantity;
                break;
            case CurrencyType.SW:
                Instance.sw = quantity;
                break;
            case CurrencyType.SP:
                Instance.sp = quantity;
                break;
        }
    }

    //Ability
    public int xpPoint;
    /// <summary>
    /// The setter clamps to the range 1 to LevelMax - 1. With LevelMax 50, 60 becomes 49 and 0
    /// becomes 1. While LevelMax is still 0, any value ends as 1.
    /// </summary>
    public int level
    {
        get
        {
            return Level;
        }
        set
        {
            Level = value;
            if (Level >= PlayerLevelData.LevelMax)
            {
                Level = PlayerLevelData.LevelMax - 1;
            }
            if(Level <= 0)
            {
                Level = 1;
            }
        }
    }

    //Stats 
    public static int enMax;
    /// <summary>
    /// Static, so they keep the last values received. They keep their old values when an inventory
    /// result has no EN recharge entry.
    /// </summary>
    public static float enTimer;

    public string equippedBike = "m_00";

    public int equippedSkin = -1;

    public List<UpgradeCards> PlayerUpgrades = new List<UpgradeCards>();
    public Dictionary<string, POwnedBikes> PlayerBikes = new Dictionary<string, POwnedBikes>();
    public List<string> Player = new List<string>();

    /// <summary>
    /// Backing field for level; it is only written through the property, so the clamp always
    /// applies.
    /// </summary>
    private int Level = 1;

    public static Action onUpdateMoney;

    public VipData vipPlayerData;

    /// <summary>
    /// Goes through the level property so the clamp runs, then becomes Instance; a later
    /// construction replaces it.
    /// </summary>
    public PlayerData()
    {
        level = 1;

        Instance = this;
    }

    /// <summary>
    /// Checks the local balance, and only when it covers the amount deducts it locally and calls
    /// DataManager.subtractCurrency with the same amount. With too little, or with a type not
    /// listed, nothing changes and false is returned. For example, 30 owned and 40 asked returns
    /// false.
    /// </summary>
    public static bool useMoney(int ammount, CurrencyType _curr, string itemType = "none", string itemId = "")
    {
        switch (_curr)
        {
            case CurrencyType.C1:
                if (Instance.curr1 >= ammount)
                {
                    Instance.curr1 = Instance.curr1 - ammount;
                    DataManager.Instance.subtractCurrency(_curr, ammount);
                    return true;
                }
                else

                    return false;
            case CurrencyType.C2:
                if (Instance.curr2 >= ammount)
                {
                    Instance.curr2 = Instance.curr2 - ammount;
                    DataManager.Instance.subtractCurrency(_curr, ammount);
                    return true;
                }
                else
                    return false;
            case CurrencyType.C3:
                if (Instance.curr3 >= ammount)
                {
                    Instance.curr3 = Instance.curr3 - ammount;
                    DataManager.Instance.subtractCurrency(_curr, ammount);
                    return true;
                }
                else
                    return false;
            case CurrencyType.EN:
                if (Instance.en >= ammount)
                {
                    Instance.en = Instance.en - ammount;
                    DataManager.Instance.subtractCurrency(_curr, ammount);
                    return true;
                }
                else
                    return false;
            case CurrencyType.SW:
                if (Instance.sw >= ammount)
                {
                    Instance.sw = Instance.sw - ammount;
                    DataManager.Instance.subtractCurrency(_curr, ammount);
                    return true;
                }
                else
                    return false;
            case CurrencyType.SP:
                if (Instance.sp >= ammount)
                {
                    Instance.sp = Instance.sp - ammount;
                    DataManager.Instance.subtractCurrency(_curr, ammount);
                    return true;
                }
                else
                    return false;
        }
        return false;
    }



    /// <summary>
    /// Only C1 and C2 change the local balance here. DataManager.addCurrency is called for every
    /// type, with no check on the amount.
    /// </summary>
    public static void addMoney(int ammount, CurrencyType _curr, string itemType = "none", string itemId = "")
    {
        switch (_curr)
        {
            case CurrencyType.C1:
                Instance.curr1 = Instance.curr1 + ammount;
                break;
            case CurrencyType.C2:
                Instance.curr2 = Instance.curr2 + ammount;
                break;
        }
        DataManager.Instance.addCurrency(_curr, ammount);
    }

    public static void updateMoney()
    {
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), OnGetUserInventoryRequest, OnPlayFabInventoryError);
    }

    /// <summary>
    /// Clears InventoryReady before the request so callers can wait for OnGetUserInventoryRequest
    /// to set it again. updateMoney makes the same request without clearing it.
    /// </summary>
    public static void updateInventory()
    {
        InventoryReady = false;
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), OnGetUserInventoryRequest, OnPlayFabInventoryError);
    }

    /// <summary>
    /// Currencies are applied before the lists are rebuilt, so onUpdateMoney runs while PlayerBikes
    /// still holds the previous inventory.
    /// </summary>
    public static void OnGetUserInventoryRequest(GetUserInventoryResult result)
    {
        //modificacion de actualizacion de dinero para ser usado por la nueva UI
        UpdateCurrency(result.VirtualCurrency);
        // The energy's recharge (max and seconds to the next unit) for the top bar.
        if (result.VirtualCurrencyRechargeTimes != null && result.VirtualCurrencyRechargeTimes.ContainsKey("EN"))
        {
            enMax = result.VirtualCurrencyRechargeTimes["EN"].RechargeMax;
            enTimer = result.VirtualCurrencyRechargeTimes["EN"].SecondsToRecharge;
        }

        // Upgrades are reset to empty and are not refilled from the inventory in this handler.
        Instance.PlayerUpgrades = new List<UpgradeCards>();

        /*Bikes*/
        Instance.PlayerBikes = new Dictionary<string, POwnedBikes>();

        // Keeps items whose ItemClass is bike or bike19, keyed by ItemId. Two items with the same
        // ItemId would make Dictionary.Add throw before InventoryReady is set.
        for (int i = 0; i < result.Inventory.Count; i++)
        {

            if (result.Inventory[i].ItemClass == "bike" || result.Inventory[i].ItemClass == "bike19")
            {
                POwnedBikes playerBike = new POwnedBikes();

                playerBike.id = result.Inventory[i].ItemId;
                playerBike.instanceItemId = result.Inventory[i].ItemInstanceId;

                Instance.PlayerBikes.Add(playerBike.id, playerBike);
            }
        }

        InventoryReady = true;
    }

    public static bool InventoryReady = false;
    public static bool BikeStatsUpdate = false;

    public static Dictionary<string, int> StatsPlayfab = new Dictionary<string, int>();

    /// <summary>
    /// BikeStatsUpdate is cleared first and set again only when the playerBikeXp key is present.
    /// The skin key is parsed on its own, and the callback runs after both on success.
    /// PlayFabErrorHandler does nothing, so on error the callback never runs and the flag stays
    /// false.
    /// </summary>
    public static void updateBikeStats(Action callback = null)
    {
        BikeStatsUpdate = false;

        List<string> keys = new List<string>();
        keys.Add("playerBikeXp");
        keys.Add("skin");
        GetUserDataRequest request = new GetUserDataRequest()
        {
            PlayFabId = PlayfabManager.Instance.PlayFabId,
            Keys = keys
        };

        Debug.Log("[PLAYER DATA] Getting bike stats...");
        PlayFabClientAPI.GetUserData(request, result =>
        {
            if (result.Data.ContainsKey("playerBikeXp"))
            {
                List<PlayerBikeXpData> data = JsonObjectExtensions.DeserializeObject<List<PlayerBikeXpData>>(result.Data["playerBikeXp"].Value);
                DataManager.Instance.parsePlayerBikeXP(data);
                BikeStatsUpdate = true;
                Debug.Log("[PLAYER DATA] Bike stats updated.");
            }
            if (result.Data.ContainsKey("skin"))
            {
                List<string> data = JsonObjectExtensions.DeserializeObject<List<string>>(result.Data["skin"].Value);
                DataManager.parseSkin(data);
                Debug.Log("[PLAYER DATA] Bike skins updated.");
            }

            if (callback != null)
            {
                callback();
            }
        },
            PlayFabErrorHandler
        );
    }

    /// <summary>
    /// The coin effects compare incoming values with the old local ones, so they must run before
    /// the copies below. Each burst is the gain clamped to 0..30: 100 to 220 drops 30 coins, and
    /// 100 to 105 drops 5. They run only while BarraManager.instance exists.
    /// </summary>
    public static void UpdateCurrency(Dictionary<string, int> currencies)
    {
        if (BarraManager.instance != null && Instance.curr1 < currencies["C1"])
        {
            FxManager.DropCoinsC1(Mathf.Clamp(currencies["C1"] - Instance.curr1, 0, 30));
        }
        if (BarraManager.instance != null && Instance.curr2 < currencies["C2"])
        {
            FxManager.DropCoinsC2(Mathf.Clamp(currencies["C2"] - Instance.curr2, 0, 30));
        }
        if (BarraManager.instance != null && Instance.curr3 < currencies["C3"])
        {
            FxManager.DropCoinsC3(Mathf.Clamp(currencies["C3"] - Instance.curr3, 0, 30));
        }
        if (BarraManager.instance != null && Instance.en < currencies["EN"])
        {
            FxManager.DropCoinsEN(Mathf.Clamp(currencies["EN"] - Instance.en, 0, 30));
        }

        // Keys missing from the dictionary leave that local balance as it was.
        if (currencies.ContainsKey(CurrencyType.C1.ToString()))
        {
            Instance.curr1 = currencies[CurrencyType.C1.ToString()];
        }

        if (currencies.ContainsKey(CurrencyType.C2.ToString()))
        {
            Instance.curr2 = currencies[CurrencyType.C2.ToString()];
        }

        if (currencies.ContainsKey(CurrencyType.C3.ToString()))
        {
            Instance.curr3 = currencies[CurrencyType.C3.ToString()];
        }

        if (currencies.ContainsKey(CurrencyType.EN.ToString()))
        {
            Instance.en = currencies[CurrencyType.EN.ToString()];
        }

        if (currencies.ContainsKey(CurrencyType.SW.ToString()))
        {
            Instance.sw = currencies[CurrencyType.SW.ToString()];
        }

        if (currencies.ContainsKey(CurrencyType.SP.ToString()))
        {
            Instance.sp = currencies[CurrencyType.SP.ToString()];
        }

        // Raised after every balance is written, so listeners read the new values.
        onUpdateMoney?.Invoke();
    }

    public static void OnPlayFabInventoryError(PlayFabError error)
    {
        Debug.Log("ERROR");
    }

    public static void SaveEquippedBike()
    {
        PlayfabManager.Instance.savePlayerData("equip", Instance.EquippedBikeJson);
    }

    /// <summary>
    /// Appends the skin only for values from 0 to variations - 1 of the equipped bike. For example,
    /// m_00 with skin 2 and 3 variations gives m_00-2, while skin -1 gives m_00 and skips the
    /// BikeData lookup.
    /// </summary>
    public string EquippedBikeId
    {
        get
        {
            if (equippedSkin > -1 && equippedSkin < BikeData.objectList[equippedBike].variations)
                return equippedBike + "-" + equippedSkin;
            else
                return equippedBike;
        }
    }

    public string EquippedBikeJson
    {
        get
        {
            // Built by string concatenation from Instance, not this object, with the skin quoted
            // as text, e.g. {"bike":"m_00","skin":"-1"}. SaveEquippedBike stores it under the
            // equip key.
            return "{\"bike\":\"" + Instance.equippedBike + "\",\"skin\":\"" + Instance.equippedSkin + "\"}";
        }
    }

    public bool addXP(int ammount)
    {
        bool leveledUp = false;
        Instance.xpPoint += ammount;

        // Subtracts the threshold and raises the level until the remainder is below the next
        // threshold. For example, at level 3 needing 100 with 80 XP, adding 50 leaves 30 XP at
        // level 4 if level 4 needs more than 30.
        while (Instance.xpPoint >= XpForLEvelUp())
        {
            Instance.xpPoint = Instance.xpPoint - XpForLEvelUp();
            Instance.level = Instance.level + 1;
            leveledUp = true;
        }

        // Runs whether or not a level was gained.
        DataManager.Instance.updatePlayerStats();
        return leveledUp;
    }

    /// <summary>
    /// The threshold is looked up by DataManager.Instance.playerData.level, not by this object's
    /// level, and that level must be a key of PlayerLevelData.objectList.
    /// </summary>
    public static int XpForLEvelUp()
    {
        return PlayerLevelData.objectList[DataManager.Instance.playerData.level].XP_Required;
    }

    public static int XpForLEvelUp(int level)
    {
        return PlayerLevelData.objectList[level].XP_Required;
    }

    public static int XpGained(int stato)
    {
        return 0;
    }

    /// <summary>
    /// x is the coin reward and y the bucks reward for the current level of
    /// DataManager.Instance.playerData.
    /// </summary>
    public static Vector2 LevelUpReward()
    {
        Vector2 reward = new Vector2();

        reward.x = PlayerLevelData.objectList[DataManager.Instance.playerData.level].Reward_Coins;
        reward.y = PlayerLevelData.objectList[DataManager.Instance.playerData.level].Reward_Bucks;

        return reward;
    }

    static void PlayFabErrorHandler(PlayFabError Error)
    {
    }
}
