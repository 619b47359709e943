/*
 * A network message carrying one velocity, written and read as a single Vector3.
 */
using UnityEngine;
using UnityEngine.Networking;

// Structure of velocity message
public class VelocityMessage : MessageBase
{
    public Vector3 velocity;

    public override void Serialize(NetworkWriter writer) => writer.Write(velocity);
    public override void Deserialize(NetworkReader reader) => velocity = reader.ReadVector3();
}
