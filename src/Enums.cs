/// <summary>
/// Currencies. The names are the PlayFab virtual currency codes; C1..EN are also the slots of FxManager.coins.
/// </summary>
public enum CurrencyType { C1, C2, C3, EN, SW, SP }

public enum RaceType { singleplayer, multiplayer, fans, time }

/// <summary>
/// MainMenu panels: each name is the lower-case key after "_" in the panel's GameObject name.
/// </summary>
public enum navPosition { main, shop, bike, player, multiplayer, fans, time, race, career, careerrace, rewards, dailyquests, bundlepack, spinandwin, crateopen }

public enum LeaderboardType { Top, Player, Friends }

public enum AchievementType { Vinci_X_CityY, Vinci_X_RaceTypeY, Vinci_X_ModeY, Vinci_Xconsecutive_Multi, Sblocca_X_CatBikeY, Raggiungi_Xprestige, Raggiungi_Xlevel_Ybike }

/// <summary>
/// (int) value = EnergyShopData.direct_buy.
/// </summary>
public enum BuyType { InApp, Google, Video }

public enum BikeMenuStatus { ChooseBike, ChooseCard, UpgradeBike }

/// <summary>
/// Values are the server's status ints. Empty slots are NONE, and Unavailable is the same value.
/// </summary>
public enum LootboxStatus { NONE = 0, Locked = 1, Unlocking = 2, Unlocked = 3, Unavailable = NONE }

public enum EndState { result, xp, rewards, fanspoints, doubleup, lootbox }

public enum bikeModel { CRF250, CRF450, FC250, FC450, KX250F, KX450, SX450_FFactoryEdition, KTM250SX_FFactoryEdition, RM_Z450, YZ250F, YZ450F }

public enum bikeManufacturer { Honda, Husqvarna, Kawasaki, KTM, Suzuki, Yamaha }

/// <summary>
/// class_250 is another name of c250x.
/// </summary>
public enum championshipCategory { c250x, c450x, class_250 = c250x }

public enum championshipRegion { all, west, east, any, italian }

public static class Championship
{
    public const championshipCategory C250 = championshipCategory.c250x;
}
