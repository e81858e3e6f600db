using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void GuestLoginLoadsTheDataAndEntersMainMenuWithTheSameAccountNextStart()
    {
        LoginAsGuest();
        string id = PlayerData.Instance.playerId;
        string bar = Tap("show BarraManager");
        Assert.Contains("Guest-" + id, bar);
        Assert.True(PlayerData.Instance.curr1 > 0);
        // The label uses the "0,0" format in the current culture, so the expected text must match
        // it: 1500 gives "1,500" in en-US, and 5 gives "05".
        Assert.Contains("lbl_Soft_Currency: \"" + PlayerData.Instance.curr1.ToString("0,0", CultureInfo.CurrentCulture) + "\"", bar);
        Assert.Contains("lbl_Player_Level: \"1\"", bar);
        Assert.True(Logged("No user data available"));   // a new account: starting data from "InitializeNewUser"
        Assert.True(Logged("[GP] Connected!"));   // Google Play sign-in after the login

        Restart();
        LoginAsGuest();
        Assert.Equal(id, PlayerData.Instance.playerId);
        Assert.Contains("Guest-" + id, Tap("show BarraManager"));
    }

    [Fact]
    public void FacebookButtonMakesALinkedAccountAndTheSavedSessionLogsInNextStart()
    {
        Login("StartManager.FacebookClick");
        Assert.True(Logged("No Playfab account for this Facebook, creating new account"));
        string id = PlayerData.Instance.playerId;
        Assert.Contains("Local Player", Tap("show BarraManager"));

        Restart();   // the saved session logs in by itself
        Assert.True(Logged("automatic login"));
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(id, PlayerData.Instance.playerId);
        Assert.True(PlayfabManager.Instance.isLoggedIn);
    }

    [Fact]
    public void CancelledFacebookLoginShowsTheLoginChoicesAgain()
    {
        // Set before the tap so that this one login reports a cancel.
        SA.Facebook.SA_FB.CancelNextLogin = true;
        Tap("StartManager.FacebookClick");
        Assert.Equal("StartLoading", Scene);
        Assert.True(Find<StartManager>().pnlLogins.activeSelf);
        Assert.False(Find<StartManager>().pnlLoading.activeSelf);
    }

    [Fact]
    public void LoginErrorShowsTheConnectionPopupWhoseButtonRestarts()
    {
        Tap("PlayerPrefs.SetString PlayerId \"\"");   // no custom id: the server refuses the login
        Tap("PlayfabManager.LoginAsGuest");
        Assert.Equal("StartLoading", Scene);
        Assert.Contains("lbl_title: \"Connection error\"", Tap("show PopUpHandler"));
        Find<PopUpHandler>().btn1.onClick.Invoke();
        // The button is invoked directly rather than through Tap, so the restart is settled before
        // its log line and panel are checked.
        Tap("settle");
        Assert.True(Logged("[START MANAGER] Restarting the application."));
        Assert.True(Find<StartManager>().pnlLogins.activeSelf);
    }

    [Fact]
    public void RestartGoesBackToTheFirstSceneAndLoadsTheDataAgain()
    {
        LoginAsGuest();
        // Counting before the reset lets the assertion below require exactly one more load,
        // whatever the log already holds.
        int loads = EngineHost.Log.Count(l => l.Contains("Title data 'Monetization' loaded"));
        Tap("BtnGeneric.BtnTestReset");
        Assert.Equal("StartLoading", Scene);
        Assert.True(Find<StartManager>().pnlLogins.activeSelf);

        Tap("StartManager.GuestClick");
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(loads + 1, EngineHost.Log.Count(l => l.Contains("Title data 'Monetization' loaded")));
        Assert.Contains("Guest-" + PlayerData.Instance.playerId, Tap("show BarraManager"));

        // The challenge managers of the first start no longer hook the scene changes: one check each per MainMenu.
        PlayerPrefs.SetString("time_challenge_racetime", "0|tc00");
        // Only log lines after this point are counted, so checks logged during the logins above
        // are left out. A count of 2 would mean the managers from the first start still react.
        int seen = EngineHost.Log.Count;
        Tap("scene MainMenu");
        Assert.Equal(1, EngineHost.Log.Skip(seen).Count(l => l.Contains("[FANS CHALLENGE MANAGER] Fans challenge '1' status")));
        Assert.Equal(1, EngineHost.Log.Skip(seen).Count(l => l.Contains("[TIME CHALLENGE MANAGER] Checking ended challenge")));
    }
}
