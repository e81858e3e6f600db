using PlayFab;
using Xunit;

/// <summary>The data layer and the services the jobs rest on, through the game's own callers.</summary>
public class ServicesTests : GameTest
{
    [Fact]
    public void LoadingFillsTheTablesFromTheTitleDataAndTheCatalog()
    {
        LoginAsGuest();
        Assert.True(DataManager.Instance.isCatagolLoaded);
        Assert.True(DataManager.Instance.isPlayerdataLoaded);
        Assert.Equal("Chris", BikeData.objectList["m_14"].name);
        // BikeController reads a career race by its id.
        foreach (var race in SinglePlayerRacesData.objectList) Assert.Equal(race.Key, race.Value.id);
        // The single-player ad frequency is read from the title data and must be positive.
        Assert.True(PlayfabManager.AdInterstitialRacesSingle > 0);
    }

    [Fact]
    public void AGainThatCrossesTwoLevelsIsSavedOnTheServer()
    {
        LoginAsGuest();
        // From level 1 with 0 xp, twoLevels + 5 gives level 3 with 5 xp left.
        int twoLevels = PlayerData.XpForLEvelUp(1) + PlayerData.XpForLEvelUp(2);

        Assert.True(PlayerData.Instance.addXP(twoLevels + 5));
        // Settling lets the save reach the server.
        Tap("settle");

        Assert.Equal(3, PlayerData.Instance.level);
        Assert.Equal("3", PlayFabServer.GetData(Me, "playerlevel"));
        Assert.Equal("5", PlayFabServer.GetData(Me, "xp"));
    }

    [Fact]
    public void PopupsQueueAndEachButtonRunsItsActionThenTheNextShows()
    {
        LoginAsGuest();
        string ran = "";
        // Both popups are queued before settling; only each btn1 action runs, so "x" never does.
        PopUpHandler.ActivatePopup("First", "one", null, "Yes", () => ran += "1", "No", () => ran += "x");
        PopUpHandler.ActivatePopup("Second", "two", null, "Yes", () => ran += "2");
        Tap("settle");

        Assert.Contains("\"First\"", Tap("show PopUpHandler"));
        PopUpHandler.instance.btn1.onClick.Invoke();
        Tap("settle");
        Assert.Equal("1", ran);
        Assert.Contains("\"Second\"", Tap("show PopUpHandler"));
        PopUpHandler.instance.btn1.onClick.Invoke();
        Tap("settle");
        Assert.Equal("12", ran);
        Assert.False(PopUpHandler.PopupActive);
    }
}
