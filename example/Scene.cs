// Unity's part: the scene and its prefabs built in code, wired as the inspector would.
// Art, meshes, sprites and sounds are blank placeholders with their names.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds the world for Program.Start. First come the Target and Plane prefabs, made outside the
/// scene. Then come the lobby, the waiting room, the inactive GameNetwork object and a 5 x 5 grid
/// of terrain tiles. room and waitingRoom keep the two controllers for Program's Click and Type.
/// </summary>
public static class Scene
{
    public static NetworkRoomController room;
    public static WaitingRoomController waitingRoom;

    public static void Build()
    {
        // Prefabs are kept out of the scene.
        Host.buildingPrefabs = true;
        // Everything created inside these calls falls between the two flag changes. That includes
        // the broken pieces, bullet, particles and name tag made within PlayerPrefab.
        GameObject target = TargetPrefab();
        GameObject player = PlayerPrefab();
        // The flag is cleared before the rest, so the lobby, waiting room and tiles are scene
        // objects.
        Host.buildingPrefabs = false;

        // Its Awake sets EventSystem.current.
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The lobby
        GameObject mainScreen = new GameObject("MainScreen");
        mainScreen.AddComponent<Canvas>();
        GameObject stopButton = new GameObject("ServerStopButton");
        stopButton.AddComponent<Button>();
        // ServerStopButton is a root object outside MainScreen and starts hidden.
        // room.serverStopButton is the only reference to it.
        stopButton.SetActive(false);
        // These buttons get no listeners; Program.Click calls handlers by method name instead.
        foreach (string button in new[] { "HostButton", "ClientButton", "ServerOnlyButton", "CloseButton" })
            Child(mainScreen, button, 0, 0).AddComponent<Button>();

        GameObject network = new GameObject("Network");
        room = network.AddComponent<NetworkRoomController>();
        room.usernameInput = Child(mainScreen, "UsernameInput", 0, 0).AddComponent<TMP_InputField>();
        room.portInput = Child(mainScreen, "PortInput", 0, 0).AddComponent<TMP_InputField>();
        // 7777 and localhost are also NetworkManager's default port and address. localhost is one
        // of the two addresses NetworkClient.Connect accepts.
        room.portInput.text = "7777";
        room.ipInput = Child(mainScreen, "IpInput", 0, 0).AddComponent<TMP_InputField>();
        room.ipInput.text = "localhost";
        room.mainScreen = mainScreen.GetComponent<Canvas>();
        room.serverStopButton = stopButton;
        // Program.Join and NetworkManager.OnClientConnect instantiate players from this prefab.
        room.playerPrefab = player;

        // The waiting room
        GameObject waiting = new GameObject("WaitingRoom");
        waiting.AddComponent<Canvas>();
        waitingRoom = waiting.AddComponent<WaitingRoomController>();
        // The Spinner is the only WaitingRotater, so show prints its position and rotation.
        Child(waiting, "Spinner", 0, 0).AddComponent<WaitingRotater>();
        Child(waiting, "CloseButton", 0, 0).AddComponent<Button>();

        // The game's network object, spawned when a server starts
        GameObject game = new GameObject("GameNetwork");
        game.SetActive(false);
        // targetObject is the Target prefab built above, outside the scene.
        game.AddComponent<GameNetworkController>().targetObject = target;

        // Terrain tiles of 1000 x 1000, named as CameraController looks them up
        for (int x = -4000; x <= 0; x += 1000)
            for (int z = -3000; z <= 1000; z += 1000)
            {
                Vector3 corner = new Vector3(x, 0, z);
                // x runs from -4000 to 0 and z from -3000 to 1000 in steps of 1000, giving 25
                // tiles. Only the tile with corner (0, 0, 0) is named plain Terrain; the others
                // carry their corner vector in the name.
                GameObject tile = new GameObject(x == 0 && z == 0 ? "Terrain" : string.Format("Terrain_{0}", corner));
                tile.transform.position = corner;
                tile.AddComponent<Terrain>();
            }
    }

    /// <summary>
    /// Builds the plane prefab. The root gets physics, engine sound and flight settings. A camera
    /// and a HUD canvas are added as children. Five damageable parts each get a HUD sprite and a
    /// broken-piece prefab, and prefabs for bullets, particles and name tags are added last. Every
    /// reference PlaneController needs is assigned here.
    /// </summary>
    static GameObject PlayerPrefab()
    {
        GameObject plane = new GameObject("Plane");
        ServerController sC = plane.AddComponent<ServerController>();
        PlaneController pC = plane.AddComponent<PlaneController>();
        pC.rb = plane.AddComponent<Rigidbody>();
        pC.rb.mass = 1.5f;
        pC.rb.angularDrag = 1f;
        pC.propNoise = plane.AddComponent<AudioSource>();
        pC.propNoise.clip = Asset<AudioClip>("Engine");
        pC.propNoise.playOnAwake = true;
        // sC is the ServerController on the same root.
        pC.sC = sC;
        pC.bulletForce = new Vector3(300, 0, 0);
        pC.throttleMultiplier = 0.5f;
        pC.liftMultiplier = 0.735f;
        pC.xDrag = 0.01f;
        pC.rollMult = 80;
        pC.pitchMult = 40;
        pC.offWorldForce = 0.01f;

        // Child offsets are local x and y. The camera at x -20 is on the tail's side, since
        // Elevator and Rudder sit at -4 and -4.5 and the Propellor at +2.
        GameObject cam = Child(plane, "Main Camera", -20, 4);
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        pC.cameraController = cam.AddComponent<CameraController>();
        pC.cameraController.plane = plane;
        // The camera controller points back at this plane and its PlaneController.
        pC.cameraController.planeController = pC;

        GameObject canvas = Child(plane, "Canvas", 0, 0);
        canvas.AddComponent<Canvas>();
        pC.speedText = Child(canvas, "SpeedText", 0, 0).AddComponent<Text>();
        pC.throttleText = Child(canvas, "ThrottleText", 0, 0).AddComponent<Text>();
        pC.altitudeText = Child(canvas, "AltitudeText", 0, 0).AddComponent<Text>();
        pC.scoreText = Child(canvas, "ScoreText", 0, 0).AddComponent<Text>();
        GameObject panel = Child(canvas, "MarkerPanel", 0, 0);
        panel.AddComponent<Image>();
        RectTransform panelRT = panel.GetComponent<RectTransform>();
        panelRT.rect = new Rect(0, 0, 1920, 1080);
        // Scaled by 0.005, the 1920 x 1080 panel spans 9.6 x 5.4 units.
        panelRT.localScale = new Vector3(0.005f, 0.005f, 0.005f);
        pC.parentPanel = panel;
        GameObject cursor = Child(panel, "Cursor", 0, 0);
        cursor.AddComponent<Image>().sprite = Asset<Sprite>("Cursor");
        pC.cursor = cursor.GetComponent<RectTransform>();
        pC.markerImg = Asset<Sprite>("Marker");
        pC.shootMarkerImg = Asset<Sprite>("ShootMarker");
        pC.targetMarkerImg = Asset<Sprite>("TargetMarker");
        pC.targetShootMarkerImg = Asset<Sprite>("TargetShootMarker");
        // Made during the prefab phase, so the name tag prefab stays out of the scene.
        pC.nameTagPrefab = new GameObject("NameTag");
        pC.nameTagPrefab.AddComponent<Text>();
        Child(canvas, "SettingsButton", 0, 0).AddComponent<Button>();
        pC.respawnButton = Child(canvas, "RespawnButton", 0, 0).AddComponent<Button>();
        pC.settingsPanel = Child(canvas, "SettingsPanel", 0, 0);
        pC.sensSlider = Child(pC.settingsPanel, "SensSlider", 0, 0).AddComponent<Slider>();
        pC.linSlider = Child(pC.settingsPanel, "LinSlider", 0, 0).AddComponent<Slider>();
        Child(pC.settingsPanel, "CloseSettingsButton", 0, 0).AddComponent<Button>();
        // The panel is hidden only after its sliders and close button are attached, and they stay
        // its children while hidden.
        pC.settingsPanel.SetActive(false);

        // The parts, each with its damage sprite on the HUD and its broken piece
        GameObject[] made = new GameObject[5], nets = new GameObject[5];
        string[] parts = { "Body", "Elevator", "Rudder", "Wing", "Propellor" };
        // offsets[i] is the local x of parts[i]; only the Rudder is also raised 1 in y.
        float[] offsets = { 0, -4, -4.5f, 0, 2 };
        for (int i = 0; i < parts.Length; i++)
        {
            GameObject part = made[i] = Child(plane, parts[i], offsets[i], i == 2 ? 1 : 0);
            // Parts use layer 8, bullets 9, broken pieces 10 and the target 11.
            part.layer = 8;
            part.AddComponent<MeshFilter>().mesh = Asset<Mesh>(parts[i]);
            part.AddComponent<Renderer>();
            PlaneCollisionController pcc = part.AddComponent<PlaneCollisionController>();
            pcc.cam = pC.cameraController;
            // Each damage sprite starts with alpha 0, which show prints as tint 0.00.
            pcc.thisColor = Child(canvas, parts[i] + "Sprite", 0, 0).AddComponent<SpriteRenderer>();
            pcc.thisColor.color = new Color(1, 1, 1, 0);
            nets[i] = PiecePrefab("Broken" + parts[i]);
        }
        // made and nets follow the order of parts, so index 0 is Body, 1 Elevator, 2 Rudder, 3
        // Wing and 4 Propellor. Reordering parts means changing these assignments too.
        pC.body = made[0].GetComponent<MeshFilter>();
        pC.eL = made[1].GetComponent<MeshFilter>();
        pC.rudder = made[2].GetComponent<MeshFilter>();
        pC.wing = made[3].GetComponent<MeshFilter>();
        // The propellor is kept as a Transform, while the other parts are kept as MeshFilters.
        pC.propellorTR = made[4].transform;
        pC.netBody = nets[0];
        pC.netEl = nets[1];
        pC.netRudder = nets[2];
        pC.netWing = nets[3];
        pC.netProp = nets[4];
        // These nine control-surface meshes are separate blank named meshes, not the part meshes
        // assigned in the loop.
        pC.elUp = Asset<Mesh>("elUp");
        pC.elDown = Asset<Mesh>("elDown");
        pC.elNeutral = Asset<Mesh>("elNeutral");
        pC.wLeft = Asset<Mesh>("wLeft");
        pC.wRight = Asset<Mesh>("wRight");
        pC.wNeutral = Asset<Mesh>("wNeutral");
        pC.rLeft = Asset<Mesh>("rLeft");
        pC.rRight = Asset<Mesh>("rRight");
        pC.rNeutral = Asset<Mesh>("rNeutral");

        pC.netBullet = new GameObject("Bullet");
        pC.netBullet.layer = 9;
        pC.netBullet.AddComponent<BulletController>();
        pC.netBullet.AddComponent<Rigidbody>();

        pC.particleObject = new GameObject("Particles");
        // The NetworkIdentity lets NetworkServer.Spawn give spawned particles a netId.
        pC.particleObject.AddComponent<NetworkIdentity>();
        pC.particleObject.AddComponent<ExplosionController>();
        pC.particleObject.AddComponent<AudioSource>();
        pC.metalSound = Asset<AudioClip>("Metal");
        pC.dirtSound = Asset<AudioClip>("Dirt");
        pC.crashSound = Asset<AudioClip>("Crash");
        return plane;
    }

    static GameObject PiecePrefab(string name)
    {
        GameObject piece = new GameObject(name);
        piece.layer = 10;
        // Broken pieces carry a NetworkPartController, a Rigidbody and a Renderer. They are only
        // made while the prefab flag is set.
        piece.AddComponent<NetworkPartController>().waitForCollisions = 2;
        piece.AddComponent<Rigidbody>();
        piece.AddComponent<Renderer>();
        return piece;
    }

    static GameObject TargetPrefab()
    {
        GameObject target = new GameObject("Target");
        // Tagged NonLocalPlayer, so Program.Fire's tag search meets its copies but skips them for
        // lacking a PlaneController.
        target.tag = "NonLocalPlayer";
        target.layer = 11;
        target.AddComponent<NetworkTargetController>().movementForce = new Vector3(1, 0, 0);
        Rigidbody rb = target.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.drag = 1;
        return target;
    }

    static GameObject Child(GameObject parent, string name, float x, float y)
    {
        GameObject child = new GameObject(name);
        // The child is parented first so localPosition is relative to the parent; z is always 0.
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = new Vector3(x, y, 0);
        return child;
    }

    static T Asset<T>(string name) where T : Object, new()
    {
        // Each call makes a new blank object carrying only the name, so Asset<Mesh>("Body") called
        // twice gives two distinct meshes named Body.
        return new T { name = name };
    }
}
