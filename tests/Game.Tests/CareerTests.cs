using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Career and the loading screen.</summary>
public class CareerTests : GameTest
{

    /// <summary>Taps a race button and stops on the loading screen's first frame (the next one loads Core).</summary>
    LoadingHandler TapIntoLoading(string raceType)
    {
        int n = ButtonIndex("RaceParentObj/RaceBtn", raceType);
        PlayerHost.ActiveButtons()[n - 1].onClick.Invoke();
        Assert.Equal("Loading", Scene);
        EngineHost.RunFrame();
        return Find<LoadingHandler>();
    }

    static CareerPrefabHandler[] Cities()
    {
        return EngineHost.AllObjects.Select(g => g.GetComponent<CareerPrefabHandler>()).Where(c => c != null).ToArray();
    }

    void OpenCity(string city)
    {
        Tap("PaddockHandler.GotoCareer");
        Click("CityParentObj/CareerCityBtn", city);
    }

    [Fact]
    public void CareerShowsCityCardsWithRacesWonProgressAndTheLockAboveThePlayersLevel()
    {
        LoginAsGuest();
        // Arranged on the server: two of Anaheim's races won.
        PlayFabServer.SetData(Me, "races_won", "[0,1]");
        PlayFabServer.Save();
        Restart();
        LoginAsGuest();

        Tap("PaddockHandler.GotoCareer");
        string career = Tap("show CareerMenuHandler");
        Assert.Contains("title: \"Supercross Cup\"", career);
        Assert.Contains("progression: \"25.0%\"", career);        // 2 of 8 races in a 2-city championship
        var cities = Cities().ToDictionary(c => c.Data.name);
        Assert.Equal("Completed 2/4", cities["Anaheim"].lbl_complete.text);
        Assert.False(cities["Anaheim"].img_Block.gameObject.activeSelf);
        Assert.Equal("Completed 0/4", cities["Houston"].lbl_complete.text);
        Assert.True(cities["Houston"].img_Block.gameObject.activeSelf);   // level 3 city, player level 1
        Assert.Equal("3", cities["Houston"].lbl_Level.text);

        // The championship button (it needs its handler on the prefab) selects it again.
        Click("ChampionshipParentObj/CareerChampionshipBtn", "Supercross Cup");
        Assert.Equal(2, Cities().Count(c => c.gameObject.activeInHierarchy));
    }

    [Fact]
    public void CityCardOpensItsRaceList()
    {
        LoginAsGuest();
        OpenCity("Anaheim");
        string races = Tap("show CareerRaceMenuHandler");
        Assert.Contains("(active)", races);
        Assert.Contains("City: \"Anaheim\"", races);
        Assert.Contains("Championship: \"Supercross Cup\"", races);
        foreach (var type in new[] { "Sprint", "Endurance", "Time attack", "Special" })
            Assert.Contains("RaceBtn(Clone)/RaceTypeName: \"" + type + "\"", races);
        Assert.Equal("City01_Thumb", Find<CareerRaceMenuHandler>().img_City.sprite.name);
    }

    [Fact]
    public void RaceButtonPaysTheEntryAndLoadsTheRaceUnlessLockedOrShortOfEnergy()
    {
        LoginAsGuest();
        int energy = PlayFabServer.Balance(Me, "EN");

        // Houston's races need level 3: the tap does nothing.
        OpenCity("Houston");
        Click("RaceParentObj/RaceBtn", "Sprint");
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(energy, PlayFabServer.Balance(Me, "EN"));

        // Arranged on the server: no energy left, so the entry is refused.
        PlayFabServer.AddCurrency(Me, "EN", -energy);
        Tap("PlayerData.updateMoney");
        Click("CityParentObj/CareerCityBtn", "Anaheim");
        Click("RaceParentObj/RaceBtn", "Sprint");
        Assert.Equal("MainMenu", Scene);
        Assert.True(Logged("[POPUP INAPP HANDLER] Missing 1 EN"));

        PlayFabServer.AddCurrency(Me, "EN", energy);
        Tap("PlayerData.updateMoney");
        Click("PopUpHandler/Popup/btn1");
        Click("RaceParentObj/RaceBtn", "Sprint");
        Assert.Equal("Core", Scene);
        Assert.Equal(RaceType.singleplayer, CoreGameplayData.CurrentRaceType);
        Assert.Equal(0, CoreGameplayData.CurrentRaceData.id);
        Assert.Equal(energy - 1, PlayFabServer.Balance(Me, "EN"));
    }

    [Fact]
    public void LoadingScreenShowsTheOpponentTheGoalTimeOrTheTimeToBeatThenLoadsCore()
    {
        LoginAsGuest();
        OpenCity("Anaheim");
        var loading = TapIntoLoading("Sprint");
        Assert.Equal("Sprint", loading.inforace.text);
        Assert.Equal("Anaheim", loading.infocity.text);
        var opp = BikeData.objectList[CoreGameplayData.CurrentRaceData.id_opponent];
        Assert.Equal(opp.number + " " + opp.surname, loading.infochamp.text);   // "21 Miller"
        Assert.Equal(opp.manufacturer + "\n" + opp.model, loading.infobike.text);
        PlayerHost.Settle();
        Assert.Equal("Core", Scene);

        // The goal time shows its milliseconds with three digits (83.05 s was shown as "1:23.50").
        Tap("scene MainMenu");
        SinglePlayerRacesData.objectList[2].goal_id = 83.05f;        // the table as the game reads it
        OpenCity("Anaheim");
        loading = TapIntoLoading("Time attack");
        Assert.Equal("Time attack", loading.inforace.text);
        Assert.Equal("1:23.050", loading.infochamp.text);
        Assert.Equal("Time to beat", loading.infolbl.text);
        PlayerHost.Settle();

        // The time challenge: its rider and the best time on the board. Arranged on the server: a rival's time.
        Tap("scene MainMenu");
        PlayFabServer.SetStat(PlayFabServer.Account(PlayFabServer.CreateAccount("rival")), "time_challenge_racetime", -28450);
        Tap("PaddockHandler.GotoTime");
        Find<TimeChallengeHandler>().BtnRace();
        Assert.Equal("Loading", Scene);
        EngineHost.RunFrame();
        loading = Find<LoadingHandler>();
        Assert.Equal("Time challenge", loading.inforace.text);
        Assert.Equal(TimeChallengeHandler.FloatToTimeUI("-28450"), loading.infochamp.text);
        var rider = BikeData.objectList[TimeChallengeManager.CurrentChallenge.bikeData.ID];
        Assert.Equal((rider.name + " " + rider.surname).ToUpper(), loading.infocity.text);   // "RYAN CLARK"
        PlayerHost.Settle();
        Assert.Equal("Core", Scene);
    }
}
