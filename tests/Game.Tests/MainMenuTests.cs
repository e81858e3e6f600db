using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainMenuTests : GameTest
{
    /// <summary>
    /// Each read looks up the server record of the current playerId, so after Restart or a new
    /// login it follows the new player.
    /// </summary>
    static Newtonsoft.Json.Linq.JObject Account { get { return PlayFabServer.Account(PlayerData.Instance.playerId); } }

    /// <summary>
    /// First throws when no "Panel_" + key object exists; null entries are skipped because Unity
    /// reports destroyed objects as null.
    /// </summary>
    static GameObject Panel(string key) { return EngineHost.AllObjects.First(g => g != null && g.name == "Panel_" + key); }

    /// <summary>
    /// The current panel key as text, compared with lower-case keys such as "main" and "shop".
    /// </summary>
    string Position { get { return NavigationController.Instance.getPosition().ToString(); } }

    [Fact]
    public void PaddockGivesTheDailyRewardThenOffersTheBundleAndShowsTheBike()
    {
        LoginAsGuest();
        var paddock = Find<PaddockHandler>();
        Assert.False(paddock.AdsBtn.activeSelf);   // no video loaded yet on the first entry
        string reward = Tap("show RewardsHandler");
        Assert.Contains("lbl_day: \"Day 1\"", reward);
        Assert.Contains("lbl_reward: \"+100\"", reward);
        // 1100 = the starting 1000 + the Day 1 reward of 100, already on the server before Collect
        // is tapped.
        Assert.Equal(1100, PlayFabServer.Balance(Account, "C1"));
        Assert.True(Logged("Building rider from 'RiderData_m_00' with bike 'm_00'"));
        Assert.Contains("Win multiplayer races to get crates", Tap("show PaddockHandler"));
        Assert.True(paddock.timerBundlePack.activeSelf);

        // Collect comes after the paddock checks because collecting leads on to the bundle offer
        // in the shop.
        Tap("RewardsHandler.CollectClick");
        Assert.Equal(1100, PlayerData.Instance.curr1);
        Assert.Equal("shop", Position);   // the bundle offer, once per start
        Assert.Equal(StoreHandler.StorePage.Bundles, StoreHandler.landingPage);
        // Back leaves the shop for the paddock, where the ad button has turned on by now.
        Tap("MenuNavigationManager.Back");
        Assert.True(paddock.AdsBtn.activeSelf);
        Assert.False(Find<RewardsHandler>().gameObject.activeSelf);
    }

    [Fact]
    public void FreeCoinButtonFollowsTheServerTimerAndSpinAndWinNeedsTickets()
    {
        LoginAsGuest();
        var paddock = Find<PaddockHandler>();
        Assert.True(paddock.btnFree.activeSelf);   // the server answers 0 s left
        // Exactly one server-time request per login.
        Assert.Equal(1, EngineHost.Log.Count(l => l.StartsWith("SERVER TIME")));
        Assert.Same(paddock.btnNotReady, paddock.sprSpinAndWin.sprite);
        Assert.StartsWith("Ends in", paddock.btnTimeChallengeTime.text);

        PlayFabServer.AddCurrency(Account, "SW", 1);   // host hook: a spin ticket
        PlayFabServer.SetInternal(Account, "freecoin", DateTime.UtcNow.AddHours(1).ToString("o"));   // host hook: coins claimed
        // updateMoney re-reads the wallet, so the new ticket turns the spin sprite to ready.
        Tap("PlayerData.updateMoney");
        Assert.Same(paddock.btnReady, paddock.sprSpinAndWin.sprite);

        Restart();
        // A new TimerManager, so the free-coin timer checked below comes only from this login.
        TimerManager.instance = new TimerManager();
        LoginAsGuest();
        Assert.False(Find<PaddockHandler>().btnFree.activeSelf);
        // The claim was set one hour ahead, so 3500–3699 s are accepted, which leaves room for the
        // time spent before the login.
        Assert.Contains(EngineHost.Log, l => Regex.IsMatch(l, "freeCoinTimer ends in 3[56]\\d\\d s"));
    }

    [Fact]
    public void EveryPanelOpensAndGoesBackAndAnUnknownKeyChangesNothing()
    {
        LoginAsGuest();
        // Collecting opens the bundle offer in the shop; BackToMainMenu returns to "main" so that
        // every Goto starts from the paddock.
        Tap("RewardsHandler.CollectClick");
        Tap("MenuNavigationManager.BackToMainMenu");
        foreach (string key in new[] { "Bike", "Player", "Multiplayer", "Fans", "Time", "Race", "Career", "Rewards", "DailyQuests", "SpinAndWin", "BundlePack", "Shop" })
        {
            Tap("PaddockHandler.Goto" + key);
            // Each Goto sets the lower-case key as the position and shows "Panel_" + that key;
            // Back must then return to "main".
            Assert.Equal(key.ToLower(), Position);
            Assert.True(Panel(key.ToLower()).activeSelf);
            Tap("MenuNavigationManager.Back");
            Assert.Equal("main", Position);
        }
        Tap("PaddockHandler.GotoPlayer");
        Tap("MenuNavigationManager.BackToMainMenu");
        Assert.Equal("main", Position);

        // An unknown key is only logged; the position and the paddock stay as they were.
        Tap("MenuNavigationManager.Goto nothing main");
        Assert.True(Logged("Cannot go to 'nothing' panel"));
        Assert.Equal("main", Position);
        Assert.True(Find<PaddockHandler>().gameObject.activeInHierarchy);

        // The loading overlay is switched on and off apart from navigation.
        Tap("MenuNavigationManager.addLoading");
        Assert.True(Panel("loading").activeSelf);
        Tap("MenuNavigationManager.removeLoading");
        Assert.False(Panel("loading").activeSelf);
    }

    [Fact]
    public void TopBarShowsWalletLevelAndEnergyWithItsRefillTimer()
    {
        LoginAsGuest();
        string bar = Tap("show BarraManager");
        Assert.Contains("lbl_Player_Level: \"1\"", bar);
        Assert.Contains("lbl_Energy: \"10/10\"", bar);
        Assert.Contains("[off] EnergyNext", bar);

        // Spending 2 of the 10 energy starts the refill countdown just under ten minutes.
        Assert.Contains("-> True", Tap("PlayerData.useMoney 2 EN"));
        bar = Tap("show BarraManager");
        Assert.Contains("lbl_Energy: \"8/10\"", bar);
        Assert.Contains("lbl_Energy_Next: \"NEXT: 09:5", bar);
        // 900 frames take the countdown down by about half a minute, from 09:5x to 09:2x.
        Tap("frames 900");
        Assert.Contains("NEXT: 09:2", Tap("show BarraManager"));

        // host hook: the recharge started 20 minutes ago on the server, two units are due
        Account["recharge"]["EN"] = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds - 1200;
        // 1200 s have passed, which is two 10-minute units: 8 + 2 = 10, so energy is full and the
        // timer hides.
        Tap("PlayerData.updateMoney");
        bar = Tap("show BarraManager");
        Assert.Contains("lbl_Energy: \"10/10\"", bar);
        Assert.Contains("[off] EnergyNext", bar);
    }

    [Fact]
    public void TopBarShortcutsOpenTheShopTabsAndThePlayerPanel()
    {
        LoginAsGuest();
        // OnStoreClick lands on the Bucks page, the same page as BucksClick.
        foreach (var click in new[] { Tuple.Create("CoinClick", StoreHandler.StorePage.Coins), Tuple.Create("BucksClick", StoreHandler.StorePage.Bucks),
            Tuple.Create("EnergyClick", StoreHandler.StorePage.Energy), Tuple.Create("OnStoreClick", StoreHandler.StorePage.Bucks) })
        {
            Tap("BarraManager." + click.Item1);
            Assert.Equal("shop", Position);
            Assert.Equal(click.Item2, StoreHandler.landingPage);
            Tap("MenuNavigationManager.BackToMainMenu");
        }
        Tap("BarraManager.OnPlayerClick");
        Assert.Equal("player", Position);
    }

    [Fact]
    public void WalletRefreshDropsCoinsAndSpendingNeedsTheMoney()
    {
        LoginAsGuest();
        PlayFabServer.AddCurrency(Account, "C2", 20);   // host hook: bucks given by the server
        PlayFabServer.GrantItem(Account, "m_01");
        // One refresh pulls both the C2 grant and the m_01 item.
        PlayerData.updateInventory();
        EngineHost.RunFrames(3);
        Assert.Equal(30 + 20, FxManager.Singleton.GetComponentsInChildren<FxCoin>().Length);   // C1 +100 (daily reward, at most 30), C2 +20
        // Settling lets the coin effects finish; none may remain afterwards.
        Tap("settle");
        // 70 = the 50 bucks held at the start + the 20 granted.
        Assert.Contains("lbl_Hard_Currency: \"70\"", Tap("show BarraManager"));
        Assert.True(PlayerData.Instance.PlayerBikes.ContainsKey("m_01"));
        Assert.Empty(FxManager.Singleton.GetComponentsInChildren<FxCoin>());

        Assert.Contains("-> True", Tap("PlayerData.useMoney 100 C1"));
        Assert.Equal(1000, PlayerData.Instance.curr1);   // 1000 + the daily reward 100 - 100
        Assert.Equal(1000, PlayFabServer.Balance(Account, "C1"));

        // 71 is one more than the 70 held: the spend is refused and neither the client nor the
        // server balance moves.
        Assert.Contains("-> False", Tap("PlayerData.useMoney 71 C2"));
        Assert.Equal(70, PlayerData.Instance.curr2);
        Assert.Equal(70, PlayFabServer.Balance(Account, "C2"));
    }

    [Fact]
    public void DailyQuestsAndRewardsPanelsShowTheirRows()
    {
        LoginAsGuest();
        Tap("RewardsHandler.CollectClick");
        Tap("PaddockHandler.GotoDailyQuests");
        // New daily quests start at zero progress.
        Assert.Contains("lbl_progress: \"0/", Tap("show DailyQuestManager"));
        Tap("PaddockHandler.GotoRewards");
        Assert.Contains("lbl_day: \"Day 1\"", Tap("show RewardsHandler"));   // today's, just collected
    }

    [Fact]
    public void UpdatePromptShowsOncePerStartWhenTheServerHasANewerVersion()
    {
        LoginAsGuest();
        Assert.False(Logged("Popup 'lbl_update_title'"));   // the server's version is the app's
        // Saved so that the newer version survives Restart.
        PlayFabServer.SetTitleData("AppVersion", "9.9.9");
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();
        Assert.Contains("lbl_title: \"Update\"", Tap("show PopUpHandler"));
        Find<PopUpHandler>().btn1.onClick.Invoke();
        // Reloading MainMenu must not show the prompt again: the count stays at 1.
        Tap("scene MainMenu");
        Assert.Equal(1, EngineHost.Log.Count(l => l.Contains("Popup 'lbl_update_title'")));
    }

    [Fact]
    public void FacebookLinkPromptAfterTheRacesMonetizationSets()
    {
        LoginAsGuest();
        for (int i = 1; i < PlayfabManager.FbLinkFrequency; i++) PlayfabManager.AddRaceFacebookLink();   // end of each race
        // One race short of FbLinkFrequency: no prompt yet.
        Tap("scene MainMenu");
        Assert.False(Logged("Popup 'lbl_fblinkrequest_title'"));
        // This race reaches FbLinkFrequency, so the prompt shows.
        PlayfabManager.AddRaceFacebookLink();
        Tap("scene MainMenu");
        Assert.Contains("lbl_title: \"Link Facebook\"", Tap("show PopUpHandler"));

        // "Later" waits for as many races again; the last prompt offers "Never", and after it none comes.
        for (int times = 1; times <= PlayfabManager.FbLinkTimes; times++)
        {
            // "Never" is offered only on the FbLinkTimes-th prompt.
            ClickText(times == PlayfabManager.FbLinkTimes ? "Never" : "Later");
            for (int i = 0; i < PlayfabManager.FbLinkFrequency; i++) PlayfabManager.AddRaceFacebookLink();
            Tap("scene MainMenu");
            Assert.Equal(times < PlayfabManager.FbLinkTimes, PopUpHandler.PopupActive);
        }
    }

    [Fact]
    public void ANewAccountRidesTheTutorialOnceAndTheDummyRaceFollowsTheNextLogin()
    {
        // A new account goes straight into the tutorial race in Core.
        Tap("PlayfabManager.LoginAsGuest");
        Assert.Equal("Core", Scene);
        Assert.True(Logged("Building rider from 'RiderData_m_tutorial'"));
        Racing.Mark();
        Racing.Touch("AccDown");
        Racing.Until("Race ended");
        PlayerHost.Settle();
        // The end of the tutorial race leads to StartLoading, not to the menu.
        Assert.Equal("StartLoading", Scene);

        var scenes = new List<string>();
        // Subscribed before the second login so that the scene order is recorded.
        SceneManager.activeSceneChanged += (a, b) => scenes.Add(b.name);
        Tap("PlayfabManager.LoginAsGuest");
        // The second login passes through MainMenu and goes on to Matchmaking for the dummy race.
        Assert.Equal(new[] { "MainMenu", "Matchmaking" }, scenes.Take(2));
        Assert.True(Logged("Dummy race '80002_00' loaded"));

        // A second start of the same install: straight to MainMenu, no tutorial and no dummy race.
        Restart();
        Tap("PlayfabManager.LoginAsGuest");
        Assert.Equal("MainMenu", Scene);
        Assert.False(Logged("Dummy race '80002_00' loaded"));

        // A new install leaves the tutorial race by Pause → Home: the tutorial is over, as at its end.
        NewInstall();
        Tap("PlayfabManager.LoginAsGuest");
        Assert.Equal("Core", Scene);
        Racing.Mark();
        Tap("PausaManager.HomeBtn");
        Tap("settle");
        Assert.Equal("MainMenu", Scene);
        // After leaving through Home, the normal rider is built and a career race can be played.
        Racing.Until("Building rider from 'RiderData_m_00'");
        Racing.CareerRace("Endurance");
        Racing.Hold();
    }
}
