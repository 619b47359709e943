using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkTargetController : NetworkBehaviour {
    public Rigidbody rb;
    public Vector3 movementForce = new Vector3(30, 0, 0);   // Force the targets 'think' with

    private Vector3 rotForce;       // Force the targets rotate with

    public GameNetworkController gameNetworkController; // All clients have a reference to their game network controller

    [SyncVar]
    public Vector3 velocities;

    // Use this for initialization
    void Start ()
    {
        // Small random yaw torque so each target turns its own way.
        rotForce = new Vector3(0, Random.Range(-0.01f, 0.01f), 0);
        rb = GetComponent<Rigidbody>(); // The rigidbody the target will control

        StartCoroutine(TimeDestroy());  // Lifetime
    }
	
    private void FixedUpdate()
    {
        rb.AddTorque(rotForce);
        // Adds 30 to local x velocity every physics step, so speed keeps growing unless something
        // slows it.
        rb.AddRelativeForce(movementForce, ForceMode.VelocityChange);
    }

    // Update is called once per frame
    void Update () {

        // Only the server writes this SyncVar; clients receive the value.
        if (isServer)
        {
            // Sending message to all clients to update their target rigidbody velocity
            velocities = rb.velocity;
        }
	    
	}

    private void OnCollisionEnter(Collision other)
    {
        StopCoroutine(TimeDestroy());
    }

    IEnumerator TimeDestroy()                           // TIME TO DIE :)
    {
        yield return new WaitForSeconds(120.0f);

        // Calls the server-side destroy directly, which relies on the reference only the
        // server-side instance is given.
        gameNetworkController.DestroyObject(gameObject);

    }
}
