using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MultiplayerTests : GameTest
{
    /// <summary>
    /// Server arrangement (host hooks): another account whose winning run on the track is stored through the
    /// server's own "WriteReplayGG", called as that account, in the shape the game's race end writes (GetEventListMulty).
    /// </summary>
    static void RunBy(string device, int track, string name)
    {
        string me = PlayFabServer.CurrentPlayFabId;
        var acc = PlayFabServer.FindAccount("customId", device) ?? PlayFabServer.Account(PlayFabServer.CreateAccount(device));
        acc["displayName"] = name;
        PlayFabServer.CurrentPlayFabId = (string)acc["id"];
        string evt = "{\"rt\":31.5,\"evt\":[],\"nm\":\"" + name + "\",\"id\":\"m_01\",\"sk\":-1,\"im\":\"\",\"b_lvl\":2}";
        Assert.Null(CloudScript.Execute("WriteReplayGG", new { num = track, EVT = evt }).Error);
        PlayFabServer.CurrentPlayFabId = me;
        PlayFabServer.Save();
    }

    static Button Tier(string title)
    {
        return PlayerHost.ActiveButtons().First(b => b.GetComponent<MutiplayerButtonPrefabHandler>() != null && b.GetComponent<MutiplayerButtonPrefabHandler>().Data.title == title);
    }

    void TapTier(string title)
    {
        Tap("click " + (PlayerHost.ActiveButtons().IndexOf(Tier(title)) + 1));
    }

    /// <summary>Reads the popup and taps its first button (OK / Cancel), as the player closes it.</summary>
    string Popup()
    {
        string shown = Tap("show PopUpHandler");
        Tap("click " + (PlayerHost.ActiveButtons().FindIndex(b => PlayerHost.Path(b.transform).StartsWith("PopUpHandler/Popup/btn1")) + 1));
        return shown;
    }

    [Fact]
    public void TiersShowFeeRewardAndLevelLock()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoMultiplayer");
        string shown = Tap("show MultiplayerMenuHandler");
        Assert.Contains("lbl_tier: \"Tier 02\"", shown);
        Assert.Contains("lbl_fee: \"Entry fee 100\"", shown);
        Assert.Contains("lbl_reward: \"400\"", shown);
        Assert.Contains("lbl_rule: \"450x only\"", shown);
        var tiers = Find<MultiplayerMenuHandler>().MultiplayerParentObj.GetComponentsInChildren<MutiplayerButtonPrefabHandler>(true);
        Assert.Equal(3, tiers.Length);
        // Tier "pro" needs level 2: its lock shows the level; the others are open.
        Assert.All(tiers, t => Assert.Equal(t.Data.title == "pro", t.Block.activeSelf));
        Assert.Equal("2", tiers.First(t => t.Data.title == "pro").PlayerLevel.text);
    }

    [Fact]
    public void BetOnATierPaysTheBetAndLoadsMatchmaking()
    {
        LoginAsGuest();
        var acc = PlayFabServer.Account(PlayerData.Instance.playerId);
        Tap("PaddockHandler.GotoMultiplayer");

        // A 450 tier with the 250 starter bike: the wrong-bike popup, no server call.
        TapTier("pro");
        Assert.Contains("lbl_text: \"Equip a 450 bike for this race.\"", Popup());
        Assert.False(Logged("ReadReplayGG"));

        // Only the player's own run on the tier's tracks (the starting state's runs set aside): no opponent, the game's
        // own "no match" popup, nothing paid.
        var seeded = PlayFabServer.State["replays"];
        PlayFabServer.State["replays"] = new JObject();
        RunBy(PlayerPrefs.GetString("PlayerId"), 0, PlayerData.Instance.name);
        RunBy(PlayerPrefs.GetString("PlayerId"), 1, PlayerData.Instance.name);
        int coins = PlayFabServer.Balance(acc, "C1");
        TapTier("amateur");
        Assert.Contains("lbl_title: \"No opponent\"", Popup());
        Assert.Equal(coins, PlayFabServer.Balance(acc, "C1"));
        Assert.Equal("MainMenu", Scene);

        // Not enough coins (the server's balance lowered, then read by the game's own refresh): NotEnoughMoney.
        PlayFabServer.AddCurrency(acc, "C1", 50 - coins);
        Tap("PlayfabManager.getUserCurrency");
        TapTier("amateur");
        Assert.Contains("lbl_title: \"Not enough coins\"", Popup());
        PlayFabServer.AddCurrency(acc, "C1", coins - 50);
        Tap("PlayfabManager.getUserCurrency");

        // The server's starting state has other riders' runs on both tracks, but the server refuses the call (the session
        // ended): the wait for the race ends with it, nothing is paid.
        PlayFabServer.State["replays"] = seeded;
        int waiting = EngineHost.PendingCoroutines;
        PlayFabServer.CurrentPlayFabId = null;
        TapTier("amateur");
        PlayFabServer.CurrentPlayFabId = acc.Value<string>("id");
        Assert.Equal(waiting, EngineHost.PendingCoroutines);
        Assert.Equal(coins, PlayFabServer.Balance(acc, "C1"));

        // Again with the session: one is the opponent, the bet is paid, Matchmaking loads.
        var scenes = new List<string>();
        SceneManager.activeSceneChanged += (a, b) => scenes.Add(b.name);
        TapTier("amateur");
        Assert.Equal("Matchmaking", scenes.First());
        Assert.Equal(coins - 100, PlayFabServer.Balance(acc, "C1"));
        Assert.Equal("Leo Marsh", MultiplayerManager.OpponentName);
        Assert.Equal(RaceType.multiplayer, CoreGameplayData.CurrentRaceType);
        Assert.Contains(MultiplayerManager.currentTrackId, new[] { 0, 1 });
    }

    /// <summary>Taps the tier and lets frames pass one at a time, keeping what the matchmaking screen showed last.</summary>
    string Matchmaking(string tier)
    {
        Tier(tier).onClick.Invoke();
        string shown = null;
        for (int n = 0; n < 3000 && Scene != "Loading" && Scene != "Core"; n++)
        {
            EngineHost.RunFrame();
            if (Scene == "Matchmaking" && n % 15 == 0) shown = Tap("show MatchmakingMenuHandler");
        }
        Assert.Equal("Loading", Scene);
        for (int n = 0; n < 300 && Scene != "Core"; n++) EngineHost.RunFrame();
        return shown;
    }

    [Fact]
    public void MatchmakingShowsBothRidersAndTheBetThenLoads()
    {
        LoginAsGuest();
        RunBy("rival-device", 0, "Rival Rider");
        RunBy("rival-device", 1, "Rival Rider");
        Tap("PaddockHandler.GotoMultiplayer");
        string shown = Matchmaking("amateur");
        Assert.Contains("playerName: \"" + PlayerData.Instance.name + "\"", shown);
        Assert.Contains("oppName: \"Rival Rider\"", shown);
        // The bet of 100 each goes into the pot: the stakes end at 0, the reward at twice the bet.
        Assert.Contains("playerMoneyText: \"0\"", shown);
        Assert.Contains("rewardText: \"200\"", shown);
        Assert.True(Logged("Building rider from 'RiderData_m_00' with bike 'm_00'"));
        Assert.True(Logged("Building rider from 'RiderData_m_01' with bike 'm_01'"));

        // A run recorded under the player's own name: the opponent is shown under another name.
        Tap("PausaManager.HomeBtn");
        RunBy("rival-device", 0, PlayerData.Instance.name);
        RunBy("rival-device", 1, PlayerData.Instance.name);
        Tap("PaddockHandler.GotoMultiplayer");
        shown = Matchmaking("amateur");
        Assert.DoesNotContain("oppName: \"" + PlayerData.Instance.name, shown);
        Assert.Contains("oppName: \"Guest-1C53052F070B3CF\"", shown);
    }

    [Fact]
    public void LeaderboardsShowWinsAndFriendsAfterFacebookLogin()
    {
        // The server's starting state: Mia Torres (12 wins) and Kai Brandt (7), both Facebook friends (settings), Leo Marsh (3).
        LoginAsGuest();
        Tap("PaddockHandler.GotoMultiplayer");
        Tap("MultiplayerMenuHandler.BtnLeaderboard");
        string shown = Tap("show MultiplayerMenuHandler");
        Assert.Contains("[on ] pnlLeaderboard", shown);
        Assert.Contains("leaderboardParentTOP/leaderboardPrefab(Clone)/nameText: \"Mia Torres\"", shown);
        Assert.Contains("leaderboardParentTOP/leaderboardPrefab(Clone)/nameText: \"Leo Marsh\"", shown);
        Assert.Contains("leaderboardParentPLAYER/leaderboardPrefab(Clone)/nameText: \"" + PlayerData.Instance.name + "\"", shown);
        // Not logged into Facebook: the login button instead of the friends board.
        Assert.Contains("[on ] btnLoginFB", shown);
        Assert.DoesNotContain("leaderboardParentFRIENDS/", shown);

        Tap("MultiplayerMenuHandler.BtnLoginFacebook");
        shown = Tap("show MultiplayerMenuHandler");
        Assert.Contains("[off] btnLoginFB", shown);
        Assert.Contains("leaderboardParentFRIENDS/leaderboardPrefab(Clone)/nameText: \"Kai Brandt\"", shown);
        Assert.DoesNotContain("leaderboardParentFRIENDS/leaderboardPrefab(Clone)/nameText: \"Leo Marsh\"", shown);

        Tap("MultiplayerMenuHandler.BtnLeaderboardBack");
        Assert.Contains("[off] pnlLeaderboard", Tap("show MultiplayerMenuHandler"));
    }
}
