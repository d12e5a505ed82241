// Stand-in for the player's MEGA MAN X DiVE Offline install: writes its files into a folder, one
// file per DiveSources row, named by its bundleFile. The art rows are stand-in asset bundles (the
// text format that stubs/Unity/AssetBundle.cs describes); the sound rows are CRI sound banks of
// short HCA tones.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs.Dive
{
    public static class DiveInstall
    {
        // The model prefab (an Animator, the normal Unchange_* and armored Changed_* parts, the
        // buster bone) and the given textures, each of its own colour.
        public static void WriteModel(string path, string prefabPath, IEnumerable<string> textures)
        {
            var b = new StringBuilder("standin-bundle|1\n");
            b.Append("prefab|" + prefabPath + "\n");
            b.Append("node|0|ch035_000_u_s|animator\n");
            b.Append("node|1|Unchange_BodyMesh_m|skinned|480|2\n");
            b.Append("node|1|Unchange_HeadMesh_m|skinned|160|1\n");
            b.Append("node|1|Changed_BodyMesh_m|skinned|520|2\n");
            b.Append("node|1|Changed_ArmorMesh_m|skinned|240|1\n");
            b.Append("node|1|Bip001\n");
            b.Append("node|2|Bip001_Spine\n");
            b.Append("node|3|Bip001_R_Arm\n");
            b.Append("node|4|BusterBone_0\n");
            int i = 0;
            foreach (var t in textures) b.Append($"texture|{t}|512|512|#{40 + 50 * i++:X2}6080FF\n");
            File.WriteAllText(path, b.ToString());
        }

        // The given clips and a few more of the bundle's own poses, as a real clip bundle holds.
        public static void WriteClips(string path, IEnumerable<string> clips, System.Func<string, bool> loop)
        {
            var b = new StringBuilder("standin-bundle|1\n");
            var name = Path.GetFileName(path);
            foreach (var c in clips.Concat(new[] { 1, 2, 3 }.Select(n => name.Substring(0, 6) + "_pose_" + n)).Distinct())
                b.Append($"clip|{c}|0.8|{(loop(c) ? "loop" : "once")}\n");
            File.WriteAllText(path, b.ToString());
        }

        // An icon: a sprite in a part of its atlas texture.
        public static void WriteIcon(string path, string asset) =>
            File.WriteAllText(path, $"standin-bundle|1\ntexture|{asset}_atlas|256|256|#6FA8FFFF\nsprite|{asset}|{asset}_atlas|64|32|128|160\n");

        // A sound bank with a short tone at every index up to the highest given, alternating mono
        // 44.1 kHz and stereo 48 kHz streams.
        public static void WriteBank(string path, IEnumerable<int> indices)
        {
            int count = indices.Max() + 1;
            var entries = Enumerable.Range(0, count)
                .Select(i => Hca.Tone(330f + 40f * i, 0.25f, i % 2 == 0 ? 44100 : 48000, i % 2 == 0 ? 1 : 2, 0.5f)).ToList();
            File.WriteAllBytes(path, Awb.Bank(entries));
        }
    }
}
