/*
 * Tests the state the server shares with clients. This covers the synced player stat list, flags
 * for detached parts, slider settings kept in prefs, destruction of objects on the server and the
 * velocity message. Most tests start a host with key H, join, fire or hit through Play commands,
 * and then read fields on the local PlaneController. Two tests skip the program and round-trip
 * data through NetworkWriter and NetworkReader.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class SharedStateTests
{
    [Fact]
    public void ServerListsEachPlayerOnceAndAnUpdateReplacesItsEntry()
    {
        string shown = Play.Run("key H\nwait 0.1\njoin Bob\nwait 1\nshow");
        PlaneController pc = Play.Local, bob = Play.Joined("Bob");
        var ids = pc.sC._syncPlayerStats.Select(e => e.playerID).ToList();
        // Both id sets are sorted by Value, so list order does not matter, but a duplicate entry
        // would make the sequences differ.
        Assert.Equal(new[] { pc.netId, bob.netId }.OrderBy(i => i.Value), ids.OrderBy(i => i.Value));
        Assert.Contains("stats player " + bob.netId + " alive True score 0", shown);
        Play.More("hold Space 1\nwait 0.1");
        // The first fired bullet is made to hit a target. The count stays 2 while the shooter's
        // score becomes 10, so the update replaced the entry instead of adding one.
        Play.More("hit " + Play.Label(Play.All("Bullet(Clone)")[0]) + " Target(Clone)\nwait 0.1");
        Assert.Equal(2, pc.sC._syncPlayerStats.Count);
        Assert.Equal(10, pc.sC._syncPlayerStats.First(e => e.playerID == pc.netId).score);
        Assert.Equal("10", pc.scoreText.text);
    }

    [Fact]
    public void DetachedPartIsHiddenAndShownAgainAfterRespawn()
    {
        // Hitting the wing against terrain detaches it, which clears wA and sets wC to 1.
        Play.Run("key H\nwait 0.1\nhit Wing Terrain\nwait 0.1");
        PlaneController pc = Play.Local;
        var entry = pc.sC._syncPlayerStats.First(e => e.playerID == pc.netId);
        Assert.False(entry.wA);
        Assert.Equal(1, entry.wC);
        Assert.False(pc.wing.gameObject.activeSelf);
        // Hitting the body and pressing R respawns the plane. The wing must be visible again with
        // its _Cutoff back at 0.
        Play.More("hit Body Terrain\nwait 0.1\nkey R\nwait 0.1");
        Assert.True(pc.wing.gameObject.activeSelf);
        Assert.Equal(0, pc.wing.GetComponent<Renderer>().material.GetFloat("_Cutoff"));
    }

    [Fact]
    public void StatsEntrySurvivesSerializeAndDeserializeWhole()
    {
        var list = new ServerController.SyncListPlayerStatList();
        // A negative score and a mix of bool and float fields check that every field survives the
        // round trip.
        var entry = new ServerController.PlayerStatList { playerID = new NetworkInstanceId(7), isAlive = true, eA = true, eC = 0.3f, bC = 0.1f, pA = true, pC = 0.2f, wC = 1, rA = true, rC = 0.4f, score = -15 };
        var writer = new NetworkWriter();
        list.SerializeItem(writer, entry);
        Assert.Equal(entry, list.DeserializeItem(new NetworkReader(writer.ToArray())));
    }

    [Fact]
    public void SettingsPanelOpensClosesAndSlidersAreKept()
    {
        Play.Run("key H\nwait 0.1\nclick SettingsPressed");
        Assert.True(Play.Local.settingsPanel.activeSelf);
        Play.More("click SettingsPressed");
        Assert.False(Play.Local.settingsPanel.activeSelf);
        // The sliders are moved after the panel is closed. The restart at 225 keeps prefs, so the
        // values must be restored from them.
        Play.More("click SettingsPressed\nclick CloseSettingsPressed\nslide sensSlider 0.8\nslide linSlider 0.3");
        Assert.False(Play.Local.settingsPanel.activeSelf);
        Play.Run("key H\nwait 0.1", keepPrefs: true);
        Assert.Equal(0.8f, Play.Local.sensSlider.value);
        Assert.Equal(0.3f, Play.Local.linSlider.value);
        // sensitivity takes its value from the restored sensitivity slider.
        Assert.Equal(0.8f, Play.Local.sensitivity);
    }

    [Fact]
    public void DestroyObjectFuncRemovesObjectsOnTheServer()
    {
        Play.Run("key H\nwait 0.1\nhold Space 1\nwait 0.1");
        GameObject target = Play.All("Target(Clone)")[0], bullet = Play.All("Bullet(Clone)")[0];
        GameObject.Find("GameNetwork").GetComponent<GameNetworkController>().DestroyObjectFunc(target);
        Play.Local.DestroyObjectFunc(bullet);
        // A short wait lets the destruction take effect. A destroyed Unity object then compares
        // equal to null, so Assert.False passes.
        Play.More("wait 0.02");
        Assert.False(target);
        Assert.False(bullet);
    }

    [Fact]
    public void SentVelocityReachesThatPlanesVelocitiesOnTheServer()
    {
        Play.Run("key H\nwait 0.1");
        Play.Local.SendVelocity(new Vector3(1, 2, 3));
        // On the host, the velocity is readable right away, with no wait in between.
        Assert.Equal(new Vector3(1, 2, 3), Play.Local.velocities);
    }

    [Fact]
    public void VelocityMessageRoundTripsThroughWriterAndReader()
    {
        var writer = new NetworkWriter();
        // The values mix a fraction, a negative number and a large number.
        new VelocityMessage { velocity = new Vector3(1.5f, -2, 300) }.Serialize(writer);
        var read = new VelocityMessage();
        read.Deserialize(new NetworkReader(writer.ToArray()));
        Assert.Equal(new Vector3(1.5f, -2, 300), read.velocity);
    }
}
