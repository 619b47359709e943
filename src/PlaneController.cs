/*
 * Drives one networked player aircraft. The local player's instance reads keyboard and mouse input
 * in Update and turns it into control forces and bullet volleys. FixedUpdate then applies thrust,
 * drag, lift, damage effects and control torque to the Rigidbody. Other players' copies only
 * switch off their camera and audio listener; they serve as targets that MarkPlayers projects onto
 * the HUD with lead markers and name tags. Server work (spawning parts, bullets and particles,
 * destroying objects, score and velocity updates) runs directly on the server and goes through
 * Command methods from clients. Respawn resets position, damage flags and multipliers, and
 * restarts a 60-second cooldown that gates the next voluntary respawn.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class PlaneController : NetworkBehaviour
{
    public Vector3 bulletForce = new Vector3(0, 0, 0);
    /// <summary>
    /// Throttle percent, moved in steps of 10 between 0 and 100 by Update. Forward thrust is
    /// throttle * throttleMultiplier, e.g. 50 * 0.075 = 3.75 before elevation losses.
    /// </summary>
    public int throttle = 50;
    public float throttleMultiplier = 0.075f;
    /// <summary>
    /// Scale the -1..1 roll, pitch and yaw inputs into torque in FixedUpdate; Respawn restores them
    /// from initRoll, initPitch and initYaw.
    /// </summary>
    public float rollMult = 3, pitchMult = 2, yawMult = 50;
    public float liftMultiplier = 0.1f;
    /// <summary>
    /// Quadratic drag coefficients for local x (forward), y and z; the forward drag term also feeds
    /// the lift calculation.
    /// </summary>
    public float xDrag = 0.001f;
    public float yDrag = 1;
    public float zDrag = 1;
    /// <summary>
    /// Subtracted inside the lift term, and also the forward speed below which FixedUpdate adds a
    /// small nose-down force.
    /// </summary>
    public float stallSpeed = 5;
    /// <summary>
    /// Fraction of each vertical or sideways drag force that is added back to the forward force.
    /// </summary>
    public float losses = 0.1f;
    public Rigidbody rb;
    public Text speedText, throttleText;
    public Text altitudeText;
    public Transform propellorTR;
    public CameraController cameraController;
    public ServerController sC;
    /// <summary>
    /// Offsets added on top of the input torque; yawOffset drifts randomly while rudderGone is set,
    /// and Respawn zeroes all three.
    /// </summary>
    public float pitchOffset = 0;
    public float rollOffset = 0;
    public bool rudderGone = false;
    public float yawOffset = 0;
    public bool wingGone = false;
    public bool elGone = false;
    private float pitchForce = 0;
    private float yawForce = 0;
    private float rollForce = 0;
    public Mesh elUp, elDown, elNeutral;
    public MeshFilter eL;
    public Mesh wLeft, wRight, wNeutral;
    public MeshFilter wing;
    public Mesh rLeft, rRight, rNeutral;
    public MeshFilter rudder;
    public MeshFilter body;
    /// <summary>
    /// Local-space velocity (forward, up, sideways) rebuilt every FixedUpdate; Update reads
    /// speeds[0] for the HUD, the fire command and x.
    /// </summary>
    private float[] speeds;
    [SyncVar]
    public Vector3 velocities;
    private Vector3 locVel;
    /// <summary>
    /// Forward speed copied from speeds[0] in Update; it drives the HUD speed colours and
    /// SpeedMultiplier.
    /// </summary>
    private float x;
    public bool isAlive = true;
    /// <summary>
    /// Snapshots of the multipliers taken in Start so Respawn can undo any damage changes.
    /// </summary>
    public float initYaw, initPitch, initRoll, initThrottle, initLift;
    public Dictionary<string, GameObject> spawnablePrefabs;
    public GameObject netWing, netBody, netRudder, netProp, netEl, netBullet;
    /// <summary>
    /// Physics steps between volleys: fireBrake counts up to this in FixedUpdate and is reset to 0
    /// when a volley is sent.
    /// </summary>
    public float frameFireBrake = 5;
    private float fireBrake = 5;
    public bool isFiring = false;
    /// <summary>
    /// Each map links a tracked remote plane to the HUD object made for it, so MarkPlayers can
    /// reuse, move, hide or destroy that object.
    /// </summary>
    private Dictionary<GameObject, GameObject> playerMarkers;
    private Dictionary<GameObject, GameObject> shooterMarkers;
    private Dictionary<GameObject, GameObject> nameTags;
    public Sprite markerImg;
    public Sprite shootMarkerImg;
    public Sprite targetMarkerImg;
    public Sprite targetShootMarkerImg;
    public GameObject parentPanel;
    /// <summary>
    /// Panel scale and scaled size, measured once in Start and used to turn camera-space points
    /// into panel coordinates.
    /// </summary>
    private float canvasScale;
    private float canvasWidth;
    private float canvasHeight;
    public List<GameObject> planeObjects;
    public RectTransform cursor;
    public Text scoreText;
    public GameObject particleObject;
    public GameObject nameTagPrefab;
    public int scoreLocal = 0;
    [SyncVar]
    public string username;
    public Slider sensSlider, linSlider;
    private float linearity;
    public float sensitivity;
    public bool showingSettings = false;
    public GameObject settingsPanel;
    /// <summary>
    /// Set when RespawnCooldown's 60 seconds have passed; lets Respawn run even without a crash.
    /// </summary>
    private bool isRespawnable = false;
    public Coroutine respawnRoutine;
    public Button respawnButton;
    private NetworkRoomController network;
    public AudioClip metalSound, dirtSound, crashSound;
    public AudioSource propNoise;
    /// <summary>
    /// When false, FixedUpdate pulls the plane horizontally back toward the world origin with a
    /// force scaled by offWorldForce.
    /// </summary>
    public bool overWorld = true;
    public float offWorldForce = 1;

    private void Awake()
    {
    }

    private void Start()
    {
        // These names are the keys CmdSpawnObjects and CmdSpawnBullets look up; any other name
        // would throw KeyNotFoundException.
        spawnablePrefabs = new Dictionary<string, GameObject>();
        spawnablePrefabs.Add("Body", netBody);
        spawnablePrefabs.Add("Elevator", netEl);
        spawnablePrefabs.Add("Propellor", netProp);
        spawnablePrefabs.Add("Rudder", netRudder);
        spawnablePrefabs.Add("Wing", netWing);
        spawnablePrefabs.Add("Bullet", netBullet);

        playerMarkers = new Dictionary<GameObject, GameObject>();
        shooterMarkers = new Dictionary<GameObject, GameObject>();
        nameTags = new Dictionary<GameObject, GameObject>();
        planeObjects = new List<GameObject>();

        // Respawn resets the layer of every part listed here and calls its
        // PlaneCollisionController, so each needs that component.
        planeObjects.Add(body.gameObject);
        planeObjects.Add(rudder.gameObject);
        planeObjects.Add(wing.gameObject);
        planeObjects.Add(propellorTR.gameObject);
        planeObjects.Add(eL.gameObject);
        sC = gameObject.GetComponent<ServerController>();

        // Only the owning client sets up input, HUD, audio, spawn position and the server hookup;
        // every other copy just turns off its camera and listener.
        if (isLocalPlayer)
        {
            // Voluntary respawn stays disabled for the first 60 seconds unless the plane crashes.
            respawnRoutine = StartCoroutine(RespawnCooldown());
            // Saved slider values, defaulting to 1 and 0.5; linearity is the per-frame control
            // step used in Update.
            linearity = PlayerPrefs.GetFloat("lin", 1);
            sensitivity = PlayerPrefs.GetFloat("sens", 0.5f);
            linSlider.value = linearity;
            sensSlider.value = sensitivity;
            network = GameObject.Find("Network").GetComponent<NetworkRoomController>();
            string uName = network.username;
            // A host writes the SyncVar directly and listens for raw velocity messages. A pure
            // client must ask the server through a Command, because SyncVars only flow from server
            // to clients.
            if (isServer)
            {
                network.thisServer = true;
                username = uName;
                NetworkServer.RegisterHandler(1002, OnServerReceiveVelocity);

            } else
            {
                CmdSetUsername(uName);
            }

            // Width and height are kept in scaled units so MarkPlayers can compare projected
            // positions against them.
            RectTransform pPanel = parentPanel.GetComponent<RectTransform>();
            canvasScale = pPanel.localScale.x;
            canvasHeight = pPanel.rect.height * canvasScale;
            canvasWidth = pPanel.rect.width * canvasScale;

            initYaw = yawMult;
            initPitch = pitchMult;
            initRoll = rollMult;
            initThrottle = throttleMultiplier;
            initLift = liftMultiplier;

            propNoise = gameObject.GetComponent<AudioSource>();
            // With the default throttle of 50 this gives pitch 1.0 and volume 0.35; at 100 it
            // reaches 1.5 and 0.6.
            propNoise.pitch = 0.5f + throttle / 100f;
            propNoise.volume = 0.1f + throttle / 200f;

            // rb must be assigned before StartPosRot, which sets its velocity.
            rb = GetComponent<Rigidbody>();

            StartPosRot();

            // StartPosRot launches the plane at transform.right * 30, so local velocity starts as
            // (30, 0, 0). speeds[0] is therefore 30, and Update needs speeds filled before the
            // first FixedUpdate.
            locVel = transform.InverseTransformDirection(rb.velocity);
            speeds = new float[3] { locVel.x, locVel.y, locVel.z };
            x = speeds[0];

            throttleText.text = throttle.ToString();
            // MarkPlayers on other clients searches for the NonLocalPlayer tag set in the other
            // branch.
            gameObject.tag = "LocalPlayer";
            // Registers this player as alive, with every part intact and a score of 0.
            sC.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID=sC.netId, isAlive=true, eA = true, rA = true, bA = true, wA = true, pA = true, score= 0});
        } else
        {
            // Only the local player's camera renders and hears the scene.
            cameraController.gameObject.GetComponent<Camera>().enabled = false;
            cameraController.gameObject.GetComponent<AudioListener>().enabled = false;
            gameObject.tag = "NonLocalPlayer";
        }

    }

    private void Update()
    {
        if (isLocalPlayer)
        {
            // x follows the forward speed computed in the latest FixedUpdate.
            x = speeds[0];
            // Respawn input
            if (Input.GetKeyDown(KeyCode.R))
            {
                Respawn();
            }
            if (Input.GetKeyDown(KeyCode.X))
            {
                StopGame();
            }

            // Controls only work while the plane has not crashed.
            if (!cameraController.isCrashed)
            {
                // Spin the propellor according to the throttle for feedback
                if (propellorTR.parent == gameObject.transform)
                {
                    // Spins only while the propellor is still a direct child of this plane; the
                    // turn per frame is throttle * 1.13 + 20 degrees, e.g. 76.5 at throttle 50.
                    propellorTR.Rotate(Vector3.forward * (throttle * 1.13f + 20), Space.World);
                }
                // Forces are zeroed every frame, so a held key yields one linearity step clamped
                // to 1: linearity 0.5 gives 0.5, and 1.2 becomes 1. FixedUpdate uses whatever the
                // last frame left here.
                pitchForce = 0;
                rollForce = 0;
                yawForce = 0;

                // Throttle changes only on key press and stays within 0..100; the text and engine
                // sound follow each change.
                if (Input.GetKeyDown(KeyCode.UpArrow) && throttle < 100)
                {
                    throttle += 10;
                    throttleText.text = throttle.ToString();
                    propNoise.pitch = 0.5f + throttle / 100f;
                    propNoise.volume = 0.1f + throttle / 200f;
                } else if (Input.GetKeyDown(KeyCode.DownArrow) && throttle > 0)
                {
                    throttle -= 10;
                    throttleText.text = throttle.ToString();
                    propNoise.pitch = 0.5f + throttle / 100f;
                    propNoise.volume = 0.1f + throttle / 200f;
                }
                // pitch is clamped based on linearity, and sets the necessary mesh
                #region movementControls
                if (Input.GetKey(KeyCode.W))
                {
                    // W gives negative pitch and the lowered elevator mesh; S gives positive
                    // pitch.
                    if (pitchForce > -1)
                    {
                        pitchForce -= linearity;
                    }

                    if (pitchForce <= -1)
                    {
                        pitchForce = -1;
                    }
                    eL.mesh = elDown;
                } else if (Input.GetKey(KeyCode.S))
                {
                    if (pitchForce < 1)
                    {
                        pitchForce += linearity;
                    }

                    if (pitchForce >= 1)
                    {
                        pitchForce = 1;
                    }
                    eL.mesh = elUp;
                } else
                {
                    eL.mesh = elNeutral;
                }

                // same for roll
                if (Input.GetKey(KeyCode.A))
                {
                    // A gives positive roll and D negative, and the wing mesh mirrors the input.
                    if (rollForce < 1)
                    {
                        rollForce += linearity;
                    }

                    if (rollForce >= 1)
                    {
                        rollForce = 1;
                    }
                    wing.mesh = wLeft;
                } else if (Input.GetKey(KeyCode.D))
                {
                    if (rollForce > -1)
                    {
                        rollForce -= linearity;
                    }

                    if (rollForce <= -1)
                    {
                        rollForce = -1;
                    }
                    wing.mesh = wRight;
                } else
                {
                    wing.mesh = wNeutral;
                }

                // same for yaw, this time I decided the plane will roll when it yaws
                if (Input.GetKey(KeyCode.Q))
                {
                    if (yawForce > -1)
                    {
                        yawForce -= linearity;
                    }

                    if (yawForce <= -1)
                    {
                        yawForce = -1;
                    }
                    // Yaw adds a tenth of itself to roll after the roll keys are read. With
                    // linearity 1, A plus E gives rollForce 1.1, and Q alone gives -0.1.
                    rollForce += yawForce / 10;
                    rudder.mesh = rLeft;
                } else if (Input.GetKey(KeyCode.E))
                {
                    if (yawForce < 1)
                    {
                        yawForce += linearity;
                    }

                    if (yawForce >= 1)
                    {
                        yawForce = 1;
                    }
                    rollForce += yawForce / 10;
                    rudder.mesh = rRight;
                } else
                {
                    rudder.mesh = rNeutral;
                }
                #endregion

                // Fire bullets on press
                if ((Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space)) && !EventSystem.current.IsPointerOverGameObject())
                {
                    // Presses over a UI element are ignored, but releasing the button or Space
                    // stops firing wherever the pointer is.
                    SetFiring(true);
                } else if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Space))
                {
                    SetFiring(false);
                }
                // fireBrake rises once per FixedUpdate, so with frameFireBrake 5 a held trigger
                // sends at most one four-bullet volley every five physics steps.
                if (isFiring && fireBrake>= frameFireBrake)
                {
                    // Runs on the server, which spawns the bullets and gives this client authority
                    // over them.
                    CmdSpawnBullets(gameObject, speeds[0], rb.angularVelocity, Time.time, netId);
                    fireBrake = 0;
                }
            }

            // UI updates
            speedText.text = Mathf.RoundToInt(speeds[0]).ToString();
            scoreText.text = scoreLocal.ToString();
            // Altitude turns yellow from 1000 and red from 1150.
            float alt = transform.position.y;
            altitudeText.text = Mathf.RoundToInt(alt).ToString();
            if (alt >= 1150)
            {
                altitudeText.color = Color.red;
            } else if (alt >= 1000)
            {
                altitudeText.color = Color.yellow;
            } else
            {
                altitudeText.color= Color.white;
            }
            // Speed bands: 15 or less is red, up to 20 yellow, 110 or more red, 80 or more yellow,
            // white in between; 18 and 95 both show yellow.
            if (x <= 15)
            {
                speedText.color = Color.red;
            } else if (x <= 20)
            {
                speedText.color = Color.yellow;
            } else if (x >= 110)
            {
                speedText.color = Color.red;
            } else if (x >= 80)
            {
                speedText.color = Color.yellow;
            } else
            {
                speedText.color = Color.white;
            }
        }
    }

    private void FixedUpdate()
    {
        // Runs on every instance, so the volley timer advances regardless of ownership.
        if (fireBrake < frameFireBrake)
        {
            fireBrake += 1;
        }
        if (isLocalPlayer)
        {
            // HUD markers are refreshed at the physics rate.
            MarkPlayers();
            // On the host this SyncVar spreads by itself; clients forward theirs each step through
            // CmdUpdateVelocities.
            velocities = rb.velocity;

            if (!isServer)
            {
                CmdUpdateVelocities(velocities);
            }

            // Local axes: x is forward (the plane launches along transform.right), y is up and z
            // is sideways.
            locVel = transform.InverseTransformDirection(velocities);

            speeds = new float[3] { locVel.x, locVel.y, locVel.z };
            if (!cameraController.isCrashed)
            {
                // This code sums the drag, thrust and lift forces and applies them
                // both essentially boil down to proportionality equations, and after tuning are somewhat approximating real values
                float[] sumForce = new float[3] { (throttle * throttleMultiplier) * ElevationLosses(transform.position.y, 10.3f), 0f, 0f };
                // Drag coefficients, indexed like speeds. Thrust in sumForce[0] is already scaled
                // by ElevationLosses, e.g. 3.75 * 0.644 at height 1000.
                float[] deltaV = new float[3] { xDrag, yDrag, zDrag };
                // we iterate through all speeds, creating drags, except for speed index 0 (forward speed), since that generates our lift
                for (int i = 0; i <= 2; i++)
                {
                    // Quadratic drag. With the defaults and a sideways speed of 2, force is 4:
                    // sumForce[2] loses 4 and sumForce[0] gains 0.4 through losses.
                    float force = speeds[i] * speeds[i] * deltaV[i];
                    if (i != 0)
                    {
                        sumForce[i] += -(force) * Mathf.Sign(speeds[i]);
                        sumForce[0] += (force) * losses;
                    } else
                    {
                        // this adds our drag to our thrust
                        sumForce[0] += -(force) * Mathf.Sign(speeds[0]);
                        // our lift equation: sum of forces in opposite direction to gravity equal proportion to the difference between our current airspeed and stall speed
                        // beyond the stall speed, the lift is net zero
                        sumForce[1] += ((Mathf.Sign(speeds[0]) * force) - stallSpeed) * liftMultiplier * ElevationLosses(transform.position.y, 10.3f);
                    }
                }

                // Lift with the defaults: forward speed 100 gives force 10, so lift is (10 - 5) *
                // 0.1 = 0.5 times the elevation factor; speed 50 gives (2.5 - 5) * 0.1 = -0.25.
                // Index 0 runs before index 1, so vertical drag is subtracted from the lift
                // already stored.
                Vector3 tempForce = new Vector3(sumForce[0], sumForce[1], sumForce[2]);
                // give us pitches and rolls when mass broken
                if (rudderGone)
                {
                    // Random walk: the offset is only reset by Respawn, so yaw drift accumulates
                    // every physics step.
                    yawOffset += Random.Range(-2f, 2f);
                }
                if (wingGone)
                {
                    // These forces act at a point 10 units along local x, ahead of the centre, so
                    // they also pitch the nose: down for a lost wing or a stall, up for a lost
                    // elevator.
                    rb.AddForceAtPosition(new Vector3(0f, -0.1f, 0f), transform.position + transform.TransformDirection(new Vector3(10f, 0f, 0f)));
                }
                if (speeds[0] < stallSpeed)
                {
                    rb.AddForceAtPosition(new Vector3(0f, -0.01f, 0f), transform.position + transform.TransformDirection(new Vector3(10f, 0f, 0f)));
                }
                if (elGone)
                {
                    rb.AddForceAtPosition(new Vector3(0f, 0.05f, 0f), transform.position + transform.TransformDirection(new Vector3(10f, 0f, 0f)));
                }

                if (!overWorld)
                {
                    // The horizontal pull toward the origin grows with distance; at (2000, y, 0)
                    // with offWorldForce 1 the force is (-2000, 0, 0).
                    rb.AddForceAtPosition(new Vector3(-transform.position.x, 0, -transform.position.z) * offWorldForce, transform.position + transform.TransformDirection(new Vector3(10f, 0f, 0f)));
                }
                // This is our control force
                Vector3 torqueToAdd = new Vector3(((rollForce * rollMult) + rollOffset), (yawForce * yawMult + yawOffset), (pitchForce * pitchMult + pitchOffset)) * Time.fixedDeltaTime * SpeedMultiplier(x);
                // Torque is (roll, yaw, pitch) in local axes, scaled by the step length and by
                // SpeedMultiplier of x. Control authority therefore fades at low and very high
                // forward speed.
                rb.AddRelativeTorque(torqueToAdd);
                // Applied in local space, so sumForce[0] acts along the nose.
                rb.AddRelativeForce(tempForce);
            }
        }
    }

    /// <summary>
    /// This uses a logistic curve to determine elevation losses:
    /// thrust equals a proportionality of sea-level thrust, determined on the 0-1 logistic scale based on the height
    /// 
    /// The logistic function at x=0 returns 1; 
    /// </summary>
    /// <param name="height"> Current height</param>
    /// <param name="num">Treated as a constant to adjust the curvature of the equation, may give more accurate results on computer</param>
    public float ElevationLosses(float height, float num)
    {
        // The exponent is height / (10 * num) - num. With num 10.3 the factor is about 0.99997 at
        // height 0, 0.644 at 1000 and exactly 0.5 at 1060.9, falling toward 0 above that.
        float scalar = 1 / (1 + Mathf.Exp((height / (num * 10)) - num));
        return scalar;
    }

    public IEnumerator RespawnCooldown()
    {
        // Restarting this coroutine from Respawn restarts the 60-second wait; the button and
        // isRespawnable stay false until it ends.
        respawnButton.interactable = false;
        isRespawnable = false;
        yield return new WaitForSeconds(60);
        respawnButton.interactable = true;
        isRespawnable = true;
    }

    public void Respawn()
    {
        // Can only respawn after crashing
        if (cameraController.isCrashed || isRespawnable)
        {
            // Runs when crashed or once the cooldown has ended; otherwise the call does nothing.
            propNoise.Play();
            if (respawnRoutine != null)
            {
                // Stopping the old coroutine keeps it from re-enabling respawn early.
                StopCoroutine(respawnRoutine);
            }
            respawnRoutine = StartCoroutine(RespawnCooldown());
            Debug.Log("new pos");

            if (isLocalPlayer)
            {
                StartPosRot();

                // Points the camera back at this plane, which CmdSpawnObjects may have switched to
                // a spawned body.
                cameraController.plane = gameObject;
                cameraController.ResetClicked();

                throttleMultiplier = initThrottle;
                liftMultiplier = initLift;
                pitchMult = initPitch;
                rollMult = initRoll;
                yawMult = initYaw;
                SetFiring(false);
                rudderGone = false;
                wingGone = false;
                elGone = false;
                pitchOffset = 0f;
                rollOffset = 0f;
                yawOffset = 0f;

                // All damage modifications removed in respawn
                rb.mass = 1.5f;
                rb.drag = 0f;
                rb.angularDrag = 1f;
                rb.useGravity = true;
                rb.isKinematic = false;
            }

            // This part is not limited to the local player: each part returns to layer 8 and its
            // collision controller is told of the respawn.
            foreach (GameObject obj in planeObjects)
            {
                obj.gameObject.layer = 8;
                PlaneCollisionController pCC = obj.GetComponent<PlaneCollisionController>();
                pCC.PlaneRespawned();
            }
            // The score sent is scoreLocal minus 15, e.g. 40 becomes 25; scoreLocal itself is not
            // changed here.
            sC.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID = sC.netId, isAlive = true, eA = true, rA = true, bA = true, wA = true, pA = true, score = scoreLocal-15 });
        }
    }

    private Vector3[] NewPos()
    {
        // Integer overload of Random.Range, so x is in -3000..999 and z in -2000..1999.
        Vector3 pos = new Vector3(Random.Range(-3000, 1000), 0, Random.Range(-2000, 2000));

        Terrain terHandler = cameraController.GetClosestCurrentTerrain(pos);
        float terHeight = terHandler.SampleHeight(pos);
        // Altitude is 150 to 300 above the terrain height sampled under that point.
        pos.y = Random.Range(terHeight + 150, terHeight + 300);
        // calculates rotation based on whether we need the plane to be pointed north or south
        // pointing towards 0,0,0 most of the time
        Vector3 eulerAngles = Vector3.zero;
        // Heading along the line to the origin. At (-1000, y, 1000), atan(1) gives 45 degrees,
        // whose right vector (0.71, 0, -0.71) heads toward the origin; for positive x the extra
        // 180 degrees turns it back toward the origin.
        float rotY = Mathf.Atan(-pos.z / pos.x) * Mathf.Rad2Deg;
        if (pos.x > 0)
        {
            rotY += 180;
        }
        eulerAngles.y = rotY;

        // Element 0 is the position and element 1 the Euler angles.
        return new Vector3[2] { pos, eulerAngles };
    }

    private void StartPosRot()
    {
        if (isLocalPlayer)

        {
            // Try not to spawn it over a mountain or right near the ground, ensure it will have some travel before crashing
            Vector3[] startVals = NewPos();

            // Forward is transform.right, so the spawn rotation is applied to Vector3.right.
            Vector3 facingDir = (Quaternion.Euler(startVals[1]) * Vector3.right);
            bool halfGroundHit = Physics.Raycast(startVals[0], facingDir, 200);
            bool halfPlaneHit = Physics.Raycast(startVals[0], -facingDir, 100);

            // Keeps drawing positions until nothing is hit within 200 units ahead or 100 behind
            // and the altitude is at most 950; there is no attempt limit.
            while (halfGroundHit || halfPlaneHit || startVals[0].y > 1000 * 0.95f)
            {
                Debug.Log("New Spawn Location");
                startVals = NewPos();
                facingDir = (Quaternion.Euler(startVals[1]) * Vector3.right);
                halfGroundHit = Physics.Raycast(startVals[0], facingDir, 200);
                halfPlaneHit = Physics.Raycast(startVals[0], -facingDir, 100);
            }

            transform.position = startVals[0];
            transform.eulerAngles = startVals[1];
            // Starts at 30 along the nose with no spin, which sets the initial speeds in Start.
            rb.velocity = transform.right * 30;
            rb.angularVelocity = Vector3.zero;
        }
    }

    [Command]
    public void CmdSpawnObjects(string oSpawn, Vector3 pos, Quaternion rot, bool isBody, GameObject planePlayer, float cutVal)
    {
        // Spawns parts at the crash site, wings, rudder and elevator are broken off
        GameObject obj = Instantiate(spawnablePrefabs[oSpawn], pos, rot);
        // On the server, the part records the owning plane's netId, this controller and cutVal,
        // and is then spawned with authority for planePlayer.
        NetworkPartController nPart = obj.GetComponent<NetworkPartController>();
        nPart.parentNetID = netId;
        nPart.planeController = this;
        nPart.cutVal = cutVal;
        NetworkServer.SpawnWithClientAuthority(obj, planePlayer);
        Rigidbody objBody = obj.GetComponent<Rigidbody>();
        // The part inherits this plane's motion, set after spawning.
        objBody.velocity = rb.velocity;
        objBody.angularVelocity = rb.angularVelocity;
        if (isBody)
        {
            // When the body is spawned the camera follows it; Respawn later points it back at the
            // plane.
            cameraController.plane = obj;
        }
    }
    [Command]
    /// <summary>
    /// Spawns bullets that travel forward, with proportionality to the current planes velocity, bullets are spawned with rotations pointed forwards
    /// Bullets are spawned over a network and attached to the plane body so that they travel with it; they apply their own force independent of the plane object
    /// </summary>
    public void CmdSpawnBullets(GameObject plane, float speed, Vector3 rVel, float calledTime, NetworkInstanceId senderID)
    {
        // With pointScalar 0, every bullet starts 10 units ahead whatever the speed; offsets are 2
        // to each side and 1 up and down.
        float pointScalar = 0;
        Vector3[] relativePosition = { new Vector3(10 + speed * pointScalar, 0, 2), new Vector3(10 + speed * pointScalar, 0, -2), new Vector3(10 + speed * pointScalar, 1, 0), new Vector3(10 + speed * pointScalar, -1, 0) };
        Vector3[] relativeRotations = { new Vector3(0, -2, 0), new Vector3(0, 2, 0), new Vector3(0, 0, 1), new Vector3(0, 0, -1) };
        for (int i=0; i<4; i++)
        {
            GameObject theBullet = Instantiate(spawnablePrefabs["Bullet"]);
            BulletController bullet = theBullet.GetComponent<BulletController>();
            PlaneController pc = plane.GetComponent<PlaneController>();
            bullet.planeController = pc;
            bullet.senderID = senderID;
            bullet.position = relativePosition[i];
            // Rotations are divided by 5, giving the side bullets a spread of 0.4 and the top and
            // bottom ones 0.2.
            bullet.rotation = relativeRotations[i]/5;
            // Parented to the plane before spawning, with authority given to the plane's owner.
            theBullet.transform.parent = plane.transform;
            NetworkServer.SpawnWithClientAuthority(theBullet, plane);
        }
    }

    public void SetFiring(bool firing)
    {
        isFiring = firing;
    }

    public void MarkPlayers()
    {
        
        // Every object tagged NonLocalPlayer is a target; targets may carry a PlaneController or a
        // NetworkTargetController, as the try below handles.
        GameObject[] targetPlayers = GameObject.FindGameObjectsWithTag("NonLocalPlayer");
        // Aim cursor: a point 200 units ahead of the nose is taken into camera space, scaled by
        // 5.55/200, then divided by canvasScale for the panel.
        Vector3 relativePos = cameraController.transform.InverseTransformPoint(transform.position + transform.TransformDirection(200, 0, 0));
        relativePos = (relativePos * 5.55f / (200));
        Vector2 newPos = new Vector2(relativePos.x, relativePos.y) / canvasScale;
        cursor.localPosition = newPos;

        // I am constantly checking however many players/enemies are alive and have markers appropriately tracking/labelling them
        // Remove all markers that are no longer targets
        List<GameObject> toRemove = new List<GameObject>();
        // Keys to drop are collected first, because removing from a dictionary while enumerating
        // it throws InvalidOperationException. Each map is pruned on its own, since name tags
        // exist only for non-layer-11 targets.
        foreach(KeyValuePair<GameObject, GameObject> mark in playerMarkers)
        {
            if (!targetPlayers.Contains(mark.Key))
            {
                toRemove.Add(mark.Key);
            }
        }
        foreach(GameObject toRemoveMarker in toRemove)
        {
            Destroy(playerMarkers[toRemoveMarker]);
            playerMarkers.Remove(toRemoveMarker);
        }
        List<GameObject> toShootRemove = new List<GameObject>();
        foreach (KeyValuePair<GameObject, GameObject> mark in shooterMarkers)
        {
            if (!targetPlayers.Contains(mark.Key))
            {
                toShootRemove.Add(mark.Key);
            }
        }
        foreach (GameObject toRemoveShootMarker in toShootRemove)
        {
            Destroy(shooterMarkers[toRemoveShootMarker]);
            shooterMarkers.Remove(toRemoveShootMarker);
        }
        List<GameObject> toRemoveNametags = new List<GameObject>();
        foreach (KeyValuePair<GameObject, GameObject> tag in nameTags)
        {
            if (!targetPlayers.Contains(tag.Key))
            {
                toRemoveNametags.Add(tag.Key);
            }
        }
        foreach (GameObject toRemoveTag in toRemoveNametags)
        {
            Destroy(nameTags[toRemoveTag]);
            nameTags.Remove(toRemoveTag);
        }
        // For each target add a marker or update marker accordingly
        foreach (GameObject target in targetPlayers)
        {
            Vector3 targetVel = new Vector3();
            PlaneController targetPC = null;
            try
            {
                // If reading PlaneController throws, the velocity comes from a
                // NetworkTargetController instead.
                targetPC = target.GetComponent<PlaneController>();
                targetVel = targetPC.velocities;
            }
            catch
            {
                NetworkTargetController targetNC = target.GetComponent<NetworkTargetController>();
                targetVel = targetNC.velocities;
            }
            // Lead time is distance divided by (1000 + own forward speed). A target 500 units away
            // at speed 100 gives about 0.45 s, so one flying at 50 is led by about 23 units.
            float timeBasedOnDistance = (Mathf.Abs(Vector3.Magnitude(transform.position - target.transform.position))) / (1000 + speeds[0]);
            Vector3 tPos = cameraController.transform.InverseTransformPoint(target.transform.position);
            Vector3 tPosVel = cameraController.transform.InverseTransformPoint(target.transform.position + targetVel * timeBasedOnDistance);
            // Dividing by |z| projects each camera-space point onto a plane at depth 5.55, the
            // same scale the cursor uses.
            tPos = (tPos * 5.55f / Mathf.Abs(tPos.z));
            tPosVel = (tPosVel * 5.55f / Mathf.Abs(tPosVel.z));
            // Markers show only for points in front of the camera whose projected x and y stay
            // within the panel's scaled width and height.
            if (tPos.z>0 && Mathf.Abs(tPos.x) <= canvasWidth && Mathf.Abs(tPos.y) <= canvasHeight)
            {
                
                Vector2 newMarkerPos = new Vector2(tPos.x / canvasScale, tPos.y / canvasScale);
                Vector2 newShootAtPos = new Vector2(tPosVel.x / canvasScale, tPosVel.y / canvasScale);

                if (!playerMarkers.ContainsKey(target))
                {
                    GameObject marker = new GameObject();
                    Image img = marker.AddComponent<Image>();
                    img.sprite = markerImg;
                    RectTransform markRT = marker.GetComponent<RectTransform>();
                    markRT.SetParent(parentPanel.transform);
                    markRT.localPosition = new Vector3(newMarkerPos.x, newMarkerPos.y, 0);
                    markRT.localEulerAngles = Vector3.zero;
                    markRT.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                    // Layer 11 targets get the target sprites at half size.
                    if (target.gameObject.layer == 11)
                    {
                        img.sprite = targetMarkerImg;
                        markRT.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    }
                    marker.SetActive(true);
                    playerMarkers.Add(target, marker);

                    // Now shootMarkers
                    GameObject shootMarker = new GameObject();
                    Image shootImg = shootMarker.AddComponent<Image>();
                    shootImg.sprite = shootMarkerImg;
                    RectTransform shootTR = shootMarker.GetComponent<RectTransform>();
                    shootTR.SetParent(parentPanel.transform);
                    shootTR.localPosition = new Vector3(newShootAtPos.x, newShootAtPos.y, 0);
                    shootTR.localEulerAngles = Vector3.zero;
                    shootTR.localScale = new Vector3(0.2f, 0.2f, 0.2f);
                    if (target.gameObject.layer == 11)
                    {
                        shootImg.sprite = targetShootMarkerImg;
                        shootTR.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                    }
                    shootMarker.SetActive(true);
                    shooterMarkers.Add(target, shootMarker);
                }
                else
                {
                    playerMarkers[target].SetActive(true);
                    shooterMarkers[target].SetActive(true);
                    RectTransform markRT = playerMarkers[target].GetComponent<RectTransform>();
                    markRT.localPosition = new Vector3(newMarkerPos.x, newMarkerPos.y, 0);
                    markRT.localEulerAngles = Vector3.zero;
                    RectTransform shootTR = shooterMarkers[target].GetComponent<RectTransform>();
                    Vector3 relativeShootPos = shootTR.localPosition;
                    // The lead marker moves halfway from its old position to the new prediction
                    // each step, smoothing jumps: old 100 and new 0 give 50.
                    shootTR.localPosition = new Vector3(relativeShootPos.x + newShootAtPos.x, relativeShootPos.y + newShootAtPos.y, 0)/2;
                    shootTR.localEulerAngles = Vector3.zero;
                }
                //Name tags
                if (!(target.gameObject.layer == 11))
                {
                    // Name tags appear only for targets not on layer 11 and show their synced
                    // username.
                    if (!nameTags.ContainsKey(target))
                    {
                        GameObject nameTag = Instantiate(nameTagPrefab);
                        Text nTxt = nameTag.GetComponent<Text>();
                        nTxt.text = target.gameObject.GetComponent<PlaneController>().username;
                        RectTransform nameTR = nameTag.GetComponent<RectTransform>();
                        nameTR.SetParent(parentPanel.transform);
                        nameTR.localPosition = new Vector3(newMarkerPos.x, newMarkerPos.y+20, 0);
                        nameTR.localEulerAngles = Vector3.zero;
                        nameTR.localScale = new Vector3(1, 1, 1);
                        nameTag.SetActive(true);
                        nameTags.Add(target, nameTag);
                    }
                    else
                    {
                        nameTags[target].SetActive(true);
                        RectTransform nameTR = nameTags[target].GetComponent<RectTransform>();
                        Text nTxt = nameTags[target].GetComponent<Text>();
                        nTxt.text = target.gameObject.GetComponent<PlaneController>().username;
                        nameTR.localPosition = new Vector3(newMarkerPos.x, newMarkerPos.y+20, 0);
                        nameTR.localEulerAngles = Vector3.zero;
                    }
                }
                // Is target alive?
                try
                {
                    // Hides a dead plane's markers; the empty catch skips targets without a
                    // PlaneController or without a name tag.
                    bool alive = targetPC.isAlive;
                    if (!alive)
                    {
                        playerMarkers[target].SetActive(false);
                        shooterMarkers[target].SetActive(false);
                        nameTags[target].SetActive(false);
                    }
                } catch
                {
                }

            }
            else
            {
                // Off screen or behind the camera, existing markers are hidden rather than
                // destroyed, so they can be reused.
                if (playerMarkers.ContainsKey(target))
                {
                    playerMarkers[target].SetActive(false);
                    shooterMarkers[target].SetActive(false);
                    if (!(target.gameObject.layer == 11))
                    {
                        nameTags[target].SetActive(false);
                    }
                }
            }
        }
    }

    public void DestroyObjectFunc(GameObject _obj)
    {
        // NetworkServer.Destroy needs the server, so clients route the call through
        // CmdDestroyObject.
        if (isServer)
        {
            DestroyObject(_obj);
        } else if (!isServer)
        {
            CmdDestroyObject(_obj);
        }

    }

    public void DestroyObject(GameObject _obj)
    {
        NetworkServer.Destroy(_obj);
    }
    [Command]
    void CmdDestroyObject(GameObject obj)
    {
        DestroyObject(obj);
    }

    private float SpeedMultiplier(float speed)
    {
        // when speed increases, the reaction increases up to 90 m/s
        // after that, we still see a gradual decline, but slowed
        // after 160m/s, a plane will almost certainly fail to pull up from any dive
        float mult = 0;
        // Below zero the result is negative: speed -12 gives -0.5, and speed 0 gives about -0.047.
        if (speed <= 0)
        {
            mult = (-1 / (1 + Mathf.Exp((speed / 4) + 3)));
        }
        else if (speed <= 37)
        {
            // Rises from about 0.047 just above 0, through 0.5 at 12, to about 0.998 at 37.
            mult = (1 / (1 + Mathf.Exp((-speed / 4) + 3)));
        } else if (speed > 37)
        {
            // Above 37 it stays near 1 until the exponent nears zero: 0.5 at 120 and about 0.007
            // at 130.
            mult = (1 / (1 + Mathf.Exp(speed/2-60)));
        }
        return mult;
    }

    public void AddScore(int num, NetworkInstanceId id)
    {
        // The base is this client's scoreLocal; the server adds num and writes the result to
        // ServerController.
        if (isServer)
        {
            ChangeScore(num, id, scoreLocal);
        } else
        {
            CmdAddScore(num, id, scoreLocal);
        }
    }

    [Command]
    void CmdAddScore(int num, NetworkInstanceId id, int cScore)
    {
        ChangeScore(num, id, cScore);
    }

    void ChangeScore(int num, NetworkInstanceId id, int cScore)
    {
        // Each call also reports the player as alive with all parts present.
        sC.UpdatePlayerSettings(new ServerController.PlayerStatList { playerID = sC.netId, isAlive = true, eA = true, rA = true, bA = true, wA = true, pA = true, score = cScore + num });
    }

    public void SpawnParticlesFunc(Vector3 pos, bool isHit, bool isCrash)
    {
        // Particles are spawned over the network, so clients ask the server through
        // CmdSpawnParticles.
        if (isServer)
        {
            StartCoroutine(SpawnParticles(pos, isHit, isCrash));
        }
        else
        {
            CmdSpawnParticles(pos, isHit, isCrash);
        }
    }
    private IEnumerator SpawnParticles(Vector3 pos, bool isHit, bool isCrash)
    {
        GameObject newParticles = Instantiate(particleObject);
        newParticles.transform.position = pos;
        AudioSource particleSource = newParticles.GetComponent<AudioSource>();
        // Crash takes priority over hit, and only the crash sound gets a maxDistance of 2000.
        if (isCrash)
        {
            particleSource.clip = crashSound;
            particleSource.maxDistance = 2000;
        } else if (isHit)
        {
            particleSource.clip = metalSound;
        } else
        {
            particleSource.clip = dirtSound;
        }
        // Spawned on all clients, then destroyed by the server four seconds later.
        NetworkServer.Spawn(newParticles);
        yield return new WaitForSeconds(4f);
        NetworkServer.Destroy(newParticles);
    }
    [Command]
    void CmdSpawnParticles(Vector3 pos, bool isHit, bool isCrash)
    {
        StartCoroutine(SpawnParticles(pos, isHit, isCrash));
    }

    [Command]
    void CmdSetUsername(string user)
    {
        // Set on the server so the SyncVar reaches every client, where MarkPlayers reads it for
        // name tags.
        username = user;
    }

    public void StopGame()
    {
        if (isLocalPlayer)
        {
            Debug.Log("Stop Clicked");
            // Only the owning player can leave the session through the network controller.
            network.StopGamePlay();
        }
    }

    public void SensitivityChanged()
    {
        // Stored under the key Start reads, so the value survives restarts.
        sensitivity = sensSlider.value;
        PlayerPrefs.SetFloat("sens", sensitivity);
        PlayerPrefs.Save();
    }
    public void LinearityChanged()
    {
        // linearity is the step Update adds to each control force, so it sets how strong a single
        // held key is.
        linearity = linSlider.value;
        PlayerPrefs.SetFloat("lin", linearity);
        PlayerPrefs.Save();
    }

    public void SettingsPressed()
    {
        if (isLocalPlayer)
        {
            // Toggles the panel; CloseSettingsPressed always hides it.
            showingSettings = !showingSettings;
            settingsPanel.SetActive(showingSettings);
        }
    }
    public void CloseSettingsPressed()
    {
        if (isLocalPlayer)
        {
            showingSettings = false;
            settingsPanel.SetActive(showingSettings);
        }
    }

    public void SendVelocity(Vector3 velToSend)
    {
        // Sends on the client connection with message id 1002, the id the host registered
        // OnServerReceiveVelocity for in Start.
        VelocityMessage velMsg = new VelocityMessage();
        velMsg.velocity = velToSend;
        network.client.Send(1002, velMsg);
    }

    void OnServerReceiveVelocity(NetworkMessage velMsg)
    {
        // Writes the received value into this instance's velocities SyncVar.
        var velocityFromPlayer = velMsg.ReadMessage<VelocityMessage>();
        velocities = velocityFromPlayer.velocity;
    }
    [Command]
    void CmdUpdateVelocities(Vector3 vel)
    {
        // Runs on the server so the SyncVar change reaches the other clients.
        velocities = vel;
    }

}
