using System;
using System.Linq;
using BAG.SXMobile;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class RaceTests : GameTest
{
    readonly ITestOutputHelper output;
    public RaceTests(ITestOutputHelper o) { output = o; }

    /// <summary>From MainMenu: career, the first city, the race button of that type; through Loading to Core.</summary>
    void StartCareerRace(string raceType)
    {
        LoginAsGuest();
        Tap("PaddockHandler.GotoCareer");
        Click("Anaheim");
        Click(raceType);
        Assert.Equal("Core", Scene);
        seen = EngineHost.Log.Count;
    }

    void Click(string text)
    {
        var line = Tap("buttons").Split('\n').First(l => l.Contains("\"" + text));
        Tap("click " + line.Split(':')[0]);
    }

    int seen;

    /// <summary>Lets frames pass until the log shows text (a line logged since the last wait).</summary>
    void Until(string text, int cap = 3000)
    {
        for (int n = 0; n < cap; n++)
        {
            for (; seen < EngineHost.Log.Count; seen++)
                if (EngineHost.Log[seen].Contains(text)) { seen++; return; }
            EngineHost.RunFrame();
        }
        throw new Exception("never logged: " + text);
    }

    /// <summary>A touch on a race button, with no frame passing (as fast as a thumb).</summary>
    void Touch(string method) { Tap("call ButtonsController." + method); }

    /// <summary>
    /// Rides as a player who watches the sections and touches `late` frames after each shows: throttle at the start,
    /// released at the jump and curve starts, taken again at their ends, whip in the air and on bumps, boost after
    /// the jump. Ends at EndGameNew.
    /// </summary>
    void Ride(int late)
    {
        Action<string, string> at = (section, method) => { Until("Section " + section); EngineHost.RunFrames(late); Touch(method); };
        Touch("AccDown");
        at("JumpStart", "AccUp");
        at("JumpMiddel", "WhipDown");
        at("JumpEnd", "AccDown");
        Touch("BoostDown");
        at("CurveStart", "AccUp");
        at("CurveEnd", "AccDown");
        at("Bumps", "WhipDown");
        Until("Race ended");
        Tap("settle");
    }

    [Theory]
    [InlineData("Time attack", -1)]
    [InlineData("Time attack", 0)]
    [InlineData("Time attack", 4)]
    [InlineData("Time attack", 9)]
    [InlineData("Time attack", 14)]
    [InlineData("Endurance", 0)]
    [InlineData("Endurance", 9)]
    [InlineData("Sprint", 9)]
    [InlineData("Special", 9)]
    public void Measure(string type, int late)
    {
        StartCareerRace(type);
        if (late < 0) { Touch("AccDown"); Until("Race ended"); Tap("settle"); }
        else Ride(late);
        output.WriteLine(type + " " + late + " " + Scene + " win " + CoreGameplayData.Win + " " + CoreGameplayData.raceTime + " opp " + CoreGameplayData.opponentRaceTime);
        foreach (var l in EngineHost.Log.Where(l => l.StartsWith("[E]"))) output.WriteLine(l);
    }
}
