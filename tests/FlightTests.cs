/*
 * Checks flight: throttle steps and engine sound, control surfaces and their meshes, speed, HUD
 * colours, the elevation loss curve, the follow camera, terrain tile lookup and the push back off
 * the tiles. Several tests set the plane's pose or velocity directly and then wait 0.02 or 0.04 s
 * for the game to react.
 */
using UnityEngine;
using Xunit;

public class FlightTests
{
    [Fact]
    public void ThrottleStepsWithinRangeAndTheEngineFollows()
    {
        Play.Run("key H\nwait 0.1\nkey UpArrow");
        // One UpArrow shows 60; five more would make 110, but throttle stops at 100, and eleven
        // DownArrow presses from 100 stop at 0 rather than -10.
        Assert.Equal("60", Play.Local.throttleText.text);
        Assert.Equal(1.1f, Play.Local.propNoise.pitch, 3);
        Assert.Equal(0.4f, Play.Local.propNoise.volume, 3);
        Play.More("key UpArrow\nkey UpArrow\nkey UpArrow\nkey UpArrow\nkey UpArrow");
        Assert.Equal(100, Play.Local.throttle);
        for (int i = 0; i < 11; i++) Play.More("key DownArrow");
        Assert.Equal("0", Play.Local.throttleText.text);
    }

    [Theory]
    [InlineData("W", "Elevator", "elDown")]
    [InlineData("S", "Elevator", "elUp")]
    [InlineData("A", "Wing", "wLeft")]
    [InlineData("D", "Wing", "wRight")]
    [InlineData("Q", "Rudder", "rLeft")]
    [InlineData("E", "Rudder", "rRight")]
    public void ControlsShowTheirMeshAndTurnThePlane(string key, string part, string mesh)
    {
        Play.Run("key H\nwait 0.1");
        Quaternion before = Play.Local.transform.rotation;
        Play.More("hold " + key + " 25");
        Assert.Equal(mesh, Play.Part<MeshFilter>(part).mesh.name);
        // A turn can leave one of these two axes almost fixed, so a change in either one counts.
        Assert.True((before * Vector3.up - Play.Local.transform.up).magnitude > 0.01f || (before * Vector3.right - Play.Local.transform.right).magnitude > 0.01f);
        Play.More("wait 0.02");
        // One step after release the part shows its neutral mesh again.
        Assert.EndsWith("Neutral", Play.Part<MeshFilter>(part).mesh.name);
    }

    [Fact]
    public void MoreThrottleFliesFaster()
    {
        Play.Run("key H\nwait 0.1\nhold UpArrow 1\nwait 5");
        int fast = int.Parse(Play.Local.speedText.text);
        Play.Run("key H\nwait 0.1\nhold DownArrow 1\nwait 5");
        // The second Run starts afresh, so full throttle for 1 s should give a higher speed after
        // 5 s than minimum throttle.
        Assert.True(fast > int.Parse(Play.Local.speedText.text));
    }

    [Fact]
    public void HudColoursFollowSpeedAndAltitude()
    {
        Play.Run("key H\nwait 0.1");
        PlaneController pc = Play.Local;
        var cases = new (float speed, float height, Color speedColor, Color altColor)[]
        {
            (12, 500, Color.red, Color.white), (18, 1100, Color.yellow, Color.yellow), (50, 1200, Color.white, Color.red),
            (90, 500, Color.yellow, Color.white), (120, 500, Color.red, Color.white),
        };
        // The cases show speed red at 12 and 120, yellow at 18 and 90 and white at 50, and
        // altitude white at 500, yellow at 1100 and red at 1200.
        foreach (var c in cases)
        {
            pc.transform.position = new Vector3(0, c.height, 0);
            pc.rb.velocity = pc.transform.right * c.speed;
            Play.More("wait 0.02");
            Assert.Equal(c.speedColor, pc.speedText.color);
            Assert.Equal(c.altColor, pc.altitudeText.color);
        }
    }

    [Fact]
    public void ElevationLossesFallWithHeight()
    {
        Play.Run("key H\nwait 0.1");
        // Losses are 1 at height 0, half at 1060.9 and below 0.01 by 2000, with the second
        // argument held at 10.3.
        Assert.Equal(1, Play.Local.ElevationLosses(0, 10.3f), 3);
        Assert.Equal(0.5f, Play.Local.ElevationLosses(1060.9f, 10.3f), 3);
        Assert.True(Play.Local.ElevationLosses(2000, 10.3f) < 0.01f);
    }

    [Fact]
    public void CameraFollowsOrbitsResetsAndMirrors()
    {
        Play.Run("key H\nwait 1");
        Transform plane = Play.Local.transform, cam = Play.Local.cameraController.transform;
        // The camera rests about 19.5 m behind the plane along its negative right axis and 3.7 m
        // up.
        Vector3 behind = new Vector3(-19.53f, 3.74f, -0.96f);
        Assert.True((behind - plane.InverseTransformPoint(cam.position)).magnitude < 0.1f);
        // Orbiting with the right mouse button and D moves the camera off that spot, holding C
        // brings it back, and F mirrors it to the front.
        Play.More("hold Mouse1+D 50");
        Assert.True((behind - plane.InverseTransformPoint(cam.position)).magnitude > 0.5f);
        Play.More("hold C 1");
        Assert.True((behind - plane.InverseTransformPoint(cam.position)).magnitude < 0.1f);
        Play.More("hold F 2");
        Assert.True((new Vector3(20, 4, 0) - plane.InverseTransformPoint(cam.position)).magnitude < 0.1f);
    }

    [Fact]
    public void CameraNeverGoesBelowTerrainHeightPlusFive()
    {
        Play.Run("key H\nwait 0.1");
        Play.Local.transform.position = new Vector3(-500, 1, -500);
        Play.More("wait 0.02");
        // With the plane only 1 m up, the camera is held at height 5 rather than following it
        // down.
        Assert.Equal(5, Play.Local.cameraController.transform.position.y, 3);
    }

    [Fact]
    public void TerrainTilesAreFoundByName()
    {
        Play.Run("key H\nwait 0.1");
        CameraController cam = Play.Local.cameraController;
        // The tile covering (500, 0, 500) is named just Terrain, and the others by their corner; a
        // point on the x = -1000 edge is expected in the tile from -2000, and no tile covers x =
        // 1500.
        Assert.Equal("Terrain", cam.GetClosestCurrentTerrain(new Vector3(500, 0, 500)).name);
        Assert.Equal("Terrain_(-1000.0, 0.0, 1000.0)", cam.GetClosestCurrentTerrain(new Vector3(-500, 0, 1500)).name);
        Assert.Equal("Terrain_(-2000.0, 0.0, -1000.0)", cam.GetClosestCurrentTerrain(new Vector3(-1000, 0, -1)).name);
        Assert.Null(cam.GetClosestCurrentTerrain(new Vector3(1500, 0, 0)));
    }

    [Fact]
    public void OffTheTilesThePlaneIsPushedBackTowardTheCentre()
    {
        Play.Run("key H\nwait 0.1");
        PlaneController pc = Play.Local;
        pc.transform.position = new Vector3(6000, 500, 0);
        Play.More("wait 0.04");
        // At x = 6000 the plane is off the tiles, and within 0.5 s its x velocity drops by more
        // than 5, back toward the centre.
        Assert.False(pc.overWorld);
        float vx = pc.rb.velocity.x;
        Play.More("wait 0.5");
        Assert.True(pc.rb.velocity.x < vx - 5);
    }
}
