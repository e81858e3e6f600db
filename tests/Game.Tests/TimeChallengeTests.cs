using System.Collections.Generic;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TimeChallengeTests : GameTest
{
    /// <summary>Server arrangement (host hook): another account with a race time (stored negated in ms, as the race end does).</summary>
    static string Rider(string device, string name, int time)
    {
        string id = PlayFabServer.CreateAccount(device);
        var acc = PlayFabServer.Account(id);
        acc["displayName"] = name;
        PlayFabServer.SetStat(acc, "time_challenge_racetime", time);
        PlayFabServer.Save();
        return id;
    }

    string Popup()
    {
        string shown = Tap("show PopUpHandler");
        int ok = PlayerHost.ActiveButtons().FindIndex(b => PlayerHost.Path(b.transform).StartsWith("PopUpHandler/Popup/btn1"));
        if (ok >= 0) Tap("click " + (ok + 1));
        return shown;
    }

    [Fact]
    public void ChallengeShowsRiderFeeRewardBoardsAndTimeToBeat()
    {
        // The server's starting state: Mia Torres 29.8 s, Kai Brandt 31.25 s, Leo Marsh 33.9 s; the first two are friends (settings).
        LoginAsGuest();
        Tap("PaddockHandler.GotoTime");
        Tap("TimeChallengeHandler.BtnToLeaderbords");
        string shown = Tap("show TimeChallengeHandler");
        Assert.Contains("[on ] timeChallengePanelPlay", shown);
        Assert.Contains("lblRiderName: \"RYAN CLARK\"", shown);
        Assert.Contains("lblRiderLvl: \"Bike level 3\"", shown);
        Assert.Contains("btnPlayPrice: \"Entry fee 1\"", shown);
        Assert.Contains("lblRewPrizeText: \"10\"", shown);
        Assert.Contains("[on ] leaderbordsPanel", shown);
        Assert.Contains("pnlTimeOppTime: \"Time to beat 0:29.800\"", shown);
        Assert.Equal("0:29.800", TimeChallengeHandler.timeToBeat);
        Assert.Contains("leaderboardTop/content/leaderboardPrefab(Clone)/nameText: \"Leo Marsh\"", shown);
        Assert.Contains("leaderboardTop/content/leaderboardPrefab(Clone)/scoreText: \"0:31.250\"", shown);
        // Not logged into Facebook: the login button, no friends board.
        Assert.Contains("[on ] btnLoginFB", shown);
        Assert.DoesNotContain("leaderboardFriends/content/leaderboardPrefab", shown);

        // Logged in, the panel opened again shows the friends board.
        Tap("PlayfabManager.FacebookLinkExecute");
        Tap("TimeChallengeHandler.BtnLeaderbordsBack");
        Tap("MenuNavigationManager.Back");
        Tap("PaddockHandler.GotoTime");
        shown = Tap("show TimeChallengeHandler");
        Assert.Contains("[off] btnLoginFB", shown);
        Assert.Contains("leaderboardFriends/content/leaderboardPrefab(Clone)/nameText: \"Kai Brandt\"", shown);
        Assert.DoesNotContain("leaderboardFriends/content/leaderboardPrefab(Clone)/nameText: \"Leo Marsh\"", shown);
    }

    [Fact]
    public void RaceItPaysTheFeeAndLoadsATimeRace()
    {
        LoginAsGuest();
        var acc = PlayFabServer.Account(PlayerData.Instance.playerId);
        int energy = PlayFabServer.Balance(acc, "EN");
        Tap("PaddockHandler.GotoTime");

        // No energy (the server's balance emptied, then read by the game's own refresh): NotEnoughMoney, no race.
        PlayFabServer.AddCurrency(acc, "EN", -energy);
        Tap("PlayfabManager.getUserCurrency");
        Tap("TimeChallengeHandler.BtnRace");
        Assert.Contains("lbl_title: \"Not enough energy\"", Popup());
        Assert.Equal("MainMenu", Scene);
        PlayFabServer.AddCurrency(acc, "EN", energy);
        Tap("PlayfabManager.getUserCurrency");

        var scenes = new List<string>();
        SceneManager.activeSceneChanged += (a, b) => scenes.Add(b.name);
        Tap("TimeChallengeHandler.BtnRace");
        Assert.Equal("Loading", scenes.First());
        Assert.Equal(energy - 1, PlayFabServer.Balance(acc, "EN"));
        Assert.Equal(RaceType.time, CoreGameplayData.CurrentRaceType);
        Assert.Equal("tc01", CoreGameplayData.CurrentTimeChallengeRaceData.id);
    }

    [Fact]
    public void EndedChallengeShowsTheRankOnce()
    {
        LoginAsGuest();
        var me = PlayFabServer.Account(PlayerData.Instance.playerId);
        // After the player's race (as the race end leaves it): his time on the board and "version|challenge id" saved.
        PlayFabServer.SetStat(me, "time_challenge_racetime", -29500);
        var fast = Rider("fast-device", "Fast Rider", -28500);
        // Then the challenge ends (host hook: the title data's end date in the past).
        PlayFabServer.SetTitleData("TimeChallenges", "[{\"id\":\"tc01\",\"dateStart\":\"2020-01-01T00:00:00Z\",\"dateEnd\":\"2020-02-01T00:00:00Z\"," +
            "\"costType\":\"EN\",\"cost\":1,\"rewType\":\"C2\",\"rew\":10,\"track\":1,\"bikeData\":{\"ID\":\"m_02\",\"bike_lvl\":3}}]");
        PlayFabServer.Save();

        // A save of another challenge: nothing.
        PlayerPrefs.SetString("time_challenge_racetime", "0|tc00");
        Restart();
        LoginAsGuest();
        Assert.False(PopUpHandler.PopupActive);

        PlayerPrefs.SetString("time_challenge_racetime", "0|tc01");
        Restart();
        LoginAsGuest();
        Assert.Contains("lbl_title: \"Time challenge over #2\"", Popup());

        // Once: the next start shows nothing.
        Restart();
        LoginAsGuest();
        Assert.False(PopUpHandler.PopupActive);

        // Best time on the board: the win.
        PlayFabServer.SetStat(PlayFabServer.Account(fast), "time_challenge_racetime", -99000);
        PlayFabServer.Save();
        PlayerPrefs.SetString("time_challenge_racetime", "0|tc01");
        Restart();
        LoginAsGuest();
        Assert.Contains("lbl_title: \"Time challenge won!\"", Popup());
    }
}
