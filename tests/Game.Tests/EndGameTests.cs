using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using Xunit;
using static Racing;

/// <summary>The end of a race: results, the server's rewards, the steps back to MainMenu.</summary>
public class EndGameTests : GameTest
{


    string Results() { return Tap("show EndGameHandlerExtended"); }

    /// <summary>
    /// Searches every object, inactive ones too, by name alone; it throws if none has that name.
    /// </summary>
    static bool On(string panel) { return EngineHost.AllObjects.First(o => o.name == panel).activeSelf; }

    /// <summary>Server arrangement (host hook): another account's slow run (throttle opened at 20 s) on every track.</summary>
    static void Rival()
    {
        // The replays of each track are replaced by a new object, so the rival's run is the only
        // one stored there. The run lasts 40 s.
        string id = PlayFabServer.CreateAccount("rival");
        PlayFabServer.Account(id)["displayName"] = "Rival Rider";
        foreach (var track in new[] { "0", "1", "2", "3" })
            PlayFabServer.State["replays"][track] = new JObject { [id] = JObject.Parse("{\"id\":\"m_01\",\"sk\":-1,\"b_lvl\":1,\"rt\":40,\"evt\":[{\"t\":20,\"e\":\"ad\"}]}") };
        // Saved before any login so the game reads the rival's runs.
        PlayFabServer.Save();
    }

    void MultiplayerRace()
    {
        Tap("PaddockHandler.GotoMultiplayer");
        PlayerHost.ActiveButtons().First(b => b.GetComponent<MutiplayerButtonPrefabHandler>() != null && b.GetComponent<MutiplayerButtonPrefabHandler>().Data.title == "rookie").onClick.Invoke();
        // At most 3000 frames, so a scene that never loads fails the assertion instead of hanging.
        for (int n = 0; n < 3000 && Scene != "Core"; n++) EngineHost.RunFrame();
        Assert.Equal("Core", Scene);
        Mark();
    }

    [Fact]
    public void TheResultsShowThePlayersTimesAndRaceInfoOfACareerRace()
    {
        LoginAsGuest();
        CareerRace("Endurance");
        Hold();
        string shown = Results();
        Assert.Contains("Champ_name: \"Supercross Cup\"", shown);
        Assert.Contains("City_name: \"Anaheim\"", shown);
        Assert.Contains("Race_Type: \"Endurance\"", shown);
        Assert.Contains("left_name: \"" + PlayerData.Instance.name + "\"", shown);
        Assert.Contains("left_time: \"" + UtilClass.FloatTimeToString(CoreGameplayData.raceTime) + "\"", shown);
        Assert.Contains("right_name: \"Ryan Clark\"", shown);
        Assert.False(Find<EndGameHandlerExtended>().right_time.gameObject.activeSelf);   // no opponent time in an endurance race
        Assert.Contains("RewardText: \"+50\"", shown);                                  // a defeat's reward
        Assert.Contains("ResultTitle: \"Defeat\"", shown);

        // A goal-time race: the goal with its milliseconds in three digits (83.05 s was shown as "1:23.50"), no opponent.
        for (int i = 0; i < 5 && Scene == "EndGameNew"; i++) ClickText("Continue");
        // 83.05 s is 1 minute 23.05 s, so "1:23.050".
        SinglePlayerRacesData.objectList[2].goal_id = 83.05f;                           // the table as the game reads it
        CareerRace("Time attack");
        Hold();
        shown = Results();
        Assert.Contains("txt_timeAttack: \"1:23.050\"", shown);
        Assert.Contains("lbl_timeAttack: \"Time to beat\"", shown);
        Assert.Contains("[on ] timeAttackObj", shown);
        Assert.Contains("[off] RightPlayer", shown);
    }

    [Fact]
    public void ACareerWinIsPaidAndRecordedByTheServerAndAWinningRunIsNotUploaded()
    {
        LoginAsGuest();
        int coins = PlayFabServer.Balance(Me, "C1");
        CareerRace("Sprint");
        Ride(4);
        Assert.True(CoreGameplayData.Win);
        Assert.Contains("[on ] btn_Continue", Results());
        Assert.Contains("RewardText: \"+500\"", Results());
        Assert.Equal(coins + 500, PlayFabServer.Balance(Me, "C1"));
        Assert.Equal("50", PlayFabServer.GetData(Me, "xp"));
        // The career race with index 0 is now recorded as won.
        Assert.Equal("[0]", PlayFabServer.GetData(Me, "races_won"));
        Assert.Contains(0, PlayerData.Instance.RacesWon);
        // A career run is uploaded only in the test build (KeyMaster.TEST).
        Assert.Null(PlayFabServer.State["replaysSingle"]["0"]);
    }

    [Fact]
    public void ATimeChallengeTimeIsSavedAsItsStatisticAndShownOnItsBoard()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoTime");
        Tap("TimeChallengeHandler.BtnRace");
        Mark();
        Hold();
        // Stored as negative milliseconds, so a faster time is a higher value: 40.5 s gives
        // -40500.
        Assert.Equal(Mathf.FloorToInt(CoreGameplayData.raceTime * -1000f), PlayFabServer.GetStat(Me, "time_challenge_racetime"));
        // The statistic's version plus the tag, as kept on the device.
        Assert.Equal(PlayFabServer.StatVersion("time_challenge_racetime") + "|tc01", PlayerPrefs.GetString("time_challenge_racetime"));
        Tap("frames 130");
        string shown = Results();
        Assert.Contains("Champ_name: \"Time Challenge\"", shown);
        Assert.Contains("Leaderboard/content/leaderboardPrefab(Clone)/scoreText: \"" + UtilClass.FloatTimeToString(CoreGameplayData.raceTime) + "\"", shown);
        ClickText("Continue");
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void StepsThroughXpLevelUpAndRewardsBackToTheCareerPanel()
    {
        // Server arrangement: 60 xp already, so a win's 50 reach level 2 (100).
        LoginAsGuest();
        // 60 + 50 = 110, which passes the 100 needed for level 2.
        PlayFabServer.SetData(Me, "xp", "60");
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();
        CareerRace("Sprint");
        Ride(4);
        ClickText("Continue");
        string shown = Results();
        Assert.Contains("[on ] pnl_XP", shown);
        Assert.Contains("XpNumber: \"+50\"", shown);
        Assert.Contains("nextLvl: \"2\"", shown);
        Tap("frames 90");
        Assert.True(On("LevelUpPanel"));
        Assert.Contains("LevelHolder: \"2\"", Tap("show LevelUpHandler"));
        Assert.Equal(1f, Find<EndGameHandlerExtended>().XpBar.fillAmount);
        Assert.Equal("2", PlayFabServer.GetData(Me, "playerlevel"));
        ClickText("Close");
        Assert.False(On("LevelUpPanel"));
        ClickText("Continue");
        Assert.Contains("[on ] pnl_RWD", Results());
        ClickText("Continue");
        Assert.Contains("[on ] pnl_VIDEO", Results());
        ClickText("Continue");
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(2, PlayerData.Instance.level);
        Assert.True(On("Panel_career"));
        Assert.Equal(navPosition.career, NavigationController.Instance.getPosition());
    }

    [Fact]
    public void AVideoDoublesTheReward()
    {
        LoginAsGuest();
        int coins = PlayFabServer.Balance(Me, "C1");
        CareerRace("Sprint");
        Hold();
        // Three clicks reach the video panel.
        for (int i = 0; i < 3; i++) ClickText("Continue");
        ClickText("Watch video");
        string shown = Results();
        Assert.Contains("[on ] pnl_AFTER", shown);
        Assert.Contains("Reward_After: \"+100\"", shown);
        // The defeat's 50 plus the 50 the video adds, which is twice the reward.
        Assert.Equal(coins + 100, PlayFabServer.Balance(Me, "C1"));
    }

    [Fact]
    public void ReplayPaysTheEntryAndWithoutEnergyAsksForIt()
    {
        LoginAsGuest();
        CareerRace("Sprint");
        Hold();
        int energy = PlayFabServer.Balance(Me, "EN");
        ClickText("Replay");
        Assert.Equal("Core", Scene);
        // A replay's entry costs 1 EN.
        Assert.Equal(energy - 1, PlayFabServer.Balance(Me, "EN"));
        Hold();

        // The server's balance emptied, then read by the game's own refresh.
        PlayFabServer.AddCurrency(Me, "EN", 1 - energy);
        Tap("PlayfabManager.getUserCurrency");
        ClickText("Replay");
        Assert.Contains("lbl_title: \"Not enough energy\"", Tap("show PopUpHandler"));
        Assert.Equal("EndGameNew", Scene);
        Assert.Equal(0, PlayFabServer.Balance(Me, "EN"));
    }

    [Fact]
    public void AMultiplayerWinPaysGrantsACrateUploadsTheRunAndReturnsToMultiplayer()
    {
        Rival();
        LoginAsGuest();
        int coins = PlayFabServer.Balance(Me, "C1");
        MultiplayerRace();
        Ride(4);
        string shown = Results();
        Assert.Contains("ResultTitle: \"Victory\"", shown);
        Assert.Contains("right_name: \"Rival Rider\"", shown);
        Assert.Contains("right_time: \"DNF\"", shown);                // the opponent had not finished
        Assert.Equal(coins + 100, PlayFabServer.Balance(Me, "C1"));
        Assert.Equal(1, PlayFabServer.GetStat(Me, "multiMatchWin"));

        // The run is stored for the track, and served to another account by "ReadReplayGG".
        var run = (JObject)PlayFabServer.State["replays"]["0"][PlayerData.Instance.playerId];
        Assert.Equal(PlayerData.Instance.name, (string)run["nm"]);
        Assert.Contains("ad", run["evt"].Select(e => (string)e["e"]));
        string me = PlayFabServer.CurrentPlayFabId;
        // Switched to a third account and switched back before asserting, so the steps after this
        // still run as the player.
        PlayFabServer.CurrentPlayFabId = PlayFabServer.CreateAccount("third");
        var answer = CloudScript.Execute("ReadReplayGG", new { trackId = 0 });
        PlayFabServer.CurrentPlayFabId = me;
        Assert.Contains("\"nm\":\"" + PlayerData.Instance.name + "\"", PlayFab.Json.PlayFabSimpleJson.SerializeObject(answer.FunctionResult));

        // A crate won: a new slot, then its panel after the rewards.
        Assert.Equal(1, LootboxHandler.playerLootboxes.CountValids());
        ClickText("Continue");
        ClickText("Continue");
        ClickText("Continue");
        Assert.Contains("[on ] pnl_LOOTBOX", Results());
        ClickText("Continue");
        Assert.Equal("MainMenu", Scene);
        Assert.True(On("Panel_multiplayer"));
    }

    [Fact]
    public void WithFullSlotsNoCrateIsGrantedAndWithoutTheServersAnswerNoContinue()
    {
        // Server arrangement: both crate slots taken.
        Rival();
        LoginAsGuest();
        var boxes = new JArray(new JObject { ["ID"] = "lootbox01", ["status"] = 1, ["dateEnd"] = "" }, new JObject { ["ID"] = "lootbox02", ["status"] = 1, ["dateEnd"] = "" });
        // The boxes are stored as a JSON string inside the lootbox JSON. Max 2 with two boxes
        // leaves no free slot.
        PlayFabServer.SetData(Me, "lootbox", new JObject { ["max"] = 2, ["boxes"] = boxes.ToString(Newtonsoft.Json.Formatting.None) }.ToString());
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();
        MultiplayerRace();
        // Changed after the race has started, so only the end-of-race call fails.
        PlayFabServer.SetTitleData("MultiplayerCategories", "[]");     // the server no longer knows the tier
        Ride(4);
        Assert.True(CoreGameplayData.Win);
        Assert.False(Logged("Lootbox grated"));
        Assert.True(Logged("Cloud script 'EndGameMulti' error"));
        Assert.Contains("[off] btn_Continue", Results());
    }

    [Fact]
    public void AFansWinAddsItsFactionPointsAndReward()
    {
        Rival();
        LoginAsGuest();
        PlayFabServer.SetData(Me, "fansChallenge", "[{\"id_challenge\":1,\"redeemed_rew\":false,\"faction\":1}]");
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();
        Tap("PaddockHandler.GotoFans");
        Tap("FansChallengeHandler.BtnRace");
        int bucks = PlayFabServer.Balance(Me, "C2");
        Mark();
        Hold();
        string shown = Results();
        Assert.Contains("ResultTitle: \"Victory\"", shown);
        Assert.Contains("Champ_name: \"Fans Challenge\"", shown);
        Assert.Contains("factionPointsText: \"+10\"", shown);
        Assert.Equal(10, PlayFabServer.GetStat(Me, "fans_challenge"));
        // A win pays 20 C2.
        Assert.Equal(bucks + 20, PlayFabServer.Balance(Me, "C2"));
        ClickText("Continue");
        ClickText("Continue");
        Assert.Contains("[on ] factionPointsPanel", Results());
        ClickText("Continue");
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void TheReviewPromptAndInterstitialsFollowTheMonetizationSettings()
    {
        LoginAsGuest();
        // The fifth race since the last ask (review_ask_freq 5) asks for a review: "Later", then "No, thanks".
        foreach (var answer in new[] { "Later", "No, thanks" })
        {
            // Set to 4 before each race, so this race is the fifth since the last ask.
            UtilityTimes.SetCounter("racesreview", 4);
            // Replay from the results screen; the first time, start a new career race.
            if (Scene == "EndGameNew") ClickText("Replay"); else CareerRace("Sprint");
            Mark();
            Hold();
            Assert.Contains("lbl_title: \"Enjoying the game?\"", Tap("show PopUpHandler"));
            Click(answer);
        }
        // "Later" and "No, thanks" both count as refusals.
        Assert.Equal(2, UtilityTimes.GetCounter("racesreviewrefused"));
        Assert.False(Logged("Showing interstitial") || Logged("Do not show interstitial"));

        // Refused review_asks (2) times: never asked again, and interstitials begin, one every 3 races.
        UtilityTimes.SetCounter("racesreview", 4);
        ClickText("Replay");
        Mark();
        Hold();
        Assert.DoesNotContain(PlayerHost.ActiveButtons(), b => PlayerHost.Path(b.transform).StartsWith("PopUpHandler"));
        Assert.True(Logged("Showing interstitial."));
        ClickText("Replay");
        Mark();
        Hold();
        // The counter now counts toward the next interstitial.
        Assert.True(Logged("Do not show interstitial, counter at: 2"));
    }
}
