using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using Xunit;

public class FansTests : GameTest
{

    /// <summary>
    /// True while the loading panel is shown.
    /// </summary>
    static bool Loading { get { return MenuNavigationManager.Instance.MenuPanelDictionary["loading"].activeSelf; } }

    /// <summary>Server state: this player already in faction 1 of challenge 1 (as InitChallengeForPlayer leaves it); next start.</summary>
    void InFaction1()
    {
        LoginAsGuest();
        PlayFabServer.SetData(Me, "fansChallenge", "[{\"id_challenge\":1,\"redeemed_rew\":false,\"faction\":1}]");
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();
    }

    [Fact]
    public void TheCurrentChallengeShowsItsFactionsAndTimerAndNoNextChallengeIsNeeded()
    {
        LoginAsGuest();
        Assert.Null(FansChallengeManager.NextChallenge);
        // Only the log lines written after opening the screen are checked for errors.
        int seen = EngineHost.Log.Count;
        Tap("PaddockHandler.GotoFans");
        Assert.DoesNotContain(EngineHost.Log.Skip(seen), l => l.StartsWith("[E]"));
        Assert.True(Logged("Building rider from 'RiderData_2'"));
        string show = Tap("show FansChallengeHandler");
        Assert.Contains("[on ] panelTournament", show);
        Assert.Contains("factionCard0/nameText: \"Red\"", show);
        Assert.Contains("factionCard1/nameText: \"Blue\"", show);
        Assert.Matches("infoTimer: \"\\d+d : \\d+h\"", show);
        Assert.True(Logged("Next challenge is 'none'"));
        Assert.False(Loading);
        Assert.Equal(FansChallengeData.Status.Active, FansChallengeManager.CurrentStatus);
    }

    [Fact]
    public void WithNoChallengeTheScreenStillOpensWithoutBoardsAndTheManagerStops()
    {
        // Set before login so the game starts with no challenge at all.
        PlayFabServer.SetTitleData("FansChallenges", "[]");
        LoginAsGuest();
        Assert.Empty(FansChallengeManager.Singleton.factions);
        Tap("PaddockHandler.GotoFans");
        Assert.True(Logged("No active fans challenge and no next fans challenge was found."));
        Assert.Contains("[on ] panelTournament", Tap("show FansChallengeHandler"));
        Assert.False(Loading);
        Tap("FansChallengeHandler.BtnToRewards");
        // The rewards still list three rows, but the leaderboard stays empty.
        Assert.Equal(3, Find<FansChallengeRewardHandler>().rewardsParent.childCount);
        Assert.Equal(0, Find<FansChallengeRewardHandler>().leaderboardTop.leaderboardParent.childCount);
        Tap("FansChallengeHandler.BtnBack");
        // The first back leaves the rewards panel and the second leaves the screen.
        Tap("FansChallengeHandler.BtnBack");
        Assert.False(Find<FansChallengeHandler>().gameObject.activeInHierarchy);
    }

    [Fact]
    public void PickingAFactionSavesItStartsTheFreeFirstRaceAndIsKept()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoFans");
        Tap("FansChallengeHandler.BtnToFansChallenge");
        Assert.Contains("[on ] panelSelection", Tap("show FansChallengeHandler"));
        Tap("FansChallengeHandler.BtnFaction 2");
        Assert.True(Logged("[MULTIPLAYER MANAGER] Got replay"));
        Assert.Equal("Leo Marsh", MultiplayerManager.OpponentName);   // a rider of the server's starting state
        Assert.Equal(RaceType.fans, CoreGameplayData.CurrentRaceType);
        Assert.NotEqual("MainMenu", Scene);
        // The first race after picking a faction is free, so the 10 EN stay.
        Assert.Equal(10, PlayFabServer.Balance(Me, "EN"));
        Assert.Contains("\"faction\":2", PlayFabServer.GetData(Me, "fansChallenge"));

        Restart();
        LoginAsGuest();
        Tap("PaddockHandler.GotoFans");
        Assert.Contains("[on ] panelRace", Tap("show FansChallengeHandler"));
        var cards = Find<FansChallengeHandler>().factionCards;
        Assert.False(cards[0].selection[0].activeSelf);
        Assert.True(cards[1].selection[0].activeSelf);
        // A second pick is ignored: the faction stays 2 and no race starts.
        Tap("FansChallengeHandler.BtnFaction 1");
        Assert.Equal(2, FansChallengeManager.FactionSelection);
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void APaidRaceSpendsEnergyAndTooLittleEnergyShowsNotEnoughMoney()
    {
        InFaction1();
        // 10 - 10 leaves 0 EN, less than the 1 a race costs.
        PlayFabServer.AddCurrency(Me, "EN", -10);
        Tap("PlayerData.updateMoney");
        Tap("PaddockHandler.GotoFans");
        Assert.Contains("playPrice: \"- 1\"", Tap("show FansChallengeHandler"));
        Tap("FansChallengeHandler.BtnRace");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_no_EN_title"), Tap("show PopUpHandler"));
        Assert.Equal("MainMenu", Scene);

        PlayFabServer.AddCurrency(Me, "EN", 3);
        Tap("PlayerData.updateMoney");
        Tap("FansChallengeHandler.BtnRace");
        Assert.Equal(RaceType.fans, CoreGameplayData.CurrentRaceType);
        Assert.NotEqual("MainMenu", Scene);
        // 3 - 1 = 2.
        Assert.Equal(2, PlayFabServer.Balance(Me, "EN"));
    }

    [Fact]
    public void TheEndedChallengesRewardIsRedeemedOnce()
    {
        InFaction1();
        // Server state: the challenge is over (after an earlier one), faction 1 ahead.
        var ended = (JObject)((JArray)PlayFabServer.TitleTable("FansChallenges"))[0];
        // All three dates are in the past, so the challenge counts as over and processed.
        ended["dateStart"] = "2021-01-01T00:00:00Z"; ended["dateEnd"] = "2021-01-08T00:00:00Z"; ended["dateProcess"] = "2021-01-09T00:00:00Z";
        var earlier = (JObject)ended.DeepClone();
        // Challenge 0 ended a year before; it is listed after the ended one.
        earlier["challengeId"] = 0; earlier["turn_id"] = -1; earlier["dateEnd"] = "2020-01-08T00:00:00Z";
        PlayFabServer.SetTitleData("FansChallenges", new JArray(ended, earlier).ToString());
        // 30 against 10, so faction 1 (Red) wins.
        PlayFabServer.SetTitleData("fansChallengeRes", "{\"faction_1\":30,\"faction_2\":10}");
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();

        Tap("PaddockHandler.GotoFans");
        string show = Tap("show FansChallengeHandler");
        Assert.Contains("[on ] panelVictory", show);
        Assert.Contains("txtWinner: \"Red Riders Won!\"", show);
        Assert.Contains("[on ] btnRedeemReward", show);
        Tap("FansChallengeHandler.BtnRedeemReward");
        Assert.Contains("lbl_text: \"+20 Reward collected.\"", Tap("show PopUpHandler"));
        ClickText("Collect");
        // The balance before the redeem plus the +20 shown.
        Assert.Equal(70, PlayerData.Instance.curr2);

        Tap("FansChallengeHandler.BtnRedeemReward");
        Assert.Contains("Already collected", Tap("show PopUpHandler"));
        // The second redeem leaves the balance at 70.
        Assert.Equal(70, PlayFabServer.Balance(Me, "C2"));
    }

    [Fact]
    public void TheBracketRewardsAndBoardsShowTheChallenge()
    {
        InFaction1();
        // 30 points behind Mia Torres's 40 puts this player second.
        PlayFabServer.SetStat(Me, "fans_challenge", 30);   // behind the starting state's Mia Torres (40)
        PlayFabServer.SetTitleData("fansChallengeRes", "{\"faction_1\":120,\"faction_2\":80}");
        Tap("PaddockHandler.GotoFans");
        Assert.Contains("yourPosition: \"Position 2\"", Tap("show FansChallengeHandler"));

        Tap("FansChallengeHandler.BtnToRewards");
        Assert.Contains("[on ] panelRewards", Tap("show FansChallengeHandler"));
        string rewards = Tap("show FansChallengeRewardHandler");
        Assert.Contains("rewText: \"+100\"", rewards);
        Assert.Contains("nameText: \"1st place\"", rewards);
        Assert.Contains("Mia Torres", rewards);
        Tap("FansChallengeHandler.BtnBack");
        Assert.Contains("[on ] panelRace", Tap("show FansChallengeHandler"));
        Tap("FansChallengeHandler.BtnTournament");
        Assert.Contains("[on ] panelTournament", Tap("show FansChallengeHandler"));
        var item = Find<FansChallengeHandler>().fansChallengeTournamentHandler.items[0];
        Assert.True(item.activeChallenge);
        // Faction 1's points, then faction 2's, from fansChallengeRes.
        Assert.Equal("120", item.riders[0].riderPoints.text);
        Assert.Equal("80", item.riders[1].riderPoints.text);
    }
}
