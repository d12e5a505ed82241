// Stand-in for Unity's AssetBundle. A stand-in bundle is a short text file, one asset or node a
// line, fields split by '|':
//   standin-bundle|1                          first line
//   prefab|<asset path>                       a prefab; the node lines below it are its hierarchy
//   node|<depth>|<name>[|animator][|skinned|<vertex count>|<submeshes>]
//   texture|<name>|<width>|<height>|<#RRGGBBAA>
//   clip|<name>|<length seconds>|<loop or once>
//   sprite|<name>|<texture name>|<x>|<y>|<width>|<height>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || !lines[0].StartsWith("standin-bundle|")) { Debug.LogError("Failed to read data for the AssetBundle '" + Path.GetFileName(path) + "'."); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var inv = CultureInfo.InvariantCulture;
            // Prefabs become live GameObjects under this inactive holder, whereas Unity keeps a
            // bundle's prefabs as assets outside any scene.
            var holder = new GameObject("AssetBundlePrefabs");
            holder.SetActive(false);
            var stack = new List<Transform>();
            foreach (var line in lines.Skip(1))
            {
                var f = line.Split('|');
                switch (f[0])
                {
                    case "prefab":
                        stack.Clear();
                        bundle.assets[f[1]] = null;
                        stack.Add(holder.transform);
                        break;
                    case "node":
                        int depth = int.Parse(f[1], inv);
                        var go = new GameObject(f[2]);
                        go.transform.SetParent(stack[depth], false);
                        if (stack.Count > depth + 1) stack.RemoveRange(depth + 1, stack.Count - depth - 1);
                        stack.Add(go.transform);
                        if (depth == 0) bundle.assets[bundle.assets.Last(a => a.Value == null).Key] = go;
                        if (f.Contains("animator")) go.AddComponent<Animator>();
                        int s = Array.IndexOf(f, "skinned");
                        if (s > 0) go.AddComponent<SkinnedMeshRenderer>().sharedMesh = Box(f[2], int.Parse(f[s + 1], inv), int.Parse(f[s + 2], inv));
                        break;
                    case "texture":
                        var tex = new Texture2D(int.Parse(f[2], inv), int.Parse(f[3], inv)) { name = f[1] };
                        ColorUtility.TryParseHtmlString(f[4], out var c);
                        tex.SetPixels(Enumerable.Repeat(c, tex.width * tex.height).ToArray());
                        bundle.assets[f[1]] = tex;
                        break;
                    case "clip":
                        bundle.assets[f[1]] = new AnimationClip { name = f[1], length = float.Parse(f[2], inv), isLooping = f[3] == "loop" };
                        break;
                    case "sprite":
                        var t = (Texture2D)bundle.assets[f[2]];
                        bundle.assets[f[1]] = Sprite.Create(t, new Rect(float.Parse(f[3], inv), float.Parse(f[4], inv), float.Parse(f[5], inv), float.Parse(f[6], inv)), new Vector2(0.5f, 0.5f));
                        bundle.assets[f[1]].name = f[1];
                        break;
                }
            }
            return bundle;
        }

        // A mesh of that many vertices on a unit box, so it has data and bounds.
        static Mesh Box(string name, int vertices, int submeshes)
        {
            var m = new Mesh { name = name, subMeshCount = submeshes };
            var v = new List<Vector3>();
            for (int i = 0; i < vertices; i++) v.Add(new Vector3(i % 2 - 0.5f, (i / 2 % 2) * 1.8f, (i / 4 % 2) - 0.5f));
            m.SetVertices(v);
            m.RecalculateBounds();
            return m;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            assets.FirstOrDefault(a => a.Value is T && (string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase) || string.Equals(a.Value.name, name, StringComparison.OrdinalIgnoreCase))).Value as T;
        public T[] LoadAllAssets<T>() where T : Object => assets.Values.OfType<T>().ToArray();
    }
}
