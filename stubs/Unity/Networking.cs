// Stand-in for Unity's networking (UNet): NetworkServer.active in a hosted run, NetworkIdentity
// with its asset id, NetworkBehaviour, and NetworkWriter/NetworkReader that round-trip values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active;
    }

    public struct NetworkHash128
    {
        public ulong high, low;
        // 32 hex digits, as the asset ids are written.
        public static NetworkHash128 Parse(string hex) => new NetworkHash128
        {
            high = ulong.Parse(hex.Substring(0, 16), NumberStyles.HexNumber),
            low = ulong.Parse(hex.Substring(16, 16), NumberStyles.HexNumber),
        };
        public bool IsValid() => high != 0 || low != 0;
        public override string ToString() => high.ToString("x16") + low.ToString("x16");
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] NetworkHash128 m_AssetId;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public void Write(float v) => w.Write(v);
        public void Write(bool v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(uint v) => w.Write(v);
        public void Write(string v) => w.Write(v);
        public void Write(Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) { r = new BinaryReader(new MemoryStream(data)); }
        public NetworkReader(NetworkWriter w) : this(w.ToArray()) { }
        public float ReadSingle() => r.ReadSingle();
        public bool ReadBoolean() => r.ReadBoolean();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public string ReadString() => r.ReadString();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
