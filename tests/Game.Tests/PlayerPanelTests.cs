using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using SA.Facebook;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerPanelTests : GameTest
{
    const string FbUser = "100000000000001", FbName = "Local Player"; // the sign-in stand-in's user (Player settings)


    /// <summary>
    /// Tests require the overlay to be off once each Facebook flow ends.
    /// </summary>
    static bool Loading { get { return MenuNavigationManager.Instance.MenuPanelDictionary["loading"].activeSelf; } }

    /// <summary>
    /// Logs in as a guest and opens the player panel; every test using it starts there.
    /// </summary>
    PlayerPanelHandler Panel()
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoPlayer");
        return Find<PlayerPanelHandler>();
    }

    [Fact]
    public void TheProfileShowsNameIdDefaultAvatarAndLevelAndSwitchesTabs()
    {
        var p = Panel();
        string id = PlayerData.Instance.playerId;
        string show = Tap("show PlayerPanelHandler");
        // A guest's name is "Guest-" followed by the playerId.
        Assert.Contains("txt_playerName: \"Guest-" + id + "\"", show);
        Assert.Contains("txt_IDPlayfab: \"ID: " + id + "\"", show);
        Assert.Contains("[on ] btn_Facebook_Login", show);
        Assert.Contains("[on ] pnl_Achievements", show);
        var bar = Find<BarraManager>();
        // A guest has no picture, so the bar keeps the default sprite.
        Assert.Same(bar.profileDefault, bar.Profile.sprite);
        Assert.Contains("lbl_Player_Level: \"1\"", Tap("show BarraManager"));

        // The tabs exclusively show their panel, and only the chosen tab gets spr_selected.
        Tap("PlayerPanelHandler.LeaderClick");
        Assert.True(p.pnl_Leaderboard.activeSelf);
        Assert.False(p.pnl_Achievements.activeSelf);
        Assert.Same(p.spr_selected, p.btn_Leaderboard.GetComponent<Image>().sprite);
        Tap("PlayerPanelHandler.SettingsClick");
        Assert.False(p.pnl_Leaderboard.activeSelf || p.pnl_Achievements.activeSelf);
        Assert.Same(p.spr_selected, p.btn_Settings.GetComponent<Image>().sprite);
        Assert.False(p.moreGamesPanel.activeSelf);
        Tap("PlayerPanelHandler.OnMoreGamesClick");
        Assert.True(p.moreGamesPanel.activeSelf);
    }

    [Fact]
    public void LinkingFacebookTakesItsNameAndPictureAndACancelledLoginRemovesTheOverlay()
    {
        var p = Panel();
        // The next login is cancelled: the overlay must go and nothing is linked.
        SA_FB.CancelNextLogin = true;
        Tap("PlayerPanelHandler.LoginFacebookClick");
        Assert.False(Loading);
        Assert.Null(Me["fbUser"]);
        Assert.True(p.btn_Facebook_Login.activeSelf);

        // The second attempt completes and takes the Facebook name everywhere.
        Tap("PlayerPanelHandler.LoginFacebookClick");
        Assert.Equal(FbUser, (string)Me["fbUser"]);
        Assert.Equal(FbName, (string)Me["displayName"]);
        Assert.Equal(FbName, PlayerData.Instance.name);
        Assert.Contains("lbl_Player_Name: \"" + FbName + "\"", Tap("show BarraManager"));
        Assert.Contains("txt_playerName: \"" + FbName + "\"", Tap("show PlayerPanelHandler"));
        Assert.NotNull(FacebookManager.userImage);
        Assert.False(p.btn_Facebook_Login.activeSelf);
        Assert.True(p.btn_Facebook_LogOut.activeSelf);
        Assert.False(Loading);
    }

    [Fact]
    public void AFacebookUserLinkedToAnotherAccountCanLoadThatAccount()
    {
        // Server state: another account already linked to the sign-in stand-in's Facebook user.
        string other = PlayFabServer.CreateAccount(null);
        // This account has the same Facebook user and a tutorial_step, and a restart into it lands
        // on MainMenu.
        PlayFabServer.Account(other)["fbUser"] = FbUser;
        PlayFabServer.SetStat(PlayFabServer.Account(other), "tutorial_step", 1);
        Panel();
        Tap("PlayerPanelHandler.LoginFacebookClick");
        Assert.Contains("lbl_title: \"" + LocalizedString.GetText("lbl_facebookrecovery_title") + "\"", Tap("show PopUpHandler"));
        // Nothing is linked to the current account while the choice is pending.
        Assert.Null(Me["fbUser"]);
        // Choosing the other account, then OK, asks the app to quit; the next start loads that
        // account.
        Click(LocalizedString.GetText("lbl_facebookrecovery_btn2"));
        Click(LocalizedString.GetText("lbl_ok"));
        Assert.True(EngineHost.QuitRequested);

        Restart();
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(other, PlayerData.Instance.playerId);
    }

    [Fact]
    public void LoggingOutOfFacebookAsksFirstThenUnlinksAndRestoresTheGuest()
    {
        var p = Panel();
        Tap("PlayerPanelHandler.LoginFacebookClick");
        Tap("PlayerPanelHandler.LogOutFBClick");
        // Cancelling keeps the link.
        Click(LocalizedString.GetText("lbl_facebooklogout_cancel"));
        Assert.Equal(FbUser, (string)Me["fbUser"]);

        Tap("PlayerPanelHandler.LogOutFBClick");
        // Confirming unlinks and resets the name, the avatar URL and the icon to the guest's.
        Click(LocalizedString.GetText("btn_confirm"));
        Assert.Null(Me["fbUser"]);
        Assert.False(SA_FB.IsLoggedIn);
        string guest = "Guest-" + PlayerData.Instance.playerId;
        Assert.Contains("txt_playerName: \"" + guest + "\"", Tap("show PlayerPanelHandler"));
        Assert.Equal(guest, (string)Me["displayName"]);
        Assert.Equal("", (string)Me["avatarUrl"]);
        Assert.Same(PlayfabManager.ProfileDefaultIcon, Find<BarraManager>().Profile.sprite);
        Assert.True(p.btn_Facebook_Login.activeSelf);
        Assert.False(Loading);
    }

    [Fact]
    public void SoundAndMusicGoOffOnTheFirstTapAndStaySoNextStart()
    {
        var p = Panel();
        // The first tap on each toggle turns it off.
        Tap("PlayerPanelHandler.SFXClick");
        Tap("PlayerPanelHandler.MusicClick");
        // The default of 1 makes these checks fail if the key was never written.
        Assert.Equal(0, PlayerPrefs.GetInt("sfx_volume", 1));
        Assert.Equal(0, PlayerPrefs.GetInt("music_volume", 1));
        Assert.Same(p.SFXOff, p.btn_SFX.sprite);
        Assert.Same(p.MusciOff, p.btn_Music.sprite);
        Assert.False(AudioManager.sfxOn);
        Assert.False(AudioManager.instance.musicSource.isPlaying);

        // The preferences outlast Restart.
        Restart();
        p = Panel();
        Assert.False(AudioManager.sfxOn);
        Assert.Same(p.SFXOff, p.btn_SFX.sprite);
        // One more tap turns the music back on and plays it.
        Tap("PlayerPanelHandler.MusicClick");
        Assert.Same(p.MusicOn, p.btn_Music.sprite);
        Assert.True(AudioManager.instance.musicSource.isPlaying);
    }

    [Fact]
    public void GooglePlayAchievementsAndCreditsOpen()
    {
        Panel();
        Tap("PlayerPanelHandler.GamecenterClick");
        Assert.True(Logged("Achievements UI shown"));
        Tap("PlayerPanelHandler.CreditsClick");
        string credits = Tap("show CreditsPnl");
        Assert.Contains("[on ] panel", credits);
        Assert.Contains("Thanks for playing!", credits);
    }

    [Fact]
    public void AReachedAchievementIsCollectedOnceTheServerAgreesElseTheButtonComesBack()
    {
        // Server state: the city and multiplayer achievements reached (their saved values).
        LoginAsGuest();
        // Both achievements have been reached and neither has been collected.
        string reached = "{\"stats\":[{\"type\":\"Vinci_X_CityY\",\"subType\":0,\"value\":1},{\"type\":\"Vinci_X_ModeY\",\"subType\":1,\"value\":1}],\"collected\":[]}";
        PlayFabServer.SetData(Me, "achievement", reached);
        PlayFabServer.Save();
        // Saved and restarted so that the panel loads them at startup.
        Restart();
        Panel();
        var rows = Find<AchievementHandler>().listHolder.GetComponentsInChildren<AchievementPrefab>();
        Assert.True(rows[0].btnCollect.gameObject.activeSelf && rows[1].btnCollect.gameObject.activeSelf);

        int c1 = PlayFabServer.Balance(Me, "C1");
        // The server no longer counts the city race: status 400.
        PlayFabServer.SetData(Me, "achievement", reached.Replace("\"value\":1},{", "\"value\":0},{"));
        rows[0].btnCollect.onClick.Invoke();
        Tap("settle");
        Assert.Contains("Not able to collect achievement.", Tap("show PopUpHandler"));
        // A refused collect brings the button back and pays nothing.
        Assert.True(rows[0].btnCollect.gameObject.activeSelf);
        Assert.Equal(c1, PlayFabServer.Balance(Me, "C1"));

        rows[1].btnCollect.onClick.Invoke();
        Tap("settle");
        Assert.True(Find<AchievementHandler>().collectPopup.gameObject.activeSelf);
        // The server pays 100 C1 for the second achievement.
        Assert.Equal(c1 + 100, PlayFabServer.Balance(Me, "C1"));
        Click("CollectPopup/buttonPopUpPnl");
        // The client wallet shows the coins once the popup is closed.
        Assert.Equal(c1 + 100, PlayerData.Instance.curr1);
        rows = Find<AchievementHandler>().listHolder.GetComponentsInChildren<AchievementPrefab>();
        Assert.Equal("1/1", rows[1].lbl_progress.text);
        Assert.False(rows[1].btnCollect.gameObject.activeSelf);
        Assert.Contains("\"collected\":[2]", PlayFabServer.GetData(Me, "achievement"));
    }

    [Fact]
    public void FacebookFriendsAreListedOnceLoggedInAndTheInviteDialogOpens()
    {
        // The local Facebook user's friends: Player/settings.json.
        Panel();
        Tap("PlayerPanelHandler.LeaderClick");
        // Before a Facebook login the friend load fails and is logged.
        Assert.True(Logged("[FRIEND HANDLER] Ops, friends data load failed"));
        Tap("PlayerPanelHandler.LoginFacebookClick");
        // Switching tabs and back reloads the leaderboard after the login.
        Tap("PlayerPanelHandler.AchiveClick");
        Tap("PlayerPanelHandler.LeaderClick");
        string friends = Tap("show FriendHandler");
        Assert.Contains("\"Mia Torres\"", friends);
        Assert.Contains("\"Nora Quinn\"", friends);
        Assert.False(Loading);
        Tap("FriendHandler.OnFriendsInviteClick");
        Assert.True(Logged("[FB] AppInvite https://play.google.com/store/apps/details?id=com.example.sampleapp"));
    }

    [Fact]
    public void SharingOnFacebookOpensTheShareDialog()
    {
        LoginAsGuest();
        Tap("BtnGeneric.BtnShare");
        Assert.True(Logged("Shared to Facebook: '" + LocalizedString.GetText("lbl_share_text") + "'"));
    }

    [Fact]
    public void TheGalleryNeedsThePermissionWhichIsAskedFor()
    {
        Panel();
        Tap("MyPermissionCheck.OnBrowseGalleryButtonPress");
        // Without the permission, browsing is refused; granting hides the Permission panel, and
        // browsing then goes ahead.
        Assert.True(Logged("Missing permission to browse device gallery"));
        Tap("MyPermissionCheck.OnGrantButtonPress");
        Assert.False(Find<MyPermissionCheck>().Permission.activeSelf);
        Tap("MyPermissionCheck.OnBrowseGalleryButtonPress");
        Assert.True(Logged("Browsing Gallery..."));
    }
}
