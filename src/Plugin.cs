/*
 * Sets up the plugin: binds its config, loads the Seraph model, locates and loads the external
 * game assets through DiveAssets, then registers content, Harmony patches, the test component and
 * the E-Tank. If the assets are missing or fail to load, Awake reports the dive-assets-loaded
 * check and returns, so none of the later registration happens. Two Language patches let the game
 * resolve this mod's tokens from Content.Tokens where its own table has nothing. SeraphModel
 * parses its OBJ and PNG once into a shared Mesh and Texture, which Attach later places, hidden,
 * under a body transform.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
namespace CopyXSurvivor
{
    [BepInPlugin(GUID, "Copy X Survivor", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "lorviro.copyxsurvivor";
        public const string Version = "1.0.0";
        public static ManualLogSource Log;
        public static ConfigEntry<string> DiveFolder;
        public static ConfigEntry<float> ModelYaw, ModelScale, SeraphYaw, SeraphScale;
        public static ConfigEntry<bool> ScreenFlashOn;
        public static ConfigEntry<bool> ETankOnSpecial;
        public static ConfigEntry<bool> SoundOn;
        public static ConfigEntry<float> SoundVolume;
        public static ConfigEntry<float> EffectsVolume;
        public static ConfigEntry<float> ETankDamageToFill;
        /// <summary>
        /// DiveSound is shut down both when this object is destroyed and when the application
        /// quits.
        /// </summary>
        void OnDestroy() { DiveSound.Shutdown(); }
        void OnApplicationQuit() { DiveSound.Shutdown(); }
        void Awake()
        {
            Log = Logger;
            DiveFolder = Config.Bind("General", "DiveFolder", "", "Folder of your MEGA MAN X DiVE Offline install. Leave empty to find it automatically.");
            ModelYaw = Config.Bind("Model", "Yaw", 0f, "Turn Copy X's model (degrees).");
            ModelScale = Config.Bind("Model", "Scale", 1.05f, "Size of Copy X's model.");
            SeraphYaw = Config.Bind("Seraph", "Yaw", 0f, "Turn the Seraph form's model (degrees).");
            SeraphScale = Config.Bind("Seraph", "Scale", 1f, "Size of the Seraph form's model.");
            // The default fill amount is taken from ETank.Row.fullAtDamage.
            ETankDamageToFill = Config.Bind("E-Tank", "DamageToFill", ETank.Row.fullAtDamage, "How much damage Copy X must deal to fill the E-Tank. A flat amount: slow to fill early in a run, quick once he has items.");
            ETankOnSpecial = Config.Bind("E-Tank", "UseWithSpecial", true, "true: when the E-Tank is full, your Special (R) uses it instead of Seraph Ascension. false: use the E-Tank with its own button, the key item button (F by default, rebindable in the game's controls).");
            SoundOn = Config.Bind("Sound", "VoiceAndSounds", true, "Play Copy X's voice lines and sounds from your MEGA MAN X DiVE Offline install.");
            // The range limits the value to between 0 and 1.
            SoundVolume = Config.Bind("Sound", "Volume", 0.8f, new ConfigDescription("Overall volume of Copy X's voice and sound effects (0 to 1).", new AcceptableValueRange<float>(0f, 1f)));
            EffectsVolume = Config.Bind("Sound", "EffectsVolume", 0.7f, new ConfigDescription("Volume of his sound effects (buster, charge, dash, jumps...) relative to his voice (0 to 1).", new AcceptableValueRange<float>(0f, 1f)));
            ScreenFlashOn = Config.Bind("E-Tank", "ScreenFlash", true, "Flash the screen white and blue when Copy X uses his E-Tank.");
            // Runs before the asset search, so the Seraph model is loaded even when Awake returns
            // early below.
            SeraphModel.Load();
            var dive = DiveAssets.FindDiveDir(DiveFolder.Value);
            if (dive == null)
            {
                Log.LogError("MEGA MAN X DiVE Offline was not found. Copy X reads his model from your own copy of the game: install it, or set DiveFolder in the config.");
                LorviroTest.Report("dive-assets-loaded", false, "MEGA MAN X DiVE Offline not found");
                return;
            }
            if (!DiveAssets.Load(dive)) { LorviroTest.Report("dive-assets-loaded", false, DiveAssets.Error); return; }
            LorviroTest.Report("dive-assets-loaded", true, null);
            DiveSound.Load();
            // The provider is added only after the assets loaded; a new Content is created each
            // time the game collects content packs.
            ContentManager.collectContentPackProviders += add => add(new Content());
            // Applies every HarmonyPatch class in this assembly, the two Language patches below
            // included.
            new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
            // The test component lives on the plugin's own object; its Start does nothing unless
            // the launch file is present.
            gameObject.AddComponent<LorviroTest>();
            ETank.Init();
        }
    }
    // Where the game's lookup has no text for one of our tokens, ours fills in (Language::GetLocalizedStringByToken)
    [HarmonyPatch(typeof(Language), nameof(Language.GetLocalizedStringByToken))]
    static class LanguagePatch
    {
        static void Postfix(string token, ref string __result)
        {
            // Replaces the result only when the lookup returned the token itself or nothing, and
            // our table has the token: a lookup of "X_NAME" that comes back as "X_NAME" gets our
            // text instead.
            if (token != null && (__result == token || string.IsNullOrEmpty(__result)) && Content.Tokens.TryGetValue(token, out var s)) __result = s;
        }
    }
    [HarmonyPatch(typeof(Language), nameof(Language.TokenIsRegistered))]
    static class LanguageRegisteredPatch
    {
        /// <summary>
        /// Tokens known only to our table count as registered, so checks against the game's table
        /// succeed for them.
        /// </summary>
        static void Postfix(string token, ref bool __result) { if (!__result && token != null && Content.Tokens.ContainsKey(token)) __result = true; }
    }
    // Copy X's Seraph form model, read from the Seraph folder beside the plugin
    public static class SeraphModel
    {
        public static Mesh Mesh;
        public static Texture2D Texture;
        /// <summary>
        /// Resolved against the folder the plugin assembly was loaded from.
        /// </summary>
        public static string Folder => Path.Combine(Path.GetDirectoryName(typeof(SeraphModel).Assembly.Location), "Seraph");
        public static void Load()
        {
            try
            {
                string obj = Path.Combine(Folder, "seraph.obj"), png = Path.Combine(Folder, "seraph.png");
                if (!File.Exists(obj)) { Plugin.Log.LogWarning("Seraph model not found: " + obj); return; }
                // The mesh is kept even if the PNG is missing; Texture then stays null and Attach
                // passes null to MakeMaterial.
                Mesh = ParseObj(File.ReadAllLines(obj));
                if (File.Exists(png))
                {
                    // The 2 by 2 size is a starting point; LoadImage resizes the texture to the
                    // PNG's own size. Clamp stops edge texels from wrapping.
                    Texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    ImageConversion.LoadImage(Texture, File.ReadAllBytes(png));
                    Texture.wrapMode = TextureWrapMode.Clamp;
                }
                Plugin.Log.LogInfo($"Seraph model loaded: {Mesh.vertexCount} vertices, bounds {Mesh.bounds.size}");
            }
            catch (Exception e) { Plugin.Log.LogError("Seraph model: " + e); }
        }
        // Reads a Wavefront OBJ, mirroring it along X
        static Mesh ParseObj(string[] lines)
        {
            var pos = new List<Vector3>(); var uvs = new List<Vector2>();
            var verts = new List<Vector3>(); var outUv = new List<Vector2>(); var tris = new List<int>();
            // Keyed by the whole corner text such as "3/5/2", so one position with two different
            // uvs becomes two vertices, while repeated identical corners share one.
            var map = new Dictionary<string, int>(); // each wavefront corner is one vertex: it carries its own uv
            var inv = CultureInfo.InvariantCulture;
            foreach (var line in lines)
            {
                var ln = line.Trim();
                // Splitting with a null separator splits on any whitespace; X is negated to mirror
                // the model.
                if (ln.StartsWith("v ")) { var p = ln.Split((char[])null, StringSplitOptions.RemoveEmptyEntries); pos.Add(new Vector3(-float.Parse(p[1], inv), float.Parse(p[2], inv), float.Parse(p[3], inv))); }
                else if (ln.StartsWith("vt ")) { var p = ln.Split((char[])null, StringSplitOptions.RemoveEmptyEntries); uvs.Add(new Vector2(float.Parse(p[1], inv), float.Parse(p[2], inv))); }
                else if (ln.StartsWith("f "))
                {
                    var p = ln.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var corners = new List<int>();
                    for (int i = 1; i < p.Length; i++)
                    {
                        if (!map.TryGetValue(p[i], out var v))
                        {
                            var f = p[i].Split('/');
                            v = verts.Count;
                            // OBJ indices count from 1, hence the minus one; any normal index in
                            // the corner is ignored since normals are recalculated below.
                            verts.Add(pos[int.Parse(f[0]) - 1]);
                            outUv.Add(f.Length > 1 && f[1] != "" ? uvs[int.Parse(f[1]) - 1] : Vector2.zero);
                            map[p[i]] = v;
                        }
                        corners.Add(v);
                    }
                    // each face is fanned into triangles, winding reversed for the mirrored X
                    for (int i = 1; i + 1 < corners.Count; i++) { tris.Add(corners[0]); tris.Add(corners[i + 1]); tris.Add(corners[i]); }
                }
            }
            // 32-bit indices allow more than 65535 vertices.
            var mesh = new Mesh { name = "CopyXSeraph", indexFormat = IndexFormat.UInt32 };
            mesh.SetVertices(verts); mesh.SetUVs(0, outUv); mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh.RecalculateTangents();
            return mesh;
        }
        // Stands his model on the body, facing forwards; returns the renderer so callers can hide it
        public static MeshRenderer Attach(Transform parent)
        {
            if (Mesh == null) return null;
            var go = new GameObject("CopyXSeraph");
            go.transform.SetParent(parent, false);
            var b = Mesh.bounds;
            // Scales the larger of width and height to 2.6 units: a mesh 1.3 tall and 0.8 wide
            // gets s of 2. The 0.01 floor avoids dividing by zero for a degenerate mesh.
            float s = 2.6f / Mathf.Max(0.01f, Mathf.Max(b.size.x, b.size.y));
            go.transform.localScale = Vector3.one * s * Plugin.SeraphScale.Value;
            // Puts the bounds centre 1.3 units above the parent; at SeraphScale 1 a model 2.6 tall
            // spans 0 to 2.6, while at 2 it spans -1.3 to 3.9.
            go.transform.localPosition = new Vector3(0f, 1.3f, 0f) - b.center * s * Plugin.SeraphScale.Value;
            go.transform.localRotation = Quaternion.Euler(0f, Plugin.SeraphYaw.Value, 0f);
            go.AddComponent<MeshFilter>().sharedMesh = Mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = Content.MakeMaterial(Texture);
            // Returned inactive; callers show or hide it through the returned renderer.
            go.SetActive(false);
            return r;
        }
    }
}
