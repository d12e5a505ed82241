// Stand-in: writes the DiVE install's CRI sound banks (AFS2 archives of HCA clips), for the
// stand-in DiVE install: a few bytes of header, then the AFS2 archive that DiveSound.ReadBank reads.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stubs.Dive
{
    public static class Awb
    {
        const int Align = 0x20;

        // Entries keep their order and get ids 0 to count - 1. A null entry is written as a few
        // bytes that aren't HCA, so it fails to decode like a damaged clip.
        public static byte[] Bank(IReadOnlyList<byte[]> entries, int headerBytes = 16)
        {
            int count = entries.Count;
            var data = new byte[count][];
            for (int i = 0; i < count; i++) data[i] = entries[i] ?? Encoding.ASCII.GetBytes("broken clip");

            // Offsets count from the "AFS2" marker. Entry i starts at offset i rounded up to the
            // alignment and ends at offset i + 1, so the first offset is the end of the tables.
            var offsets = new long[count + 1];
            offsets[0] = 16 + count * 2 + (count + 1) * 4;
            for (int i = 0; i < count; i++) offsets[i + 1] = Up(offsets[i]) + data[i].Length;

            var s = new MemoryStream();
            var w = new BinaryWriter(s);                                   // little-endian, as AFS2 is
            w.Write(new byte[headerBytes]);
            w.Write(Encoding.ASCII.GetBytes("AFS2"));
            w.Write(new byte[] { 1, 4, 2, 0 });                            // version 1, 4-byte offsets, 2-byte ids
            w.Write(count);
            w.Write(Align);
            for (int i = 0; i < count; i++) w.Write((ushort)i);
            foreach (var o in offsets) w.Write((uint)o);
            for (int i = 0; i < count; i++)
            {
                w.Write(new byte[Up(offsets[i]) - (s.Length - headerBytes)]);
                w.Write(data[i]);
            }
            return s.ToArray();
        }

        static long Up(long offset) => (offset + Align - 1) / Align * Align;
    }
}
