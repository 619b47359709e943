/*
 * A bullet finds the plane whose netId matches the synced senderID and parents itself to it. It
 * then takes the synced position and rotation as offsets from that plane, inherits the plane's
 * velocity and gets an extra push from the plane's bulletForce. Only the copy with authority runs
 * the 10-second lifetime and the collision handling. These award score, destroy hit players and
 * spend bounces through the parent's PlaneController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BulletController : NetworkBehaviour
{
    // Local references
    public PlaneController planeController;
    private Rigidbody rigidbody;

    [SyncVar]
    public Vector3 position;            // Position to spawn at
    [SyncVar]
    public Vector3 rotation;            // Rotation at time of spawn
    [SyncVar]
    public NetworkInstanceId senderID;  // Sender of the bullet
    private bool isLocalObject = false; // Throwaway

    public int bouncesAllowed = 0;

    public GameNetworkController gameNetworkController;

    private void Start()
    {
        rigidbody = gameObject.GetComponent<Rigidbody>();

        // Parenting to localplayer
        GameObject localPlayer = GameObject.FindGameObjectWithTag("LocalPlayer");
        // The sender is found by comparing netIds. This needs an object tagged LocalPlayer to
        // exist, because its PlaneController is read before any other check.
        if (localPlayer.GetComponent<PlaneController>().netId == senderID)
        {
            // Parenting to the local player if this is the object's sender
            transform.parent = localPlayer.transform;
            isLocalObject = true;
        }
        else
        {
            // Parenting to the non-local player if this ISN'T the object's sender
            GameObject[] nonLocalPlayers = GameObject.FindGameObjectsWithTag("NonLocalPlayer");
            foreach (GameObject player in nonLocalPlayers)
            {
                if (player.gameObject.layer != 11)
                {
                    if (player.gameObject.GetComponent<PlaneController>().netId == senderID)
                    {
                        transform.parent = player.transform;
                    }
                }
            }
        }


        // This relies on one of the branches above having parented the bullet to its sender.
        planeController = transform.parent.gameObject.GetComponent<PlaneController>();

        // Because the bullet is now parented, these synced values are offsets in the sender
        // plane's local space.
        transform.localPosition = position;
        transform.localEulerAngles = rotation;

        // When a match was found, this equals the synced value, since the parent was chosen by
        // that same netId.
        senderID = planeController.netId;


        rigidbody.velocity = planeController.rb.velocity;        
        // VelocityChange ignores mass, and bulletForce is turned from bullet-local into world
        // space. For example, a plane at 50 forward with bulletForce (0,0,100) gives about 150
        // along the bullet's forward when the two are aligned.
        rigidbody.AddForce(transform.TransformDirection(planeController.bulletForce), ForceMode.VelocityChange);

        // Only one copy schedules the timed destroy, so only one destroy request is sent.
        if (hasAuthority)
        {
            StartCoroutine(TimeKill());
        }
    }

    private void Update()
    {
        
    }

    private void OnCollisionEnter(Collision other)
    {
        // Only the authoritative copy reacts, so each hit is scored once across clients.
        if (hasAuthority)
        {
            if (other.gameObject.tag == "NonLocalPlayer")
            {
                // Hitting someone else
                planeController.AddScore(10, senderID);
                planeController.DestroyObjectFunc(other.gameObject);

                planeController.SpawnParticlesFunc(other.transform.position, false, false);

            }
            else if (other.gameObject.layer == 8)
            {
                // Hitting a part
                if (other.gameObject.GetComponent<PlaneCollisionController>().pC.netId != senderID)
                {
                    // Hitting the sender's own parts scores nothing, but the collision still
                    // spends a bounce or destroys the bullet below.
                    planeController.AddScore(5, senderID);
                    planeController.SpawnParticlesFunc(transform.position, false, false);

                }
            }


            // Every collision counts, scored or not. With bouncesAllowed at 2, the third collision
            // destroys the bullet.
            if (bouncesAllowed > 0)
            {
                // Don't kill bullet, but reduce bounce
                bouncesAllowed--;
            }
            else
            {
                // Kill bullet
                planeController.DestroyObjectFunc(gameObject);
            }

        }
    }

    IEnumerator TimeKill()
    {
        yield return new WaitForSeconds(10.0f);
        // This fires 10 seconds after Start, counted on the authoritative copy only.
        planeController.DestroyObjectFunc(this.gameObject);
    }
}
