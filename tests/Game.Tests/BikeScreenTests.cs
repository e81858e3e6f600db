using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using Xunit;

/// <summary>The bike screen (MainMenu, PaddockHandler.GotoBike).</summary>
public class BikeScreenTests : GameTest
{
    /// <summary>
    /// Looked up again on every use, so it still resolves after Restart.
    /// </summary>
    BikeMenuHandler Bike { get { return Find<BikeMenuHandler>(); } }

    string Show() { return Tap("show BikeMenuHandler"); }

    /// <summary>The bike screen is closed and off the navigation stack (the paddock may push the bundle offer on top).</summary>
    void Left()
    {
        Assert.False(Bike.gameObject.activeInHierarchy);
        Assert.DoesNotContain(navPosition.bike, NavigationController.Instance.ListaDiNavigazione);
    }

    static JObject Xp(string bike)
    {
        // Null when the bike has no xp row, which is how an unowned bike shows up.
        return JArray.Parse(PlayFabServer.GetData(Me, "playerBikeXp")).OfType<JObject>().FirstOrDefault(b => (string)b["ID"] == bike);
    }

    /// <summary>A guest whose server state a test sets through the server stand-in's host hooks, then a second start.</summary>
    void Guest(Action<JObject> arrange)
    {
        LoginAsGuest();
        arrange(Me);
        // Saved before the restart, so the second start loads the arranged state and not what the
        // first login read.
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();
        Tap("PaddockHandler.GotoBike");
    }

    /// <summary>Sets the server's C1 balance (host hook) and lets the game read the wallet again.</summary>
    void Coins(int c1)
    {
        // AddCurrency takes a change, not a total: a balance of 250 gets +750 to reach 1000, and a
        // higher balance gets a negative change.
        PlayFabServer.AddCurrency(Me, "C1", c1 - PlayFabServer.Balance(Me, "C1"));
        Tap("PlayerData.updateMoney");
    }

    static void SetXp(JObject acc, string rows) { PlayFabServer.SetData(acc, "playerBikeXp", rows); }

    static string Row(string id, int lvl, int stats, long end = 0)
    {
        // One level for all three stats. An end of 0 means no timed level-up is running.
        // Row("m_00", 1, 3) is a level-1 bike with every stat at 3.
        return "{\"ID\":\"" + id + "\",\"bike_lvl\":" + lvl + ",\"spd_lvl\":" + stats + ",\"acc_lvl\":" + stats + ",\"grp_lvl\":" + stats + ",\"upgradeEnd\":" + end + "}";
    }

    [Fact]
    public void ListHoldsEveryCategoryAndPickingABikeShowsItsRows()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoBike");
        Tap("BikeMenuHandler.ListSelect 2");
        string show = Show();
        // Six headers (450 and 250 of Stock, Legacy, Championship), each followed by a bike.
        var rows = show.Split('\n').Where(l => l.Contains("BikeListHolder/tupla/Text") || l.Contains("BikeListHolder/bike/Name")).ToList();
        // 6 headers plus 15 bikes.
        Assert.Equal(21, rows.Count);
        Assert.Equal(6, rows.Count(l => l.Contains("tupla")));
        // rows[i + 1] is out of range if a header comes last, so the last row must be a bike.
        Assert.All(rows.Select((l, i) => i).Where(i => rows[i].Contains("tupla")), i => Assert.Contains("bike/Name", rows[i + 1]));
        Assert.All(Bike.BikeListHolder.transform.Cast<Transform>(), row => Assert.Equal(Quaternion.identity, row.localRotation));
        Assert.Contains("RiderName: \"Marco Rossi\"", show);
        // The current level is coloured and the level cap is 3; the first speed level costs 100.
        Assert.Contains("spd_lvl: \"<color=#d9f902ff>0</color> / 3\"", show);
        Assert.Contains("upgSpd/oneTxtPrice: \"100\"", show);
        Assert.Contains("[off] BuyBikeBtn", show);

        ClickText("Chris Lane");
        show = Show();
        Assert.Contains("RiderName: \"Chris Lane\"", show);
        Assert.Contains("BikeModel: \"250 SX-F\"", show);
        // An unowned bike shows no stat levels.
        Assert.Contains("spd_lvl: \"\"", show);
        Assert.Contains("[on ] BuyBikeBtn", show);
        Assert.Contains("[off] EcquipBikeBtn", show);
        Assert.EndsWith("KTM", Bike.Manufacturer.sprite.name);
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void EquipAnOwnedBikeIsSavedAndShownInTheBarAndPaddock()
    {
        Guest(acc => { PlayFabServer.GrantItem(acc, "m_02"); SetXp(acc, "[" + Row("m_00", 1, 0) + "," + Row("m_02", 3, 0) + "]"); });
        ClickText("Ryan Clark");
        Assert.Contains("[on ] EcquipBikeBtn", Show());
        Tap("BikeMenuHandler.EcquipBikeClick");
        Left();
        Assert.Equal("m_02", Find<LoadPlayerMenuBike>().bikeBuilder.Rider.bike.name);
        // Spaces are stripped so the JSON layout does not matter. Skin "-1" is the base paint.
        Assert.Equal("{\"bike\":\"m_02\",\"skin\":\"-1\"}", PlayFabServer.GetData(Me, "equip").Replace(" ", ""));

        // A fresh start must show the equipped bike and its level from the server data alone.
        Restart();
        LoginAsGuest();
        Assert.Contains("lbl_bikeLevel: \"3\"", Tap("show BarraManager"));
        Assert.Equal("m_02", Find<LoadPlayerMenuBike>().bikeBuilder.Rider.bike.name);
    }

    [Fact]
    public void OnlyOwnedPaintsCanBeEquipped()
    {
        Guest(acc => PlayFabServer.SetData(acc, "skin", "[\"m_00-1\"]"));
        Tap("BikeMenuHandler.MenuSkinOpen");
        var rows = Bike.skinPrefabsList;
        // The base paint plus the two paints of m_00.
        Assert.Equal(3, rows.Count);
        Assert.True(rows[0].goCanc.gameObject.activeSelf);   // the base paint
        Assert.True(rows[1].goLock.gameObject.activeSelf);   // m_00-0 not owned
        Assert.False(rows[2].goLock.gameObject.activeSelf);  // m_00-1 owned

        Tap("BikeMenuHandler.BtnSkinUp");
        // selectedSkin is the row index minus one: row 1 (m_00-0, locked) is 0, row 2 is 1, and
        // the base paint is -1 as stored in equip.
        Assert.Equal(0, Bike.selectedSkin);
        Assert.Contains("[off] EcquipBikeBtn", Show());

        Bike.skinPrefabsList[2].Select();
        Assert.Equal(1, Bike.selectedSkin);
        Assert.Contains("[on ] EcquipBikeBtn", Show());
        Tap("BikeMenuHandler.MenuSkinClose");
        Tap("BikeMenuHandler.EcquipBikeClick");
        Assert.Equal("{\"bike\":\"m_00\",\"skin\":\"1\"}", PlayFabServer.GetData(Me, "equip").Replace(" ", ""));
    }

    [Fact]
    public void UpgradeOneStatWithCoins()
    {
        LoginAsGuest();
        Coins(1000);
        Tap("PaddockHandler.GotoBike");
        // Index 0 is speed and 1 is acceleration. The first level costs 100, so 1000 becomes 900.
        Tap("BikeMenuHandler.LevelUpStatsClick 0");
        Assert.Equal(1, (int)Xp("m_00")["spd_lvl"]);
        Assert.Equal(900, PlayFabServer.Balance(Me, "C1"));
        Assert.Equal(900, PlayerData.Instance.curr1);
        Assert.Contains("spd_lvl: \"<color=#d9f902ff>1</color> / 3\"", Show());
    }

    [Fact]
    public void UpgradeAStatToItsCapThenTheCapPopupAndNotEnoughMoney()
    {
        LoginAsGuest();
        Coins(1000);
        Tap("PaddockHandler.GotoBike");
        // Levels cost 100, 200 and 300, so going from 0 to the cap of 3 costs 600 and leaves 400.
        Tap("BikeMenuHandler.LevelUpStatsMaxClick 1");
        Assert.Equal(3, (int)Xp("m_00")["acc_lvl"]);
        Assert.Equal(400, PlayFabServer.Balance(Me, "C1"));
        Assert.Contains("acc_lvl: \"<color=#d9f902ff>3</color> / 3\"", Show());

        Tap("BikeMenuHandler.LevelUpStatsClick 1");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_max_level_title"), Tap("show PopUpHandler"));
        Tap("PopUpHandler.Btn1Click");

        Tap("BikeMenuHandler.LevelUpStatsMaxClick 0");   // as far as 400 C1 goes: levels 0 and 1
        Assert.Equal(2, (int)Xp("m_00")["spd_lvl"]);
        Assert.Equal(100, PlayFabServer.Balance(Me, "C1"));
        Tap("BikeMenuHandler.LevelUpStatsClick 0");      // 300 C1 needed
        string popup = Tap("show PopUpHandler");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_no_C1_title"), popup);
        // The shortfall: 100 owned minus the 300 needed.
        Assert.Contains(" -200\"", popup);
        Assert.Equal(2, (int)Xp("m_00")["spd_lvl"]);
    }

    [Fact]
    public void LevelUpTheBikeWithTokens()
    {
        // All three stats at the level-1 cap; 4 C3 is less than the level-up cost (5).
        Guest(acc => { SetXp(acc, "[" + Row("m_00", 1, 3) + "]"); PlayFabServer.AddCurrency(acc, "C3", 4 - PlayFabServer.Balance(acc, "C3")); });
        string show = Show();
        Assert.Contains("[on ] LevelUpdateBikeBtn", show);
        Assert.Contains("lbl_Token: \"5\"", show);
        Tap("BikeMenuHandler.BikeLevelUpClick");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_no_C3_title"), Tap("show PopUpHandler"));
        Tap("PopUpHandler.Btn1Click");
        Assert.Equal(1, (int)Xp("m_00")["bike_lvl"]);

        // 4 + 6 = 10 C3. The level-up takes 5, which leaves 5.
        PlayFabServer.AddCurrency(Me, "C3", 6);
        Tap("PlayerData.updateMoney");
        Tap("BikeMenuHandler.BikeLevelUpClick");
        Assert.Equal(2, (int)Xp("m_00")["bike_lvl"]);
        Assert.Equal(5, PlayFabServer.Balance(Me, "C3"));
        Assert.Equal(5, PlayerData.Instance.curr3);
        show = Show();
        Assert.Contains("BikeLevel: \"2\"", show);
        Assert.Contains("[on ] upgradingBikeBtn", show);   // the timed level-up runs

        // Tapped again while it runs: the server refuses, the error popup shows and the tokens stay.
        PlayFabServer.AddCurrency(Me, "C3", 10);
        Tap("PlayerData.updateMoney");
        Tap("BikeMenuHandler.BikeLevelUpClick");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_errcrate_title"), Tap("show PopUpHandler"));
        // 5 + 10 with nothing taken.
        Assert.Equal(15, PlayFabServer.Balance(Me, "C3"));
    }

    [Fact]
    public void FinishATimedLevelUpNowWithBucks()
    {
        // Level 2 ends in 100 started minutes: 100 C2 (1 a minute), more than the 50 owned.
        long end = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5970;
        Guest(acc => { SetXp(acc, "[" + Row("m_00", 2, 0, end) + "]"); PlayFabServer.AddCurrency(acc, "C2", 50 - PlayFabServer.Balance(acc, "C2")); });
        string show = Show();
        Assert.Contains("[on ] upgradingBikeBtn", show);
        Assert.Contains("upgradingCostText: \"100\"", show);
        Tap("BikeMenuHandler.UpgradeBikeClick");
        string popup = Tap("show PopUpHandler");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_no_C2_title"), popup);
        // 50 owned minus the 100 needed.
        Assert.Contains(" -50\"", popup);
        Tap("PopUpHandler.Btn1Click");
        // A refused finish leaves the end time as it was.
        Assert.Equal(end, (long)Xp("m_00")["upgradeEnd"]);

        PlayFabServer.AddCurrency(Me, "C2", 100);
        Tap("PlayerData.updateMoney");
        Tap("BikeMenuHandler.UpgradeBikeClick");
        Assert.Equal(0, (long)Xp("m_00")["upgradeEnd"]);
        // 50 + 100 - 100.
        Assert.Equal(50, PlayFabServer.Balance(Me, "C2"));
        show = Show();
        Assert.Contains("BikeLevel: \"2\"", show);
        Assert.Contains("[off] upgradingBikeBtn", show);
    }

    [Fact]
    public void BuyABikeWithRealMoneyOnlyWhenPaid()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoBike");
        ClickText("Chris Lane");
        // The price label of the real-money bike. Without an approved purchase the store reports a
        // failure and nothing is granted.
        ClickText("0.00");
        Assert.True(Logged("[STORE] Failed"));
        Assert.Contains(LocalizedString.GetText("lbl_errcrate_text"), Tap("show PopUpHandler"));
        Tap("PopUpHandler.Btn1Click");
        Assert.Null(PlayFabServer.FindItem(Me, "ItemId", "m_14"));
        Assert.Contains("[on ] BuyBikeBtn", Show());

        // Approves only the next purchase of m_14.
        SA.CrossPlatform.InApp.BillingTestHooks.ApproveNextPurchase("m_14");
        ClickText("0.00");
        Assert.NotNull(PlayFabServer.FindItem(Me, "ItemId", "m_14"));
        Assert.NotNull(Xp("m_14"));
        string show = Show();
        Assert.Contains("[off] BuyBikeBtn", show);
        Assert.Contains("[on ] EcquipBikeBtn", show);
    }

    [Fact]
    public void LeaveTheScreen()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoBike");
        Tap("BikeMenuHandler.MenuUpgradeOpen");
        Tap("BikeMenuHandler.BackClick");                // only closes the paint panel
        Assert.Contains("[on ] statHolder", Show());
        Tap("BikeMenuHandler.BackClick");
        Left();

        Tap("PaddockHandler.GotoBike");
        Tap("BikeMenuHandler.GotoShop");
        Assert.True(Find<StoreHandler>().gameObject.activeInHierarchy);
        Assert.Equal(StoreHandler.StorePage.Coins, StoreHandler.landingPage);

        Tap("PaddockHandler.GotoBike");
        ClickText("Ryan Clark");                              // a crate-only bike
        ClickText(LocalizedString.GetText("lbl_buy_crate"));
        Assert.True(Find<StoreHandler>().gameObject.activeInHierarchy);
    }
}
