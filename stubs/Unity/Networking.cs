// Stand-in for Unity's networking (UNet): NetworkServer.active in a hosted run, NetworkIdentity
// with its asset id, NetworkBehaviour, and the NetworkWriter/NetworkReader that entity states'
// serialize overrides take.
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
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public float ReadSingle() => r.ReadSingle();
        public bool ReadBoolean() => r.ReadBoolean();
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
