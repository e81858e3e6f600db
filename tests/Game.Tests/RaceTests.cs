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

    void Click(string text)
    {
        var line = Tap("buttons").Split('\n').First(l => l.Contains("\"" + text));
        Tap("click " + line.Split(':')[0]);
    }

    int seen;
    /// <summary>Lets frames pass until the log shows text (a new line since the last wait).</summary>
    int Until(string text, int cap = 3000)
    {
        for (int n = 0; n < cap; n++)
        {
            for (; seen < EngineHost.Log.Count; seen++)
                if (EngineHost.Log[seen].Contains(text)) { seen++; return n; }
            EngineHost.RunFrame();
        }
        throw new Exception("never logged: " + text);
    }

    [Fact]
    public void Explore()
    {
        LoginAsGuest();
        var opp = Environment.GetEnvironmentVariable("OPP");
        if (opp != null) { SinglePlayerRacesData.objectList[1].id_opponent = opp.Split(',')[0]; SinglePlayerRacesData.objectList[1].rarity_opponentBike = int.Parse(opp.Split(',')[1]); }
        Tap("PaddockHandler.GotoCareer");
        Click("Anaheim");
        Click(Environment.GetEnvironmentVariable("RACE") ?? "Sprint");
        Assert.Equal("Core", Scene);
        seen = EngineHost.Log.Count;
        string mode = Environment.GetEnvironmentVariable("MODE") ?? "tap";
        int d = int.Parse(Environment.GetEnvironmentVariable("D") ?? "0");
        Func<string, string> tap = s => { EngineHost.RunFrames(d); return mode == "tap" ? Tap(s) : Call(s); };
        output.WriteLine(tap("ButtonsController.AccDown"));
        output.WriteLine("JS " + Until("Section JumpStart"));
        output.WriteLine(tap("ButtonsController.AccUp"));
        output.WriteLine("JM " + Until("Section JumpMiddel"));
        output.WriteLine(tap("ButtonsController.WhipDown"));
        output.WriteLine("JE " + Until("Section JumpEnd"));
        output.WriteLine(tap("ButtonsController.AccDown"));
        output.WriteLine(tap("ButtonsController.BoostDown"));
        output.WriteLine("CS " + Until("Section CurveStart"));
        output.WriteLine(tap("ButtonsController.AccUp"));
        output.WriteLine("CE " + Until("Section CurveEnd"));
        output.WriteLine(tap("ButtonsController.AccDown"));
        output.WriteLine("B " + Until("Section Bumps"));
        output.WriteLine(tap("ButtonsController.WhipDown"));
        output.WriteLine("E " + Until("Race ended"));
        EngineHost.RunFrames(300);
        foreach (var l in EngineHost.Log.Where(l => l.Contains("CONTROLLER]") || l.Contains("Race")|| l.Contains("SEQ"))) output.WriteLine(l);
        output.WriteLine(Scene + " win " + CoreGameplayData.Win + " " + CoreGameplayData.raceTime + " opp " + CoreGameplayData.opponentRaceTime);
    }

    string Call(string s)
    {
        var b = Find<ButtonsController>();
        typeof(ButtonsController).GetMethod(s.Split('.')[1]).Invoke(b, null);
        return s + " at " + Time.time;
    }
}
