/*
 * Tracks damage to one plane part on the local player's plane, turning hits into health loss,
 * visual fading and weaker flight controls. OnCollisionEnter and OnTriggerEnter decide whether a
 * hit counts and call Collide. Collide either scales the part's multipliers on PlaneController or,
 * once health runs out or the hit is not a bullet, detaches the part through DestroyedNotBody or
 * DestroyedBody. Each change is sent to ServerController.UpdatePlayerSettings as a snapshot of
 * five parts read from partControllersDict, which Start fills. PlaneRespawned restores only this
 * part's own state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PlaneCollisionController : MonoBehaviour
{
    public PlaneController pC;
    public ServerController sC;
    public Vector3 rot;
    public CameraController cam;
    public GameObject networkReplace;

    Renderer renderer;
    /// <summary>
    /// Starts at 10, so cut = 1 - health / 10 begins at 0.
    /// </summary>
    float health = 10f;
    /// <summary>
    /// Goes from 0 (intact) to 1 (gone); written to the material's _Cutoff and sent in every
    /// snapshot.
    /// </summary>
    public float cut = 0f;

    public bool isAttached = true;

    public bool acceptCollisions = true;

    public SpriteRenderer thisColor;

    /// <summary>
    /// Keyed by transform name; Collide reads the keys Elevator, Rudder, Body, Wing and Propellor,
    /// so all five must exist among the parent's children.
    /// </summary>
    public Dictionary<string, PlaneCollisionController> partControllersDict = new Dictionary<string, PlaneCollisionController>();

    private void Start()
    {
        rot = transform.localEulerAngles;
        pC = GetComponentInParent<PlaneController>();
        sC = GetComponentInParent<ServerController>();

        renderer = GetComponent<Renderer>();
        // The parent's children include this object, so the dictionary holds its own entry too;
        // two parts with the same name make Add throw.
        PlaneCollisionController[] plCols = transform.parent.gameObject.GetComponentsInChildren<PlaneCollisionController>();
        foreach (PlaneCollisionController pol in plCols)
        {
            partControllersDict.Add(pol.transform.name, pol);
        }
    }

    void Update()
    {

    }

    private void OnCollisionEnter(Collision other)
    {
        // Only the local player's plane handles hits, and a detached part ignores any further
        // hits.
        if(pC.isLocalPlayer && isAttached)
        {
            bool doCollide = true;
            bool isBullet = false;
            BulletController bC = null;
            // Objects on layer 10 must carry a NetworkPartController; every other layer takes the
            // first branch.
            if (other.gameObject.layer != 10)
            {
                if(other.gameObject.layer == 9)
                {
                    pC.SpawnParticlesFunc(transform.position, true, false);
                    isBullet = true;
                    NetworkInstanceId networkID = pC.netId;
                    bC = other.gameObject.GetComponent<BulletController>();
                    // A bullet fired by this same plane is ignored.
                    if(bC.senderID == networkID)
                    {
                        doCollide = false;
                    }
                    else
                    {
                        doCollide = true;
                    }
                }
                else
                {
                    pC.SpawnParticlesFunc(transform.position, false, true);
                    doCollide = true;
                }

                // Layer 12 always collides and counts as a bullet, overriding the choice made in
                // the else branch just above.
                if(other.gameObject.layer == 12)
                {
                    doCollide = true;
                    isBullet = true;
                }
            }
            else
            {
                NetworkPartController npc = other.gameObject.GetComponent<NetworkPartController>();
                // A part from another plane always collides; a part from this plane collides only
                // when selfColliding is set.
                if (npc.parentNetID != pC.netId)
                {
                    doCollide = true;
                }
                else
                {
                    if (npc.selfColliding)
                    {
                        doCollide = true;
                    }
                    else
                    {
                        doCollide = false;
                        Debug.Log("Hit own object");
                    }
                }
            }
            if (doCollide)
            {
                Collide(isBullet);
            }
        }
    }

    void Collide(bool isBullet)
    {
        // The integer overload of Random.Range excludes its maximum, so this always removes 1, and
        // ten bullet hits bring health from 10 to 0.
        health -= Random.Range(1,2);

        // A hit that is not a bullet destroys the part at once, whatever its health.
        if (health <= 0f || !isBullet)
        {
            health = 0;
            cut = 1f - health / 10f;
            renderer.material.SetFloat("_Cutoff", cut);
            // Alpha rises as health falls: health 10 gives 0, 5 gives 0.4, and 0 gives 0.8.
            thisColor.color = new Color(1f, 1f, 1f, 0.8f - health * 0.08f);

            if (transform.name != "Body")
            {
                DestroyedNotBody();
                // Set before the snapshot so that this part is reported as detached.
                isAttached = false;
                sC.UpdatePlayerSettings(
                    new ServerController.PlayerStatList
                    {
                        playerID = sC.netId, isAlive = true, eA = partControllersDict["Elevator"].isAttached, eC = partControllersDict["Elevator"].cut,
                        rA = partControllersDict["Rudder"].isAttached, rC = partControllersDict["Rudder"].cut, bA = partControllersDict["Body"].isAttached, bC = partControllersDict["Body"].cut,
                        wA = partControllersDict["Wing"].isAttached, wC = partControllersDict["Wing"].cut, pA = partControllersDict["Propellor"].isAttached, pC = partControllersDict["Propellor"].cut,
                        score = pC.scoreLocal
                    });
            }
            else
            {
                DestroyedBody();
                isAttached = false;
                // Losing the body reports the player as dead, with every part detached.
                sC.UpdatePlayerSettings(
                    new ServerController.PlayerStatList
                    {
                        playerID = sC.netId, isAlive = false, eA = false, rA = false, bA = false, wA = false, pA = false,
                        score = pC.scoreLocal
                    });
            }
        }
        else
        {
            cut = 1f - health / 10f;
            renderer.material.SetFloat("_Cutoff", cut);
            thisColor.color = new Color(1f, 1f, 1f, 0.8f - health * 0.08f);
            Debug.Log(0.4f - health * 0.04f);
            if (transform.name == "Elevator")
            {
                // With health 6, pitchMult becomes 0.6 × initPitch and the offset is drawn from
                // −12 to 12. With health 10 the range would be zero.
                pC.pitchMult = pC.initPitch * (health / 10f);
                pC.pitchOffset = Random.Range(-(30f - (health * 3f)), (30f - (health * 3f)));

            }
            else if (transform.name == "Propellor")
            {
                pC.throttleMultiplier = pC.initThrottle * (health / 10f);
            }
            else if (transform.name == "Wing")
            {
                pC.liftMultiplier = pC.initLift * (health / 10f);
                pC.rollMult = pC.initRoll * (health / 10f);
                pC.rollOffset = Random.Range(-(30f - (health * 3f)), (30f - (health * 3f)));

            }
            else if (transform.name == "Rudder")
            {
                pC.yawMult = pC.initYaw * (health / 10f);
                pC.yawOffset = Random.Range(-(30f - (health * 3f)), (30f - (health * 3f)));
            }
            sC.UpdatePlayerSettings(
                new ServerController.PlayerStatList
                {
                    playerID = sC.netId, isAlive = true, eA = partControllersDict["Elevator"].isAttached, eC = partControllersDict["Elevator"].cut,
                    rA = partControllersDict["Rudder"].isAttached, rC = partControllersDict["Rudder"].cut, bA = partControllersDict["Body"].isAttached, bC = partControllersDict["Body"].cut,
                    wA = partControllersDict["Wing"].isAttached, wC = partControllersDict["Wing"].cut, pA = partControllersDict["Propellor"].isAttached, pC = partControllersDict["Propellor"].cut,
                    score = pC.scoreLocal
                });
        }
    }

    void DestroyedBody()
    {
        pC.throttleMultiplier = 0f;
        pC.liftMultiplier = 0f;
        
        pC.pitchMult = 0f;
        pC.rollMult = 0f;
        pC.yawMult = 0f;
        // Making the rigidbody kinematic stops physics from moving the wreck.
        pC.rb.isKinematic = true;
        cam.isCrashed = true;
        pC.propNoise.Stop();
        thisColor.color = new Color(1f, 1f, 1f, 0.8f - health * 0.08f);
        // Walks the parent's direct children and detaches each part that is still attached.
        // Children without this component are skipped, as are the named Body, Main Camera and
        // Canvas.
        foreach (Transform child in transform.parent.transform)
        {
            if (child.name != "Body" && child.name != "Main Camera" && child.name != "Canvas")
            {
                PlaneCollisionController pcc = child.GetComponent<PlaneCollisionController>();
                if(pcc != null)
                {
                    if (pcc.isAttached)
                    {
                        // Health is zeroed first so that DestroyedNotBody sets the part's alpha to
                        // the full 0.8.
                        pcc.health = 0f;
                        pcc.isAttached = false;
                        pcc.DestroyedNotBody();
                    }
                }
            }
        }
        // The true flag marks the spawned debris as the body, and cut passes on its fade level.
        pC.CmdSpawnObjects(name, transform.position, transform.rotation, true, pC.gameObject, cut);
    }

    void DestroyedNotBody()
    {
        
        thisColor.color = new Color(1f, 1f, 1f, 0.8f - health * 0.08f);
        if (transform.name == "Elevator")
        {
            pC.elGone = true;
            // Changes apply to the current multiplier, so losses add up: after the wing's division
            // by 1000, losing the elevator halves lift again.
            pC.liftMultiplier = pC.liftMultiplier / 2f;
            pC.pitchMult = 0f;

        }
        else if (transform.name == "Propellor")
        {
            pC.throttleMultiplier = 0f;
        }
        else if (transform.name == "Wing")
        {
            pC.wingGone = true;
            pC.liftMultiplier = pC.liftMultiplier / 1000f;
            // With the wing gone, a random roll bias from −100 to 100 stays in place while
            // rollMult is zero.
            pC.rollOffset = Random.Range(-100f, 100f);
            pC.rollMult = 0f;

        }
        else if (transform.name == "Rudder")
        {
            pC.rudderGone = true;
        }

        // Spawns debris for this part with the body flag set to false.
        pC.CmdSpawnObjects(name, transform.position, transform.rotation, false, pC.gameObject, cut);
    }

    /// <summary>
    /// The trigger path reacts only to layer 12 and always counts the hit as a bullet.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.layer == 12 && pC.isLocalPlayer && isAttached)
        {
            Collide(true);
        }
    }

    /// <summary>
    /// Resets only this part. The PlaneController multipliers and gone flags are not touched here.
    /// </summary>
    public void PlaneRespawned()
    {
        health = 10f;
        
        thisColor.color = new Color(1f, 1f, 1f, 0.8f - health * 0.08f);
        cut = 0f;
        renderer.material.SetFloat("_Cutoff", 0f);
        isAttached = true;
    }


}
