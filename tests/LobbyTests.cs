/*
 * Tests the lobby of a networked flight example by starting it the way a player would. Each test
 * calls Play.Run, which starts the program fresh, feeds it scripted commands such as type, key,
 * wait, click and show, and returns the printed output. The test then checks that output together
 * with scene and network state. Play.More continues the same run, so a test can call Scene objects
 * directly between command batches. Saved prefs are deleted on each start unless keepPrefs is
 * passed.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class LobbyTests
{
    [Fact]
    public void StartShowsTheMainScreenWithTheDefaultUsername()
    {
        string shown = Play.Run("show");
        Assert.Contains("MainScreen\n", shown);
        Assert.Contains("UsernameInput field \"Player\"", shown);
    }

    [Fact]
    public void TypedUsernameIsShownAtTheNextStart()
    {
        Play.Run("type usernameInput Ann");
        // keepPrefs keeps the prefs file that the previous run wrote, so the typed name must come
        // back from saved prefs.
        Assert.Contains("UsernameInput field \"Ann\"", Play.Run("show", keepPrefs: true));
    }

    [Fact]
    public void KeysDoNothingWhileTyping()
    {
        Play.Run("");
        // With typing started, the H, C and S keys must neither start a server nor create a
        // client.
        Scene.room.StartTyping();
        Play.More("key H\nkey C\nkey S");
        Assert.False(NetworkServer.active);
        Assert.Null(Scene.room.client);
    }

    [Fact]
    public void HostStartsServerAndFlyingPlane()
    {
        string shown = Play.Run("type portInput 7800\nkey H\nwait 2\nshow");
        Assert.Contains("starting host", shown);
        Assert.Contains("MainScreen (hidden)", shown);
        Assert.Contains("ServerStopButton button", shown);
        Assert.Equal(7800, Scene.room.networkPort);
        Assert.True(Play.Local.isLocalPlayer && Play.Local.isServer);
        // After waiting 2 seconds, a speed above 30 and a height between 100 and 320 show that the
        // host's plane spawned in the air and is moving.
        Assert.True(Play.Local.rb.velocity.magnitude > 30);
        Assert.InRange(Play.Local.transform.position.y, 100, 320);
    }

    [Fact]
    public void ClientConnectsToAServerHereAndGetsItsPlane()
    {
        Play.Run("key S\ntype ipInput 127.0.0.1\nkey C\nwait 6");
        Assert.True(Scene.room.client.isConnected);
        Assert.True(Play.Local.isLocalPlayer);
        Assert.False(Scene.room.mainScreen.gameObject.activeSelf);
    }

    [Fact]
    public void ClientWithNoServerTimesOutAndTheLobbyComesBack()
    {
        // The two show commands bracket the moment of timing out. The timeout text must appear
        // after the first time marker, and the stop button must be reported hidden from there on.
        string shown = Play.Run("type ipInput 127.0.0.1\nkey C\nwait 4.9\nshow\nwait 0.2\nshow");
        int timeout = shown.IndexOf("Connection timeout");
        Assert.True(timeout > shown.IndexOf("--- time"));
        Assert.Contains("ServerStopButton (hidden)", shown.Substring(timeout));
        Assert.Null(Play.Local);
    }

    [Fact]
    public void ServerOnlySpawnsTargetsWithoutAPlaneUntilStopped()
    {
        Play.Run("key S\nwait 11");
        Assert.Null(Play.Local);
        // Play.Run seeds Random with 3, so after 11 seconds a server-only run holds exactly two
        // targets.
        Assert.Equal(2, Play.All("Target(Clone)").Count);
        Play.More("key X\nwait 0.1");
        Assert.False(NetworkServer.active);
        Assert.False(Scene.room.serverStopButton.activeSelf);
        Assert.Empty(Play.All("Target(Clone)"));
    }

    [Fact]
    public void StopPlayingRemovesNetworkObjectsAndShowsTheLobby()
    {
        Play.Run("key H\nwait 1\nkey X\nwait 0.1");
        Assert.Null(Play.Local);
        // Host.objects also lists inactive objects, so only active ones carrying a NetworkIdentity
        // count as leftovers.
        Assert.Empty(Host.objects.FindAll(go => go.activeSelf && go.GetComponent<NetworkIdentity>() != null));
        Assert.False(GameObject.Find("Network").GetComponent<NetworkRoomController>().thisServer);
        Assert.True(Scene.room.mainScreen.gameObject.activeSelf);
        Assert.False(Scene.room.serverStopButton.activeSelf);
    }

    [Fact]
    public void LostConnectionShowsTheLobby()
    {
        // The client joins its own server-only instance, and StopServerOnly then drops the server
        // under it, which cuts the connection.
        Play.Run("key S\nkey C\nwait 1\nclick StopServerOnly\nwait 0.1");
        Assert.Null(Play.Local);
        Assert.Null(Scene.room.client);
        Assert.True(Scene.room.mainScreen.gameObject.activeSelf);
        Assert.False(Scene.room.serverStopButton.activeSelf);
    }

    [Fact]
    public void CloseButtonsLogClosingAndQuit()
    {
        string shown = Play.Run("click OnClosedClicked\nshow");
        Assert.Contains("closing", shown);
        Assert.DoesNotContain("--- time", shown);
        // The click only checks the printed log line, and a second fresh start then calls the
        // handler directly to check that the host records the quit.
        Play.Run("");
        Scene.waitingRoom.OnClosedClicked();
        Assert.True(Host.quit);
    }

    [Fact]
    public void SpinnerTurnsEachPhysicsStep()
    {
        Play.Run("wait 1");
        float z = GameObject.Find("Spinner").transform.eulerAngles.z;
        // The expected z is 360 minus 0.4 per frame, so 10 frames gives 356, compared to two
        // decimal places.
        Assert.Equal(360 - 0.4f * Time.frameCount, z, 2);
    }
}
