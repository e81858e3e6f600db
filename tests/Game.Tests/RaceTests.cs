using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BAG.SXMobile;
using CrankcaseAudio.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Racing;

/// <summary>The player's taps in a race, shared by the race and end-of-race tests.</summary>
static class Racing
{
    static int seen;

    /// <summary>From MainMenu: career, the first city, the race button of that type; through Loading to Core.</summary>
    public static void CareerRace(string raceType)
    {
        GameTest.Tap("PaddockHandler.GotoCareer");
        GameTest.ClickText("Anaheim");
        GameTest.ClickText(raceType);
        Assert.Equal("Core", GameTest.Scene);
        Mark();
    }

    /// <summary>Later waits look at the log from here on.</summary>
    public static void Mark() { seen = EngineHost.Log.Count; }

    /// <summary>Lets frames pass until the log shows text (a line logged since the last wait).</summary>
    public static void Until(string text)
    {
        for (int n = 0; n < 3000; n++)
        {
            for (; seen < EngineHost.Log.Count; seen++)
                if (EngineHost.Log[seen].Contains(text)) { seen++; return; }
            EngineHost.RunFrame();
        }
        throw new Exception("never logged: " + text);
    }

    /// <summary>A touch on a race button, with no frame passing (as fast as a thumb).</summary>
    public static void Touch(string method) { GameTest.Tap("call ButtonsController." + method); }

    /// <summary>
    /// Rides as a player who watches the sections and touches `late` frames after each shows: throttle at the start,
    /// released at the jump and curve starts, taken again at their ends, whip in the air and on bumps, boost after
    /// the jump. Ends on the results.
    /// </summary>
    public static void Ride(int late)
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
        ToResults();
    }

    /// <summary>Throttle held all the way, no timing: slower than the opponents and the goal.</summary>
    public static void Hold()
    {
        Touch("AccDown");
        ToResults();
    }

    public static void ToResults()
    {
        Until("Race ended");
        GameTest.Tap("settle");
        Assert.Equal("EndGameNew", GameTest.Scene);
    }
}

public class RaceTests : GameTest
{

    void StartCareerRace(string raceType)
    {
        LoginAsGuest();
        CareerRace(raceType);
    }

    static int Count(string text) { return EngineHost.Log.Count(l => l.Contains(text)); }

    [Fact]
    public void ACareerRaceFromMainMenuIsWonByGoodTimingAgainstAHeadStart()
    {
        var scenes = new List<string>();
        SceneManager.activeSceneChanged += (a, b) => scenes.Add(b.name);
        StartCareerRace("Endurance");
        Assert.Equal(new[] { "Loading", "Core" }, scenes.Skip(scenes.IndexOf("MainMenu") + 1));
        Assert.True(Logged("[INIT] Loaded track data: T_1"));
        var hub = RaceControlHub.Instance;
        Assert.Equal("RiderData_m_00", hub.PlayerCtrl.bikeBuilder.Rider.name);
        Assert.Equal("RiderData_m_02", hub.OpponentCtrl.bikeBuilder.Rider.name);
        Assert.Equal(RaceStatus.Ongoing, hub.RaceCtrl.RaceStatus);
        var gate = EngineHost.AllObjects.First(o => o.name == "Gate").GetComponent<Animator>();
        Assert.True(gate.GetBool("open"));
        gate.SetBool("open", false);                      // the trigger taken by the gate's animation

        // The opponent starts first (the overtaking race); the player's bike follows its spline 2 s later, and
        // the gates, already open, are not triggered again.
        Assert.True(hub.OpponentCtrl.Position > 0);
        Assert.Equal(0f, hub.PlayerCtrl.Position);
        EngineHost.RunFrames(70);
        Assert.True(hub.PlayerCtrl.Position > 0);
        Assert.False(gate.GetBool("open"));
        Assert.Same(hub.TrackCtrl.TrackSections[0].Spline, hub.PlayerCtrl.Spline);

        // Good timing (about 0.13 s after each section shows) overtakes it.
        Ride(4);
        Assert.True(CoreGameplayData.Win);
        Assert.InRange(CoreGameplayData.raceTime, 20f, CoreGameplayData.opponentRaceTime);
        Assert.Contains("left_time: \"" + UtilClass.FloatTimeToString(CoreGameplayData.raceTime) + "\"", Tap("show EndGameHandlerExtended"));
    }

    [Fact]
    public void ThrottleTimingAtJumpsAndCurvesSetsTheBonusesAndALateTapIsIgnored()
    {
        StartCareerRace("Sprint");
        var bike = RaceControlHub.Instance.PlayerCtrl;
        Touch("AccDown");
        Until("Section JumpStart");
        Touch("AccUp");
        Assert.True(Logged("Jump start: perfect"));
        Assert.Equal(1.2f, bike.SpeedMultiplier);
        Assert.Equal(3f, bike.BoostMultiplier);
        // The section's tap is judged: more taps in it change nothing.
        Touch("AccDown");
        Touch("AccUp");
        Assert.Equal(1.2f, bike.SpeedMultiplier);
        Assert.Equal(1, Count("Jump start:"));

        // The whip in the air fills the boost (3 a frame after a perfect take-off).
        Until("Section JumpMiddel");
        Touch("WhipDown");
        EngineHost.RunFrames(10);
        Assert.Equal(30f, bike.Stats.ActualBoost);

        Until("Section JumpEnd");
        EngineHost.RunFrames(5);
        Touch("AccDown");
        Assert.True(Logged("Jump end: good"));
        Assert.Equal(1.5f, bike.AccMultiplier);

        // The boost burns and lifts the speed over the bike's top speed.
        float boost = bike.Stats.ActualBoost;
        Touch("BoostDown");
        EngineHost.RunFrames(30);
        Assert.InRange(bike.Stats.ActualBoost, 0.1f, boost - 20f);
        Assert.True(RaceControlHub.Instance.PlayerSpeed > bike.Stats.MaxSpeed);

        // No release at the curve: a miss after 0.5 s, and the release after it is ignored.
        Until("Section CurveStart");
        EngineHost.RunFrames(16);
        Assert.True(Logged("Curve start: miss"));
        Assert.Equal(0.8f, bike.GripMultiplier);
        Touch("AccUp");
        Assert.Equal(0.8f, bike.GripMultiplier);
        Assert.Equal(1, Count("Curve start:"));
    }

    [Fact]
    public void TheBikesAnimateSoundAndSpinTheirWheelsOnlyInTheRace()
    {
        LoginAsGuest();
        // The menu's bike: its dirt is stopped outside the race.
        Assert.All(Find<LoadPlayerMenuBike>().GetComponentsInChildren<WeelRotationHandler>().Where(w => w.isDirtParticle), w => Assert.False(w.DirtParticle.isPlaying));
        CareerRace("Sprint");
        var hub = RaceControlHub.Instance;
        Touch("AccDown");
        // The crowd's flashes that stayed light up within 3 s.
        var lights = EngineHost.AllObjects.Select(o => o.GetComponent<FlashFx>()).Where(f => f != null).Select(f => f._light).ToList();
        Assert.NotEmpty(lights);
        float dark = 99, flash = 0;
        for (int n = 0; n < 90; n++)
        {
            EngineHost.RunFrame();
            dark = Mathf.Min(dark, lights.Min(l => l.range));
            flash = Mathf.Max(flash, lights.Max(l => l.range));
        }
        Assert.Equal(0f, dark);
        Assert.True(flash > 0);

        foreach (var bike in new[] { hub.PlayerCtrl, hub.OpponentCtrl })
        {
            Assert.True(bike.AnimBike.GetFloat("speed") > 0);
            Assert.Equal(bike.AnimBike.GetFloat("speed"), bike.AnimRider.GetFloat("speed"));
            var engine = (REVEnginePlayer)typeof(AnimationHandler).GetField("engineSimulator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bike.animationHandler);
            Assert.Equal(REVEnginePlayer.eState.Running, engine.State);
            Assert.Equal(2f, engine.Throttle);
            Assert.True(engine.Velocity > 0);
            Assert.True(engine.Rpm > 0);
            var wheel = bike.GetComponentsInChildren<WeelRotationHandler>().First(w => w.isDirtParticle);
            Assert.NotEqual(Quaternion.identity, wheel.transform.localRotation);
            Assert.True(wheel.DirtParticle.emissionRate > 0);
        }

        // In the air: the jump triggers, and no dirt.
        Until("Section JumpMiddel");
        EngineHost.RunFrame();
        Assert.True(hub.PlayerCtrl.AnimRider.GetBool("jumpMiddle"));
        Assert.Equal(0f, hub.PlayerCtrl.GetComponentsInChildren<WeelRotationHandler>().First(w => w.isDirtParticle).DirtParticle.emissionRate);
    }

    [Fact]
    public void AGoalTimeRaceIsWonWithinItsGoalAndThePodiumShowsTheResult()
    {
        // Throttle held all the way (28.5 s): over the 27 s goal.
        StartCareerRace("Time attack");
        Touch("AccDown");
        Until("Camera 10 active");
        var podium = Find<EndGameStage>().GetComponentInChildren<BikeBuilder>();
        Assert.True(podium.AnimatorRider.GetBool("raceEnd"));
        Assert.False(podium.AnimatorRider.GetBool("victory"));
        ToResults();
        Assert.False(CoreGameplayData.Win);
        Assert.InRange(CoreGameplayData.raceTime, 27.01f, 30f);

        // Timed taps: under the goal, a win.
        Tap("EndGameHandlerExtended.ReplayPress");
        Ride(9);
        Assert.True(CoreGameplayData.Win);
        Assert.InRange(CoreGameplayData.raceTime, 20f, 27f);
    }

    [Fact]
    public void PauseShowsThePanelWhileTheRaceGoesOnAndHomeLeavesIt()
    {
        StartCareerRace("Sprint");
        ClickText("Pause");
        Assert.Contains("[on ] PausaPanel", Tap("show PausaManager"));
        float time = RaceControlHub.Instance.RaceCtrl.RaceTime;
        Tap("frames 30");
        Assert.True(RaceControlHub.Instance.RaceCtrl.RaceTime > time);
        ClickText("Resume");
        Assert.Contains("[off] PausaPanel", Tap("show PausaManager"));
        ClickText("Pause");
        ClickText("Home");
        Assert.Equal("MainMenu", Scene);
    }

    [Fact]
    public void TheDebugLabelsShowTheRaceValues()
    {
        StartCareerRace("Sprint");
        Assert.Contains("label: \"Speed: ", Tap("show _AccSpeedLabel"));
        Assert.Contains("Max Speed:18\nAcc: ", Tap("show _AccSpeedLabel"));
        Assert.Contains("label: \"On track section: None\"", Tap("show _TrackSectionTypeLabel"));
        Touch("AccDown");
        Until("Section JumpMiddel");
        Touch("WhipDown");
        Tap("frames 5");
        Assert.Contains("label: \"On track section: JumpMiddel\"", Tap("show _TrackSectionTypeLabel"));
        Assert.Contains("label: \"Boost: ", Tap("show _BoostValueLabel"));
        Assert.DoesNotContain("label: \"Boost: 0\"", Tap("show _BoostValueLabel"));
        Assert.Contains("speedText: \"Speed: 0Km/h\"", Tap("show BikeSpeedText"));
        Assert.Equal(30, Application.targetFrameRate);
        Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("[E]"));
    }
}
