using UnityEngine;

public class CameraController : MonoBehaviour
{
    // Local references
    public Vector3 planeDistance;   // Calculated (base) position of camera relative to plane
    /// <summary>
    /// Plane the camera orbits; nearly all of Update does nothing while this is null.
    /// </summary>
    public GameObject plane;        // Parent plane
    private Vector3 planePrevRot;   // Previous rotation of the parent plane, as Euler angles
    private Vector3 planeDifference;// Difference between ps and cs

    private Vector3 defaultPos;     // Position stored at startup
    public PlaneController planeController;

    // Mouse rotation values
    private float xRot = 177.2f;
    private float yRot = 106.5f;
    private float defXRot;
    private float defYRot;

    private float distanceFloat;
    private float defDistance;      // Distance in a vector3

    public bool isCrashed = false;

    private float minHeight = 0f;   // Minimum height the camera can go to


    // Start is called before the first frame update
    void Start()
    {
        // Assigning local references
        planeDistance = transform.localPosition;
        // Offsets are read from localPosition before unparenting, because afterwards localPosition
        // would be the world position.
        planeDifference = planeDistance;
        defaultPos = planeDistance;

        // Detached so the camera follows by computed position and doesn't inherit the plane's
        // roll.
        transform.parent = null;

        // Setting base camera rotations
        planePrevRot = plane.transform.rotation.eulerAngles;

        // Setting base xyz camera rotations
        distanceFloat = planeDistance.magnitude;
        defDistance = distanceFloat;

        defXRot = xRot;
        defYRot = yRot;

        if (!planeController.isLocalPlayer)
        {
            GetComponent<AudioListener>().enabled = false;
        }

        // Change terrain detail values
        Terrain[] allTerrains = Terrain.activeTerrains;
        foreach (Terrain t in allTerrains)
        {
            t.detailObjectDistance = 500f;
            t.detailObjectDensity = 0.03f;
            t.treeBillboardDistance = 4000f;
            t.treeDistance = 5000f;
        }


    }

    // Update is called once per frame
    void Update()
    {
        // Getting the minimum height of the camera (terrain height + 5)
        try
        {
            // GetClosestCurrentTerrain returns null when no terrain matches, so SampleHeight
            // throws and the catch below applies a flat floor of 5.
            minHeight = GetClosestCurrentTerrain(transform.position).SampleHeight(transform.position) + 5; // Getting the terrain sample height at the current position of the camera
        }
        catch (System.NullReferenceException)
        {
            planeController.overWorld = false;
            minHeight = 5;
        }


        if (plane != null)
        {
            // While the camera is shown the crash text/buttons
            if (isCrashed)
            {
                // Keep the last position of the camera relative to the plane (including height restraints)
                Vector3 newPos = new Vector3();
                // planeDifference is left from the last orbit frame, so the crash view keeps that
                // world-space offset.
                newPos = plane.transform.position - planeDifference;

                if (newPos.y < minHeight)
                {
                    newPos.y = minHeight;
                }

                transform.position = newPos;

                // Look at the plane
                transform.LookAt(plane.transform, Vector3.up);

                // Enable respawn button and stop cooldown
                planeController.respawnButton.interactable = true;
                // Stopped every frame while crashed, so the respawn cooldown can't finish on its
                // own.
                planeController.StopCoroutine(planeController.respawnRoutine);
            }
            else // Main orbiting section
            {
                // Main local direction vectors
                Vector3 planeR = plane.transform.right;


                // Positioning camera dependent on boolean
                if (Input.GetMouseButton(1))
                {
                    // Overriding all camera rotations if the player is in 'mouse-camera' mode  
                    xRot += Input.GetAxis("Horizontal") / (20 - (planeController.sensitivity * 10));
                    // The divisors stay positive only while sensitivity is below 2 (horizontal)
                    // and 1.5 (vertical).
                    yRot -= Input.GetAxis("Vertical") / (15 - (planeController.sensitivity * 10));

                    // Kept within 10 to 170 degrees so the camera never reaches straight above or
                    // below the plane.
                    yRot = Mathf.Clamp(yRot, 10, 170);


                    // Calculate new camera rotations

                    // Y angle is the absolute minimum right now, clamped between set values (the limits don't include the straight up/down angles
                    float p = ((yRot - 90) / 90) * defDistance;

                    // Base distance from XZ axis to centre of world, times the percent distance of yRot
                    distanceFloat = Mathf.Sin(yRot * Mathf.Deg2Rad) * defDistance;

                    // Spherical offset: at yRot 90, p is 0 and the horizontal radius is
                    // defDistance; at yRot 170, p is about 0.89 of defDistance and the radius
                    // about 0.17.
                    planeDistance = new Vector3(Mathf.Cos(xRot * Mathf.Deg2Rad) * distanceFloat, p, -Mathf.Sin(xRot * Mathf.Deg2Rad) * distanceFloat); // Surface of a sphere, distance away from plane
                }
                else
                {
                    if (Input.GetKey(KeyCode.C))
                    {
                        // Default mode, look back along plane
                        xRot = defXRot;
                        yRot = defYRot;
                    }

                    // Using cardinal direction vector math
                    planeDistance = defaultPos;

                    // F mirrors the startup offset across the plane's right axis instead of
                    // orbiting.
                    if (Input.GetKey(KeyCode.F))
                    {
                        // Switched mode for slight adjustment (aka inverting x view)
                        planeDistance.x *= -1;
                    }
                    else
                    {
                        // Default mode, orbit plane, clamped between set values
                        // Y angle is the absolute minimum right now, clamped between set values (the limits don't include the straight up/down angles
                        float p = ((yRot - 90) / 90) * defDistance;

                        // Base distance from XZ axis to centre of world, times the percent distance of yRot
                        distanceFloat = Mathf.Sin(yRot * Mathf.Deg2Rad) * defDistance;

                        // Components are along the plane's right, up and forward axes, not world
                        // axes.
                        planeDistance = new Vector3(Mathf.Cos(xRot * Mathf.Deg2Rad) * distanceFloat, p, -Mathf.Sin(xRot * Mathf.Deg2Rad) * distanceFloat); // Surface of a sphere, distance away from plane
                    }
                }



                // Assigning final position to camera
                Vector3 camPos = plane.transform.position + (planeR * planeDistance.x) + (plane.transform.up * planeDistance.y) + (plane.transform.forward * planeDistance.z);

                // If the camera is underground
                if (camPos.y < minHeight)
                {
                    // It's not anymore!>:(
                    camPos.y = minHeight;
                }

                // Height is floored after the plane-relative offset so terrain wins over the
                // orbit.
                transform.position = camPos;


                // Look at the plane
                transform.LookAt(plane.transform, Vector3.up);



                // Calculating the difference between the plane and camera position, which is what the crash state requires
                planeDifference = plane.transform.position - transform.position;
            }

            // Re-assigning plane rotation vector
            planePrevRot = plane.transform.rotation.eulerAngles;
        }
    }

    // Reset button press
    public void ResetClicked()
    {
        isCrashed = false;
        // The offset is added in world axes here; the next non-crashed Update replaces this
        // position.
        transform.position = plane.transform.position + planeDistance;
    }

    public Terrain GetClosestCurrentTerrain(Vector3 playerPos)
    {
        Terrain[] allTerrains = Terrain.activeTerrains;
        // With a single active terrain the grid naming below is skipped.
        if (allTerrains.Length == 1)
        {
            // There is only one terrain, need to check that it's there first
            return Terrain.activeTerrain;
        }
        int xMult = 0;
        int zMult = 0;

        if (Mathf.Sign(playerPos.x) == 1)
        {
            // Snaps down to a 1000-unit cell: x 2500 gives 2000, x 0 gives 0.
            for (int x = 0; x < playerPos.x; x += 1000)
            {
                xMult = x;
            }
        }
        else if (Mathf.Sign(playerPos.x) == -1)
        {
            // Negative x snaps down too: -500 gives -1000, -1500 gives -2000.
            for (int x = 0; x >= playerPos.x; x -= 1000)
            {
                xMult = x - 1000;
            }
        }

        if (Mathf.Sign(playerPos.z) == 1)
        {
            for (int z = 0; z < playerPos.z; z += 1000)
            {
                zMult = z;
            }
        }
        else if (Mathf.Sign(playerPos.z) == -1)
        {
            for (int z = 0; z >= playerPos.z; z -= 1000)
            {
                zMult = z - 1000;
            }
        }

        Vector3 closestVertex = new Vector3(xMult, 0, zMult);

        string closestTerrainName = string.Format("Terrain_{0}", closestVertex);
        // Vector3 formats with one decimal, so the origin cell is looked up by the plain name
        // "Terrain".
        if (closestTerrainName == "Terrain_(0.0, 0.0, 0.0)")
        {
            closestTerrainName = "Terrain";
        }

        foreach (Terrain terrain in allTerrains)
        {
            if (terrain.transform.name == closestTerrainName)
            {
                planeController.overWorld = true;
                return terrain;
            }
        }
        
        // No matching terrain leaves overWorld unchanged here; the caller's catch sets it false.
        return null;
    }
}
