/*
 * Runs on every peer but spawns targets only on the server, one every 10 seconds.
 * DestroyObjectFunc lets any peer destroy a networked object: the server destroys it directly, and
 * a client sends a command to the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

// Accessed from all clients
public class GameNetworkController : NetworkBehaviour
{
    public GameObject targetObject;

    // Use this for initialization
    void Start()
    {
        if (isServer)
        {
            StartCoroutine(SpawnObjects());
        }
    }

    void Update()
    {

    }


    public void DestroyObjectFunc(GameObject obj)
    {
        if (isServer)
        {
            DestroyObject(obj);
        }
        else
        {
            CmdDestroyObject(obj);
        }
    }

    public void DestroyObject(GameObject obj)
    {
        NetworkServer.Destroy(obj);
    }



    /// <summary>
    /// Commands execute on the server, where NetworkServer.Destroy is valid.
    /// </summary>
    [Command]
    void CmdDestroyObject(GameObject obj)
    {
        DestroyObject(obj);
    }

    IEnumerator SpawnObjects() // When given prefab instance, spawns it
    {
        while (true)
        {
            // Integer Random.Range excludes its maximum, so x and z fall within 0 to 999 at a
            // height of 1000.
            Vector3 newObjPos = new Vector3(Random.Range(0, 1000), 1000, Random.Range(0, 1000));
            GameObject newObj = Instantiate(targetObject);
            NetworkServer.Spawn(newObj);
            newObj.transform.position = newObjPos;
            newObj.transform.eulerAngles = new Vector3(0, Random.Range(0, 360), 0);
            // This is a plain field set after spawning, so only the server's copy of the target
            // holds the reference.
            newObj.GetComponent<NetworkTargetController>().gameNetworkController = this;
            yield return new WaitForSeconds(10.0f);
        }
    }
}
