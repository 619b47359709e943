// Stand-in for Unity's UNet: message and sync list serialization (plain, own code)
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Networking
{
    // Network id of a spawned object; 0 means empty.
    public struct NetworkInstanceId
    {
        private readonly uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value { get { return m_Value; } }
        public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);
        public bool IsEmpty() { return m_Value == 0; }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value == b.m_Value; }
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value != b.m_Value; }
        public override bool Equals(object obj) { return obj is NetworkInstanceId other && other.m_Value == m_Value; }
        public override int GetHashCode() { return m_Value.GetHashCode(); }
        public override string ToString() { return m_Value.ToString(); }
    }

    // Appends values as little-endian bytes.
    public class NetworkWriter
    {
        private readonly List<byte> m_Buffer = new List<byte>();
        public NetworkWriter() { }
        public byte[] ToArray() { return m_Buffer.ToArray(); }

        private void WriteLE(byte[] bytes) { if (!BitConverter.IsLittleEndian) Array.Reverse(bytes); m_Buffer.AddRange(bytes); }

        public void Write(bool value) { m_Buffer.Add(value ? (byte)1 : (byte)0); }
        public void Write(float value) { WriteLE(BitConverter.GetBytes(value)); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        // 7 bits per byte, low bits first; high bit set means more bytes follow.
        public void WritePackedUInt32(uint value)
        {
            // This byte layout is not the one UNet's WritePackedUInt32 produces, which keeps
            // values up to 240 in a single byte. Each encoding reads back only through its own
            // reader.
            for (; value >= 0x80; value >>= 7) m_Buffer.Add((byte)(value | 0x80));
            m_Buffer.Add((byte)value);
        }
    }

    // Reads back what NetworkWriter wrote; throws IndexOutOfRangeException past the end.
    public class NetworkReader
    {
        private readonly byte[] m_Buffer;
        private int m_Pos;
        public NetworkReader(byte[] buffer) { m_Buffer = buffer ?? new byte[0]; }

        private byte[] Take(int count)
        {
            if (count < 0 || m_Pos + count > m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: read past end of buffer");
            byte[] bytes = new byte[count];
            Array.Copy(m_Buffer, m_Pos, bytes, 0, count);
            m_Pos += count;
            return bytes;
        }

        private byte[] TakeLE(int count) { byte[] b = Take(count); if (!BitConverter.IsLittleEndian) Array.Reverse(b); return b; }

        public byte ReadByte() { return Take(1)[0]; }
        public bool ReadBoolean() { return ReadByte() != 0; }
        public float ReadSingle() { return BitConverter.ToSingle(TakeLE(4), 0); }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        public uint ReadPackedUInt32()
        {
            uint result = 0;
            for (int shift = 0; shift < 35; shift += 7)
            {
                byte b = ReadByte();
                result |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return result;
            }
            throw new IndexOutOfRangeException("NetworkReader: packed uint too long");
        }
    }

    // Base for user messages.
    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    // A received message: type, sender and payload reader.
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    // List whose items pass through serialization, as a client would receive them.
    public abstract class SyncList<T> : IEnumerable<T>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }
        public delegate void SyncListChanged(Operation op, int itemIndex);

        public SyncListChanged Callback;
        private readonly List<T> m_Objects = new List<T>();

        public int Count { get { return m_Objects.Count; } }

        public T this[int i] { get { return m_Objects[i]; } }

        /// <summary>
        /// Only Add and RemoveAt change the list here. UNet's SyncList also offers Clear, Insert,
        /// Remove and an indexer setter.
        /// </summary>
        public void Add(T item) { m_Objects.Add(RoundTrip(item)); Notify(Operation.OP_ADD, m_Objects.Count - 1); }
        public void RemoveAt(int i) { m_Objects.RemoveAt(i); Notify(Operation.OP_REMOVEAT, i); }

        public int IndexOf(T item) { return m_Objects.IndexOf(item); }

        public IEnumerator<T> GetEnumerator() { return m_Objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        // Write the item and read it back; the copy is what gets stored.
        private T RoundTrip(T item)
        {
            NetworkWriter writer = new NetworkWriter();
            SerializeItem(writer, item);
            return DeserializeItem(new NetworkReader(writer.ToArray()));
        }

        private void Notify(Operation op, int index) { if (Callback != null) Callback(op, index); }
    }

    public abstract class SyncListStruct<T> : SyncList<T> where T : struct { }
}
