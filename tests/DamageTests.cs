/*
 * Checks damage to plane parts: wear from bullets and layer 12 contacts, the sources that do
 * nothing, breaking off at full wear, the control losses each broken part causes, a body crash,
 * piece lifetime and respawn. Parts of the local plane are found by name through Play.Part, and
 * contacts come from the hit script step.
 */
using UnityEngine;
using Xunit;

public class DamageTests
{
    // Host, Bob joins and fires one volley; returns one of Bob's bullets.
    static GameObject BobsBullet()
    {
        Play.Run("key H\nwait 0.1\njoin Bob\nwait 0.1\nfire Bob\nwait 0.1");
        return Play.All("Bullet(Clone)")[0];
    }

    /// <summary>
    /// Sends each contact as its own script step; times repeats the same contact.
    /// </summary>
    static void Hit(GameObject a, string b, int times = 1)
    {
        for (int i = 0; i < times; i++) Play.More("hit " + Play.Label(a) + " " + b);
    }

    [Fact]
    public void AnotherPlayersBulletWearsAPartAndWeakensItsControl()
    {
        GameObject bullet = BobsBullet();
        PlaneController pc = Play.Local;
        // One hit on each of the four parts wears it by 0.1, so wing.cut is 0.1 and each control
        // multiplier falls to 90% of its initial value.
        Hit(bullet, "Wing");
        Hit(bullet, "Elevator");
        Hit(bullet, "Propellor");
        Hit(bullet, "Rudder");
        PlaneCollisionController wing = Play.Part<PlaneCollisionController>("Wing");
        Assert.Equal(0.1f, wing.cut, 4);
        Assert.Equal(0.1f, wing.GetComponent<Renderer>().material.GetFloat("_Cutoff"), 4);
        Assert.Equal(0.08f, wing.thisColor.color.a, 4);
        Assert.Equal(pc.initLift * 0.9f, pc.liftMultiplier, 4);
        Assert.Equal(pc.initRoll * 0.9f, pc.rollMult, 4);
        Assert.InRange(pc.rollOffset, -3, 3);
        Assert.Equal(pc.initPitch * 0.9f, pc.pitchMult, 4);
        Assert.Equal(pc.initThrottle * 0.9f, pc.throttleMultiplier, 4);
        Assert.Equal(pc.initYaw * 0.9f, pc.yawMult, 4);
        // Each hit also spawns one particle effect, four in all.
        Assert.Equal(4, Play.All("Particles(Clone)").Count);
    }

    [Fact]
    public void OwnBulletsAndOwnPiecesBeforeSelfCollidingDoNoDamage()
    {
        Play.Run("key H\nwait 0.1\nhold Space 1\nwait 0.1");
        Hit(Play.All("Bullet(Clone)")[0], "Wing");
        Assert.Equal(0, Play.Part<PlaneCollisionController>("Wing").cut);
        // Striking terrain breaks the rudder off as a BrokenRudder piece.
        Play.More("hit Rudder Terrain\nwait 0.1");
        GameObject piece = Play.All("BrokenRudder(Clone)")[0];
        // A fresh piece of the player's own plane is reported as an own object and leaves the
        // elevator attached.
        Assert.Contains("Hit own object", Play.More("hit " + Play.Label(piece) + " Elevator"));
        Assert.True(Play.Part<PlaneCollisionController>("Elevator").isAttached);
        // A plain layer 12 object that is not a trigger still wears the wing by 0.1.
        new GameObject("Debris").layer = 12;
        Play.More("hit Debris Wing");
        Assert.Equal(0.1f, Play.Part<PlaneCollisionController>("Wing").cut, 4);
        // By 2.1 s the piece is self-colliding, and its hit now breaks the elevator off.
        Play.More("wait 2.1\nhit " + Play.Label(piece) + " Elevator");
        Assert.False(Play.Part<PlaneCollisionController>("Elevator").isAttached);
    }

    [Fact]
    public void LayerTwelveTriggersWearOnlyTheLocalPlayersAttachedParts()
    {
        Play.Run("key H\nwait 0.1\njoin Bob\nwait 0.1\nhit Wing Terrain\nwait 0.1");
        GameObject debris = new GameObject("Debris");
        debris.layer = 12;
        debris.AddComponent<Collider>().isTrigger = true;
        GameObject bobsWing = Play.Joined("Bob").wing.gameObject;
        Play.More("hit Debris " + Play.Label(Play.Part<Transform>("Wing").gameObject) + "\nhit Debris " + Play.Label(bobsWing) + "\nhit Debris Elevator\nwait 0.1");
        // Debris on the already broken local wing makes no second piece, Bob's wing stays unworn,
        // and the attached elevator wears by 0.1.
        Assert.Single(Play.All("BrokenWing(Clone)"));
        Assert.Equal(0, bobsWing.GetComponent<PlaneCollisionController>().cut);
        Assert.Equal(0.1f, Play.Part<PlaneCollisionController>("Elevator").cut, 4);
    }

    [Fact]
    public void TheTenthBulletHitBreaksThePartOffAsAPiece()
    {
        GameObject bullet = BobsBullet();
        // Nine hits take the wing to 0.9 and leave it attached; the tenth reaches 1 and breaks it
        // off.
        Hit(bullet, "Wing", 9);
        Assert.True(Play.Part<PlaneCollisionController>("Wing").isAttached);
        Hit(bullet, "Wing");
        Play.More("wait 0.02");
        PlaneCollisionController wing = Play.Part<PlaneCollisionController>("Wing");
        Assert.False(wing.isAttached);
        Assert.False(wing.gameObject.activeSelf);
        Assert.Equal(1, wing.cut);
        // The piece keeps the final wear and the local plane's netId, and spawns within 1 m of
        // where the wing was.
        NetworkPartController piece = Play.All("BrokenWing(Clone)")[0].GetComponent<NetworkPartController>();
        Assert.Equal(1, piece.cutVal);
        Assert.Equal(Play.Local.netId, piece.parentNetID);
        Assert.True((wing.transform.position - piece.transform.position).magnitude < 1);
    }

    [Fact]
    public void EachPartsLossTakesEffectAtOnceOnAnyOtherContact()
    {
        Play.Run("key H\nwait 0.1");
        PlaneController pc = Play.Local;
        Play.More("hit Elevator Terrain");
        Assert.True(pc.elGone);
        // Losing the elevator halves lift and removes pitch; losing the wing then divides lift by
        // another 1000, to initLift / 2000, and removes roll.
        Assert.Equal(pc.initLift / 2, pc.liftMultiplier, 5);
        Assert.Equal(0, pc.pitchMult);
        Play.More("hit Wing Terrain");
        Assert.True(pc.wingGone);
        Assert.Equal(pc.initLift / 2000, pc.liftMultiplier, 6);
        Assert.Equal(0, pc.rollMult);
        Play.More("hit Propellor Terrain");
        Assert.Equal(0, pc.throttleMultiplier);
        Play.More("hit Rudder Terrain\nwait 0.1");
        Assert.True(pc.rudderGone);
        Assert.NotEqual(0, pc.yawOffset);
        foreach (string part in new[] { "Elevator", "Wing", "Propellor", "Rudder" })
            Assert.Single(Play.All("Broken" + part + "(Clone)"));
    }

    [Fact]
    public void BodyBreakCrashesThePlaneIntoTheCrashView()
    {
        Play.Run("key H\nwait 0.1\nhit Wing Terrain\nhit Body Terrain\nwait 0.1");
        PlaneController pc = Play.Local;
        Assert.Equal(0, pc.throttleMultiplier + pc.liftMultiplier + pc.pitchMult + pc.rollMult + pc.yawMult);
        // After the body breaks the plane is kinematic, its engine is silent and every part is
        // detached, giving one piece each for the body and the four parts.
        Assert.True(pc.rb.isKinematic);
        Assert.False(pc.propNoise.isPlaying);
        foreach (PlaneCollisionController part in pc.GetComponentsInChildren<PlaneCollisionController>())
            Assert.False(part.isAttached);
        foreach (string part in new[] { "Body", "Elevator", "Wing", "Propellor", "Rudder" })
            Assert.Single(Play.All("Broken" + part + "(Clone)"));
        // The camera switches to crash view on the broken body, and the respawn button becomes
        // usable.
        Assert.True(pc.cameraController.isCrashed);
        Assert.Equal(Play.All("BrokenBody(Clone)")[0], pc.cameraController.plane);
        Assert.False(pc.isAlive);
        Assert.True(pc.respawnButton.interactable);
    }

    [Fact]
    public void BrokenPiecesTurnSelfCollidingThenGoAfter100Seconds()
    {
        // The break comes at about 0.1 s, so the pieces are about 1.9 s old here and not yet
        // self-colliding; by 2.1 s they are.
        Play.Run("key H\nwait 0.1\nhit Body Terrain\nwait 1.9");
        NetworkPartController piece = Play.All("BrokenWing(Clone)")[0].GetComponent<NetworkPartController>();
        Assert.False(piece.selfColliding);
        Assert.Equal(Play.Local.netId, piece.parentNetID);
        Play.More("wait 0.2");
        Assert.True(piece.selfColliding);
        Play.More("wait 100");
        Assert.False(piece);
    }

    [Fact]
    public void RespawnOnlyAfterACrashOrTheCooldownRestoresThePlane()
    {
        // R pressed before any crash, at 0.1 s and again at 59.1 s, logs no new pos, so no respawn
        // happens.
        string log = Play.Run("key H\nwait 0.1\nkey R\nwait 59");
        Assert.DoesNotContain("new pos", log + Play.More("key R"));
        Play.More("hit Wing Terrain\nhit Body Terrain\nwait 1\nkey R");
        PlaneController pc = Play.Local;
        // Respawning after the crash puts the plane 150 to 300 high, costs 15 points, and restores
        // the camera, the controls and every part.
        Assert.InRange(pc.transform.position.y, 150, 300);
        Assert.Equal(-15, pc.scoreLocal);
        Assert.False(pc.cameraController.isCrashed);
        Assert.Equal(pc.gameObject, pc.cameraController.plane);
        Assert.Equal(pc.initLift, pc.liftMultiplier);
        Assert.False(pc.wingGone || pc.rb.isKinematic);
        Assert.False(pc.respawnButton.interactable);
        foreach (PlaneCollisionController part in pc.GetComponentsInChildren<PlaneCollisionController>())
            Assert.True(part.isAttached && part.gameObject.activeSelf && part.cut == 0);
        // Once 60 s have passed since the respawn, R respawns without a crash and costs another
        // 15.
        Play.More("wait 60.1\nkey R");
        Assert.Equal(-30, pc.scoreLocal);
    }
}
