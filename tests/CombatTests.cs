/*
 * Checks combat through scripted sessions: firing and bullet lifetime, scoring on targets and on
 * other players' parts, server target spawning, HUD markers and particle sounds. Play.Run starts a
 * script and Play.More continues it in the same game, while Play.All finds spawned objects by
 * clone name, so each assertion depends on the timing of the steps before it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    [Fact]
    public void SpaceFiresVolleysOfFourAttachedBulletsThatGoAfterTenSeconds()
    {
        // Holding Space for ten seconds is expected to give exactly two volleys of four bullets.
        Play.Run("key H\nwait 0.1\nhold Space 10");
        var bullets = Play.All("Bullet(Clone)");
        Assert.Equal(8, bullets.Count);
        foreach (GameObject b in bullets)
        {
            // Each bullet is parented to the firing plane and moves faster than 250.
            Assert.Equal(Play.Local.transform, b.transform.parent);
            Assert.True(b.GetComponent<Rigidbody>().velocity.magnitude > 250);
        }
        // After another 9.95 s the first volley has passed its ten seconds and is gone, while the
        // second remains.
        Play.More("mouse 0 1\nwait 9.95");
        Assert.Equal(4, Play.All("Bullet(Clone)").Count);
        // With the pointer over UI the next hold fires nothing, and by then the second volley has
        // timed out too, so no bullets are left.
        EventSystem.current.pointerOverUI = true;
        Play.More("wait 0.1\nhold Space 10\nmouse 0 10");
        Assert.Empty(Play.All("Bullet(Clone)"));
    }

    [Fact]
    public void BulletOnTargetScoresTenRemovesItWithDirtParticles()
    {
        Play.Run("key H\nwait 0.1\nhold Space 1\nwait 0.1");
        GameObject bullet = Play.All("Bullet(Clone)")[0], target = Play.All("Target(Clone)")[0];
        string shown = Play.More("hit " + Play.Label(bullet) + " Target(Clone)\nwait 0.1\nshow");
        Assert.Contains("ScoreText text \"10\"", shown);
        // A destroyed Unity object converts to false, so these check that both the target and the
        // bullet were removed.
        Assert.False(target);
        Assert.False(bullet);
        Assert.Equal("Dirt", Play.All("Particles(Clone)")[0].GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void BulletOnAnotherPlayersPartScoresFiveAndBouncesLeftKeepIt()
    {
        Play.Run("key H\nwait 0.1\njoin Bob\nhold Space 1\nwait 0.1");
        GameObject bullet = Play.All("Bullet(Clone)")[0];
        // One allowed bounce lets the bullet survive its hit on Bob's wing, which scores 5 rather
        // than 10.
        bullet.GetComponent<BulletController>().bouncesAllowed = 1;
        GameObject bobWing = Play.Joined("Bob").wing.gameObject;
        Play.More("hit " + Play.Label(bullet) + " " + Play.Label(bobWing) + "\nwait 0.1");
        Assert.Equal("5", Play.Local.scoreText.text);
        Assert.True(bullet);
        // The second contact uses up the bounce, so the bullet goes and the score stays at 5.
        Play.More("hit " + Play.Label(bullet) + " Terrain\nwait 0.1");
        Assert.False(bullet);
        Assert.Equal("5", Play.Local.scoreText.text);
    }

    [Fact]
    public void ServerSpawnsTargetsEveryTenSecondsThatFlyAndGoAfter120()
    {
        Play.Run("key S\nwait 10.1");
        var targets = Play.All("Target(Clone)");
        // Targets appear at the start and at ten seconds, so two exist at 10.1 s; 110 s later the
        // first, now 120 s old, is gone, and the twelve spawned at 10 to 120 s remain.
        Assert.Equal(2, targets.Count);
        NetworkTargetController first = targets[0].GetComponent<NetworkTargetController>();
        Assert.Equal(1000, first.transform.position.y, 1);
        Assert.True(first.rb.velocity.magnitude > 20);
        Assert.Equal(first.rb.velocity, first.velocities);
        Play.More("wait 110");
        Assert.False(first);
        Assert.Equal(12, Play.All("Target(Clone)").Count);
    }

    [Fact]
    public void MarkersFollowTargetsAndPlayersInView()
    {
        Play.Run("key H\nwait 0.1");
        PlaneController pc = Play.Local;
        GameObject target = Play.All("Target(Clone)")[0];
        // The plane flies along its right axis, so 400 m to the right is ahead and in view, and
        // 400 m to the left is behind, which hides the marker.
        target.transform.position = pc.transform.position + pc.transform.right * 400;
        Play.More("wait 0.02");
        Image marker = Marker("TargetMarker");
        Assert.True(marker.gameObject.activeSelf);
        Assert.Equal(0.1f, marker.transform.localScale.x, 3);
        Assert.NotNull(Marker("TargetShootMarker"));
        target.transform.position = pc.transform.position - pc.transform.right * 400;
        Play.More("wait 0.02");
        Assert.False(marker.gameObject.activeSelf);

        Play.More("join Bob\nwait 0.1");
        Assert.True(Marker("Marker").gameObject.activeSelf && Marker("ShootMarker").gameObject.activeSelf);
        Assert.Equal("Bob", Play.All("NameTag(Clone)")[0].GetComponent<UnityEngine.UI.Text>().text);
        PlaneController bob = Play.Joined("Bob");
        // Marking Bob as not alive hides both his marker and his name tag.
        bob.sC.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID = bob.netId, isAlive = false });
        Play.More("wait 0.02");
        Assert.False(Marker("Marker").gameObject.activeSelf || Play.All("NameTag(Clone)")[0].activeSelf);
        Object.Destroy(bob.gameObject);
        Play.More("wait 0.04");
        Assert.Null(Marker("Marker"));
        Assert.Empty(Play.All("NameTag(Clone)"));
    }

    /// <summary>
    /// Returns the first Image under the local plane's panel whose sprite has the given name, or
    /// null when none does, which the tests read as the marker being gone.
    /// </summary>
    static Image Marker(string sprite)
    {
        foreach (Image img in Play.Local.parentPanel.GetComponentsInChildren<Image>())
            if (img.sprite != null && img.sprite.name == sprite) return img;
        return null;
    }

    [Fact]
    public void ParticlesPlayTheirSoundAndGoAfterFourSeconds()
    {
        Play.Run("key H\nwait 0.1");
        Play.Local.SpawnParticlesFunc(Vector3.zero, true, false);
        Play.Local.SpawnParticlesFunc(Vector3.zero, false, true);
        Play.More("wait 0.1");
        var particles = Play.All("Particles(Clone)");
        // particles[0] is read as the first call's Metal sound and particles[1] as the second
        // call's Crash sound, which carries to 2000.
        AudioSource metal = particles[0].GetComponent<AudioSource>(), crash = particles[1].GetComponent<AudioSource>();
        Assert.Equal("Metal", metal.clip.name);
        Assert.True(metal.isPlaying);
        Assert.Equal("Crash", crash.clip.name);
        Assert.Equal(2000, crash.maxDistance);
        Play.More("wait 4");
        Assert.Empty(Play.All("Particles(Clone)"));
    }
}
