using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab.Json;

/// <summary>
/// Fills the static data tables from the title data, the catalog and the player's user data, and passes currency,
/// level and XP changes on to the server. PlayfabManager.loadTitleDatas calls the title-data methods by name through
/// SendMessage; each reads its own key (a JSON array of rows, unless said otherwise).
/// </summary>
public class DataManager : MonoBehaviour
{
    public static DataManager Instance;

    /// <summary>
    /// Number of title-data methods: TitleDataLoaded is true once each has run.
    /// </summary>
    public const int TitleDataTables = 24;

    public bool isCatagolLoaded = false;
    public bool isPlayerdataLoaded = false;

    private HashSet<string> tablesLoaded = new HashSet<string>();

    /// <summary>
    /// Counts distinct keys found. A missing key never counts, and loading the same key again does
    /// not count twice. Adding a title-data method means raising TitleDataTables.
    /// </summary>
    public bool TitleDataLoaded { get { return tablesLoaded.Count >= TitleDataTables; } }

    public PlayerData playerData { get { return PlayerData.Instance; } }

    private void Awake()
    {
        // StartManager keeps this across scenes, and a new start scene's copy takes over.
        Instance = this;
    }

    #region Title data
    /// <summary>
    /// The rows stored under key, or null (logged) when the key is missing.
    /// </summary>
    private List<T> Rows<T>(Dictionary<string, string> data, string key)
    {
        string json = Json(data, key);
        // Null only when the key is missing. Bad JSON throws from the deserializer instead.
        return json == null ? null : json.DeserializeObject<List<T>>();
    }

    private string Json(Dictionary<string, string> data, string key)
    {
        string json;
        if (data == null || !data.TryGetValue(key, out json) || string.IsNullOrEmpty(json))
        {
            Debug.LogError("[DATA MANAGER] Title data '" + key + "' not found.");
            return null;
        }
        // The key counts as loaded as soon as its text is found, before parsing. A table whose
        // rows fail to parse still counts.
        tablesLoaded.Add(key);
        Debug.Log("[DATA MANAGER] Title data '" + key + "' loaded.");
        return json;
    }

    public void parseBikeStatsLevel(Dictionary<string, string> data)
    {
        var rows = Rows<BikeStatsLevel>(data, "BikeStatsLevel");
        // Each table is replaced whole, not merged. Duplicate keys make ToDictionary throw, and
        // the previous table then stays.
        if (rows != null) BikeStatsLevel.objectList = rows.ToDictionary(r => r.level);
    }

    public void parseBikeStattsLevel250(Dictionary<string, string> data)
    {
        var rows = Rows<BikeStattsLevel250>(data, "BikeStattsLevel250");
        if (rows != null) BikeStattsLevel250.objectList = rows.ToDictionary(r => r.level);
    }

    public void parseBikeStattsLevel450(Dictionary<string, string> data)
    {
        var rows = Rows<BikeStattsLevel450>(data, "BikeStattsLevel450");
        if (rows != null) BikeStattsLevel450.objectList = rows.ToDictionary(r => r.level);
    }

    /// <summary>
    /// One object {field name: value} for the static fields of BaseManufacturersBikeStats.
    /// </summary>
    public void parseBaseManufacturersBikeStats(Dictionary<string, string> data)
    {
        string json = Json(data, "BaseManufacturersBikeStats");
        if (json == null) return;
        foreach (var stat in json.DeserializeObject<Dictionary<string, float>>())
        {
            // Keys that name no field are ignored.
            var field = typeof(BaseManufacturersBikeStats).GetField(stat.Key);
            if (field != null) field.SetValue(null, stat.Value);
        }
    }

    public void parseSinglePlayerRaces(Dictionary<string, string> data)
    {
        var rows = Rows<SinglePlayerRacesData>(data, "SinglePlayerRaces");
        if (rows != null) SinglePlayerRacesData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseRaceTypes(Dictionary<string, string> data)
    {
        var rows = Rows<RaceTypeData>(data, "RaceTypes");
        if (rows != null) RaceTypeData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseCareerChampionships(Dictionary<string, string> data)
    {
        var rows = Rows<CareerChampionshipData>(data, "CareerChampionships");
        if (rows != null) CareerChampionshipData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseCareerCities(Dictionary<string, string> data)
    {
        var rows = Rows<CareerCityData>(data, "CareerCities");
        if (rows != null) CareerCityData.objectList = rows.ToDictionary(r => r.id);
    }

    /// <summary>
    /// Keyed by row order: key 0 is the first tier.
    /// </summary>
    public void parseMultiplayerCategories(Dictionary<string, string> data)
    {
        var rows = Rows<MultiplayerCategoryData>(data, "MultiplayerCategories");
        if (rows == null) return;
        // Tiers follow the array order, so reordering rows in title data changes which tier a key
        // means.
        MultiplayerCategoryData.objectList = new Dictionary<int, MultiplayerCategoryData>();
        for (int i = 0; i < rows.Count; i++)
        {
            MultiplayerCategoryData.objectList[i] = rows[i];
        }
    }

    /// <summary>
    /// LevelMax is one above the highest level, so PlayerData.level stops at the highest level.
    /// </summary>
    public void parsePlayerLevels(Dictionary<string, string> data)
    {
        var rows = Rows<PlayerLevelData>(data, "PlayerLevels");
        if (rows == null) return;
        PlayerLevelData.objectList = rows.ToDictionary(r => r.Level);
        // For example, levels 1..30 give LevelMax 31. An empty array throws here, after objectList
        // was already replaced.
        PlayerLevelData.LevelMax = rows.Max(r => r.Level) + 1;
    }

    public void parseVipBonus(Dictionary<string, string> data)
    {
        var rows = Rows<VipBonusData>(data, "VipBonus");
        if (rows != null) VipBonusData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseCreditShop(Dictionary<string, string> data)
    {
        var rows = Rows<CreditShopData>(data, "CreditShop");
        if (rows != null) CreditShopData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseEnergyShop(Dictionary<string, string> data)
    {
        var rows = Rows<EnergyShopData>(data, "EnergyShop");
        if (rows != null) EnergyShopData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseBikeShop(Dictionary<string, string> data)
    {
        var rows = Rows<BikeShopData>(data, "BikeShop");
        if (rows != null) BikeShopData.objectList = rows.ToDictionary(r => r.dt_id);
    }

    public void parseCards(Dictionary<string, string> data)
    {
        var rows = Rows<CardData>(data, "Cards");
        if (rows != null) CardData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseAds(Dictionary<string, string> data)
    {
        var rows = Rows<AdsData>(data, "Ads");
        if (rows != null) AdsData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseFanRewards(Dictionary<string, string> data)
    {
        var rows = Rows<FanRewardData>(data, "FanRewards");
        if (rows != null) FanRewardData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseLootboxes(Dictionary<string, string> data)
    {
        var rows = Rows<LootboxData>(data, "Lootboxes");
        if (rows != null) LootboxData.objectList = rows.ToDictionary(r => r.id);
    }

    /// <summary>
    /// One object {crate dt_id: [ {bikeId, perc} ]}.
    /// </summary>
    public void parseCratePerc(Dictionary<string, string> data)
    {
        string json = Json(data, "CratePerc");
        if (json == null) return;
        CratePerc.allBikecrates = new Dictionary<string, Dictionary<string, CratePerc>>();
        foreach (var crate in json.DeserializeObject<Dictionary<string, List<CratePerc>>>())
        {
            // All crates are replaced together. A bikeId repeated within one crate throws.
            CratePerc.allBikecrates[crate.Key] = crate.Value.ToDictionary(r => r.bikeId);
        }
    }

    public void parseBundlePacks(Dictionary<string, string> data)
    {
        var rows = Rows<BundlePackData>(data, "BundlePacks");
        if (rows != null) BundlePackData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseBikeSkins(Dictionary<string, string> data)
    {
        var rows = Rows<BikeSkinData>(data, "BikeSkins");
        if (rows != null) BikeSkinData.objectList = rows.ToDictionary(r => r.id);
    }

    public void parseFansChallenges(Dictionary<string, string> data)
    {
        var rows = Rows<FansChallengeData>(data, "FansChallenges");
        if (rows != null) FansChallengeData.objectList = rows.ToDictionary(r => r.challengeId);
    }

    public void parseTimeChallenges(Dictionary<string, string> data)
    {
        var rows = Rows<TimeChallengeData>(data, "TimeChallenges");
        if (rows != null) TimeChallengeData.objectList = rows.ToDictionary(r => r.id);
    }

    /// <summary>
    /// One object {setting name: int} for PlayfabManager.monetization.
    /// </summary>
    public void parseMonetization(Dictionary<string, string> data)
    {
        string json = Json(data, "Monetization");
        if (json != null) PlayfabManager.monetization = json.DeserializeObject<Dictionary<string, int>>();
    }
    #endregion

    #region Catalog and user data
    /// <summary>
    /// A bike of the catalog: the item's id, name and class, the rest from its CustomData.
    /// </summary>
    public void parseBikeData(CatalogItem item)
    {
        // Empty CustomData gives an empty object, so every field below takes its fallback.
        JsonObject custom = string.IsNullOrEmpty(item.CustomData) ? new JsonObject() : item.CustomData.DeserializeObject<JsonObject>();

        BikeData bike = new BikeData();
        bike.ID = item.ItemId;
        bike.DisplayName = item.DisplayName;
        bike.itemClass = item.ItemClass;
        bike.name = custom.KeyToString("name") ?? string.Empty;
        bike.surname = custom.KeyToString("surname") ?? string.Empty;
        // The fallbacks are text: number "0", and playstore the four-letter word "null", not a
        // null reference.
        bike.number = custom.KeyToString("number") ?? "0";
        bike.manufacturer = UtilClass.GetBikeManufacturer(custom.KeyToString("manufacturer"));
        bike.manufacturerName = custom.KeyToString("manufacturerName") ?? bike.manufacturer.ToString();
        bike.model = custom.KeyToString("model") ?? string.Empty;
        bike.modelName = custom.KeyToString("modelName") ?? bike.model;
        bike.championship = UtilClass.GetChampionshipCategory(custom.KeyToString("championship"));
        championshipRegion region;
        // A missing or unknown region, compared case-sensitively, becomes any.
        bike.championship_region = Enum.TryParse(custom.KeyToString("championship_region"), out region) ? region : championshipRegion.any;
        bike.variations = custom.KeyToInt("variations");
        bike.playstore = custom.KeyToString("playstore") ?? "null";

        // Catalog bikes are added to the existing table. A later item with the same ID replaces
        // the earlier one.
        BikeData.objectList[bike.ID] = bike;
    }

    public void parsePlayerBikeXP(List<PlayerBikeXpData> list)
    {
        // The table is rebuilt from this list. For duplicate IDs the last entry wins.
        PlayerBikeXpData.objectList = new Dictionary<string, PlayerBikeXpData>();
        foreach (PlayerBikeXpData bike in list)
        {
            PlayerBikeXpData.objectList[bike.ID] = bike;
        }
    }

    public void parsePlayerRacesWon(List<int> list)
    {
        // Null becomes an empty list, so readers never see null.
        PlayerData.Instance.RacesWon = list ?? new List<int>();
    }

    public void parsePlayerVip(int vipLevel, int vipXP)
    {
        PlayerData.Instance.vipPlayerData = new VipData();
        PlayerData.Instance.vipPlayerData.VipLevel = vipLevel;
        PlayerData.Instance.vipPlayerData.VipXP = vipXP;
    }

    /// <summary>
    /// The owned paints ("bikeId-index"), from user data "skin" as text (empty = none).
    /// </summary>
    public static void parseSkin(string json)
    {
        parseSkin(string.IsNullOrEmpty(json) ? new List<string>() : json.DeserializeObject<List<string>>());
    }

    public static void parseSkin(List<string> list)
    {
        SkinPlayerData.objectList = list ?? new List<string>();
    }

    /// <summary>
    /// The "CheckIn" cloud script answer {"id":..., "LoginStreak":n}; null when it cannot be read.
    /// </summary>
    public DailyBonusParsed parseDailyBonus(string json)
    {
        // Callers must handle null when the answer cannot be read.
        try
        {
            return json.DeserializeObject<DailyBonusParsed>();
        }
        catch (Exception e)
        {
            Debug.LogError("[DATA MANAGER] CheckIn answer not readable: " + json + "\n" + e.Message);
            return null;
        }
    }
    #endregion

    #region To the server
    public void subtractCurrency(CurrencyType type, int ammount)
    {
        // The server gets the enum member's name as currency code, so renaming a member changes
        // the code sent.
        PlayfabManager.Instance.subtractCurrency(type.ToString(), ammount);
    }

    public void addCurrency(CurrencyType type, int ammount)
    {
        PlayfabManager.Instance.addCurrency(type.ToString(), ammount);
    }

    /// <summary>
    /// Saves the player's level and XP to user data "playerlevel" and "xp".
    /// </summary>
    public void updatePlayerStats()
    {
        // Both values are sent as decimal text under these keys.
        PlayfabManager.Instance.savePlayerData(new Dictionary<string, string>
        {
            { "playerlevel", playerData.level.ToString() },
            { "xp", playerData.xpPoint.ToString() }
        });
    }
    #endregion
}
