using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// Controls for a spawned part
public class NetworkPartController : NetworkBehaviour
{
    public bool selfColliding = false;  // Collide with parent?

    [SyncVar]
    public NetworkInstanceId parentNetID;  // ID of parent object
    public float waitForCollisions;     // How long to wait before turning on collisions

    public PlaneController planeController;  // Parent plane controller

    [SyncVar]
    public float cutVal;                // Cut value
    public GameNetworkController game;

    // Start is called before the first frame update
    void Start()
    {
        // Total lifetime is waitForCollisions plus 100 seconds.
        StartCoroutine(CollisionWait());

        // Each client applies the synced cut value to its own material instance at start.
        GetComponent<Renderer>().material.SetFloat("_Cutoff", cutVal);        
    }

    // Update is called once per frame
    void Update()
    {

    }





    /// <summary>
    /// Clients can't call NetworkServer.Destroy, so non-server instances send a Command.
    /// </summary>
    private void DestroyObjectGlobal(GameObject obj)
    {
        if (isServer)
        {
            DestroyObjectLocal(obj);
        }
        else
        {
            CmdDestroyObject(obj);
        }
    }

    private void DestroyObjectLocal(GameObject obj)
    {
        NetworkServer.Destroy(obj);
    }



    [Command]
    void CmdDestroyObject(GameObject obj)
    {
        DestroyObjectLocal(obj);
    }





    IEnumerator CollisionWait()
    {
        yield return new WaitForSeconds(waitForCollisions);
        // Set only after the delay, so a fresh part doesn't start out colliding with its parent.
        selfColliding = true;

        yield return new WaitForSeconds(100.0f);
        DestroyObjectGlobal(gameObject);
    }
}
