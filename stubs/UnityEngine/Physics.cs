// Stand-in for Unity: plain physics (Rigidbody integrated each step, contacts reported by the host,
// rays against flat terrains) and Terrain. Own code; no collision detection.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rigidbody here treats every mode except VelocityChange as a force applied over one Step as
    /// force / mass * dt, so Impulse and Acceleration act unlike Unity, where Impulse changes
    /// velocity at once and Acceleration ignores mass; torque is divided by mass, not an inertia
    /// tensor, and Raycast only samples points about every 10 m against flat terrain tiles, unlike
    /// Unity's exact test against colliders.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public float drag = 0;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic = false;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        Vector3 force, torque;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.VelocityChange) velocity += f;
            else force += f;
        }

        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(f), mode); }
        public void AddTorque(Vector3 t) { torque += t; }
        public void AddRelativeTorque(Vector3 t) { torque += transform.TransformDirection(t); }

        public void AddForceAtPosition(Vector3 f, Vector3 position)
        {
            force += f;
            torque += Vector3.Cross(position - transform.position, f);
        }

        // One physics step: forces and gravity, drag, then the pose moves.
        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                velocity += (force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                velocity *= Mathf.Clamp01(1 - drag * dt);
                angularVelocity += torque / mass * dt;
                angularVelocity *= Mathf.Clamp01(1 - angularDrag * dt);
                transform.position += velocity * dt;
                if (angularVelocity.magnitude > 0)
                    transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity.normalized) * transform.rotation;
            }
            force = Vector3.zero;
            torque = Vector3.zero;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Transform transform;
        public Collision(GameObject other) { gameObject = other; transform = other.transform; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        // True when the ray meets the ground of a terrain within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 dir = direction.normalized;
            int steps = (int)(maxDistance / 10) + 1;
            Terrain[] terrains = Terrain.activeTerrains;
            for (int i = 0; i <= steps; i++)
            {
                Vector3 p = origin + dir * (maxDistance * i / steps);
                foreach (Terrain t in terrains)
                    if (t.Covers(p) && p.y <= t.transform.position.y + t.SampleHeight(p)) return true;
            }
            return false;
        }
    }

    // A flat terrain tile of size x size metres from its position.
    public class Terrain : Behaviour
    {
        public float height;
        public float size = 1000;
        public float detailObjectDistance, detailObjectDensity, treeBillboardDistance, treeDistance;

        public float SampleHeight(Vector3 worldPosition) { return height; }

        internal bool Covers(Vector3 p)
        {
            Vector3 o = transform.position;
            return p.x >= o.x && p.x < o.x + size && p.z >= o.z && p.z < o.z + size;
        }

        public static Terrain[] activeTerrains
        {
            get
            {
                var found = new List<Terrain>();
                foreach (GameObject go in Host.objects)
                {
                    Terrain t = go.GetComponent<Terrain>();
                    if (t != null && t.enabled && go.activeInHierarchy) found.Add(t);
                }
                return found.ToArray();
            }
        }

        public static Terrain activeTerrain
        {
            get { Terrain[] all = activeTerrains; return all.Length > 0 ? all[0] : null; }
        }
    }
}
