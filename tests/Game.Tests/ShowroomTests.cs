using System.Linq;
using UnityEngine;
using Xunit;

public class ShowroomTests : GameTest
{
    static GameObject Live(string name)
    {
        return EngineHost.AllObjects.FirstOrDefault(g => g.name == name);
    }

    [Fact]
    public void ShowroomShowsTheCrateThatOpensAndTurnsWithADrag()
    {
        LoginAsGuest();
        Tap("PaddockHandler.Showroom");
        Assert.Equal("Showroom", Scene);
        // The crate is a live copy of the bundle's Crate01 on the turning scenery.
        Assert.Contains("[on ] Crate01(Clone)", Tap("show MenuRotateAmbient"));
        Assert.Equal("Ambient", Live("Crate01(Clone)").transform.parent.name);

        Tap("CrateManager.onCrateOpen");
        Assert.Contains("Ambient/Crate01(Clone) plays \"Armature|Aperture\"", Tap("show MenuRotateAmbient"));

        // Without a touch it drifts 0.1 degree a frame; a drag of 300 pixels to the left turns it 30 degrees at once.
        Transform ambient = Find<MenuRotateAmbient>().transform;
        float before = ambient.eulerAngles.y;
        EngineHost.Drag(-300f);
        EngineHost.RunFrame();
        Assert.Equal(before + 30f, ambient.eulerAngles.y, 2);

        // Instancer lines up the crates along its offset.
        Assert.Equal(new Vector3(2f, 0f, 0f), Live("Crate02(Clone)").transform.position);
    }

    [Fact]
    public void TrackEditorBuildsTheTileListAndTheCameraFollowsTheBikeAlongTheWaypoints()
    {
        Restart("TrackEditor");
        string track = Tap("show TrackEditor");
        Assert.Contains("Start(Clone)\n  [on ] Flat(Clone)\n  [on ] Jump(Clone)\n  [on ] Flat(Clone)\n  [on ] End(Clone)", track);
        // Each tile begins where the previous one ends: 10 + 10 + 20 + 10.
        var tiles = Find<TrackEditor>().transform.Cast<Transform>().Select(t => t.position.x).ToArray();
        Assert.Equal(new[] { 0f, 10f, 20f, 40f, 50f }, tiles);
        Assert.Equal(Enumerable.Range(0, 8).Select(i => i.ToString()), Find<TrackEditor>().CameraWayPoints.Select(w => w.name));

        // Between waypoints, up to the last one, the camera stays DistanceX (1) behind the bike (as of the frame's
        // start): the bike stops at 60, the camera at 59.
        Tap("frames 60");
        Transform camera = Find<CameraMoveWaypoint>().transform, bike = Find<BikePoss>().transform;
        Assert.InRange(bike.position.x, 20f, 40f);
        Assert.InRange(camera.position.x, bike.position.x - 1.34f, bike.position.x - 1f);
        Assert.Equal(new Vector3(0f, 3f, -10f), new Vector3(0f, camera.position.y, camera.position.z));
        Tap("frames 150");
        Assert.Equal(60f, bike.position.x, 3);
        Assert.Contains("position (59.0, 3.0, -10.0)", Tap("show CameraMoveWaypoint"));
    }

    [Fact]
    public void CurvyTestsControllerRidesItsSplineAndLogsTheSegment()
    {
        Restart("CurvyTests");
        Tap("frames 30");
        Assert.True(Find<_CurvyTestsController>().transform.position.x > 0f);
        Assert.True(Logged("Segment: CP0 (FluffyUnderware.Curvy.CurvySplineSegment)"));
    }
}
