using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CopyXSurvivor
{
    // The player's own MEGA MAN X DiVE Offline install: found as the Hooks row "divepath" says, and
    // its art rows of DiveSources opened as asset bundles. The snd_* rows are DiveSound's.
    public static class DiveAssets
    {
        public static string DataDir;
        public static string Error;
        public static GameObject ModelPrefab;
        public static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        public static readonly Dictionary<string, AnimationClip> Clips = new Dictionary<string, AnimationClip>();
        public static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

        static Sheets.DiveSourcesRow ModelRow => Sheets.DiveSources.First(r => r.id == "model");

        /// <summary>The first of env COPYX_DIVE_DIR, the folders in paths.cfg, the configured folder
        /// and the Steam libraries that holds the install, else null.</summary>
        public static string FindDiveDir(string configured)
        {
            var candidates = new List<string> { Environment.GetEnvironmentVariable("COPYX_DIVE_DIR") };
            string cfg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CopyXSurvivor", "paths.cfg");
            // One folder a line.
            if (File.Exists(cfg)) candidates.AddRange(File.ReadAllLines(cfg).Select(l => l.Trim()));
            candidates.Add(configured);
            candidates.AddRange(SteamGames());
            return candidates.FirstOrDefault(d => !string.IsNullOrEmpty(d) && Directory.Exists(d) && FindDataDir(d) != null);
        }

        // The folder below the install that holds the model's bundle file, wherever the install keeps it.
        static string FindDataDir(string dir)
        {
            var file = Directory.EnumerateFiles(dir, ModelRow.bundleFile, SearchOption.AllDirectories).FirstOrDefault();
            return file == null ? null : Path.GetDirectoryName(file);
        }

        // The games folders named for DiVE in every Steam library that libraryfolders.vdf lists.
        static IEnumerable<string> SteamGames()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string programs = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            var steams = new[]
            {
                programs == "" ? null : Path.Combine(programs, "Steam"),
                Path.Combine(home, ".steam", "steam"),
                Path.Combine(home, ".local", "share", "Steam"),
            };
            var libraries = new List<string>();
            foreach (var steam in steams.Where(s => s != null && Directory.Exists(s)))
            {
                libraries.Add(steam);
                string vdf = Path.Combine(steam, "steamapps", "libraryfolders.vdf");
                if (File.Exists(vdf))
                    libraries.AddRange(Regex.Matches(File.ReadAllText(vdf), "\"path\"\\s*\"([^\"]*)\"").Cast<Match>().Select(m => Regex.Unescape(m.Groups[1].Value)));
            }
            foreach (var lib in libraries.Distinct())
            {
                string common = Path.Combine(lib, "steamapps", "common");
                if (!Directory.Exists(common)) continue;
                foreach (var game in Directory.GetDirectories(common).Where(g => Path.GetFileName(g).IndexOf("DiVE", StringComparison.OrdinalIgnoreCase) >= 0))
                    yield return game;
            }
        }

        /// <summary>Opens the art rows' bundles. False, with Error saying what is missing, when the
        /// model can't be read.</summary>
        public static bool Load(string dir)
        {
            DataDir = FindDataDir(dir);
            if (DataDir == null) { Error = "the model bundle " + ModelRow.bundleFile + " is not in " + dir; return false; }
            foreach (var row in Sheets.DiveSources.Where(r => !r.id.StartsWith("snd_")))
            {
                var bundle = AssetBundle.LoadFromFile(Path.Combine(DataDir, row.bundleFile));
                if (bundle == null)
                {
                    if (row == ModelRow) { Error = "the model bundle " + row.bundleFile + " could not be read"; return false; }
                    Plugin.Log.LogWarning("DiVE bundle " + row.id + " could not be read");
                    continue;
                }
                if (row == ModelRow)
                {
                    ModelPrefab = bundle.LoadAsset<GameObject>(row.asset);
                    foreach (var t in bundle.LoadAllAssets<Texture2D>()) Textures[t.name] = t;
                }
                else if (row.asset == "*")
                    foreach (var c in bundle.LoadAllAssets<AnimationClip>()) Clips[c.name] = c;
                else
                    Sprites[row.id] = bundle.LoadAsset<Sprite>(row.asset);
            }
            if (ModelPrefab == null) { Error = "the model " + ModelRow.asset + " is not in its bundle"; return false; }
            Plugin.Log.LogInfo($"DiVE assets loaded from {DataDir}: {Textures.Count} textures, {Clips.Count} clips, {Sprites.Count} icons");
            return true;
        }

        /// <summary>The sprite's part of its texture as a texture of its own; null for null.</summary>
        public static Texture2D SpriteToTexture(Sprite sprite)
        {
            if (sprite == null) return null;
            var r = sprite.textureRect;
            int x = Mathf.RoundToInt(r.x), y = Mathf.RoundToInt(r.y), w = Mathf.RoundToInt(r.width), h = Mathf.RoundToInt(r.height);
            var t = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = sprite.name };
            t.SetPixels(sprite.texture.GetPixels(x, y, w, h));
            t.Apply();
            return t;
        }
    }
}
