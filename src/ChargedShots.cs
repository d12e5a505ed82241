namespace CopyXSurvivor;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using static Sheets;
using UnityEngine;

/// <summary>Charged variants of every ElementalCharge projectile, built at startup.
/// Sizes and level times come from the Charge sheet; the projectile list is the Attacks
/// table's ElementalCharge rows. Stock prefabs are never mutated: each tier is a clone
/// with its own scale.</summary>
public static class ChargedShots
{
    /// <summary>
    /// Searched on every access. First throws if the Charge sheet lacks the ElementalCharge row.
    /// </summary>
    public static ChargeRow Row => Charge.First(r => r.id == "ElementalCharge");
    public static float[] Sizes, Levels;

    // attack id -> variant per tier
    static readonly Dictionary<string, GameObject[]> variants = new();

    /// <summary>
    /// Invariant culture makes "1.5" read the same in every locale, and an empty entry throws. For
    /// example, "1, 1.5,2" gives [1, 1.5, 2].
    /// </summary>
    static float[] Parse(string s) => s.Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();

    /// <summary>
    /// Geometric blend: with minCoef 2 and maxCoef 8, half charge gives 2·√4 = 4. minCoef must be
    /// non-zero.
    /// </summary>
    public static float Coefficient(float charge01) =>
        Row.minCoef * Mathf.Pow(Row.maxCoef / Row.minCoef, Mathf.Clamp01(charge01));

    /// <summary>
    /// Needs Build to have filled Sizes. With 4 sizes, charge 2/3 maps to tier 2, and the 1e-3
    /// keeps rounding from dropping it to tier 1.
    /// </summary>
    public static int Tier(float charge01) =>
        Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(charge01) * (Sizes.Length - 1) + 1e-3f), 0, Sizes.Length - 1);

    /// <summary>The variant a charged shot should fire, or null for attacks that don't charge.</summary>
    public static GameObject Projectile(string attackId, float charge01) =>
        variants.TryGetValue(attackId, out var tiers) ? tiers[Tier(charge01)] : null;

    public static void Build()
    {
        Sizes = Parse(Row.shotSizes);
        Levels = Parse(Row.levelSeconds);

        var prefabs = new List<GameObject>();

        foreach (var a in Attacks.Where(a => a.skill == "ElementalCharge"))
        {
            var src = Content.Load<GameObject>(a.projectile);
            // A missing asset gets no tiers, so Projectile returns null for it.
            if (src == null) continue;

            var pc = src.GetComponent<ProjectileController>();
            var ghost = pc.ghostPrefab;
            // The ghost may exist only as an address, so it is loaded synchronously.
            if (!ghost && pc.ghostPrefabAddress != null && pc.ghostPrefabAddress.RuntimeKeyIsValid())
                ghost = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(pc.ghostPrefabAddress.RuntimeKey).WaitForCompletion();

            var tiers = new GameObject[Sizes.Length];

            for (var t = 0; t < Sizes.Length; t++)
            {
                var s = Sizes[t];
                var v = Content.CloneNetworked(src, $"CopyX_{a.id}_{t}");
                v.transform.localScale = src.transform.localScale * s;

                // the blast radius grows with the shot
                foreach (var ex in v.GetComponents<ProjectileExplosion>())
                    ex.blastRadius *= s;

                var pcv = v.GetComponent<ProjectileController>();

                if (ghost)
                {
                    var ghostV = Content.ClonePlain(ghost, $"CopyX_{a.id}_{t}_Ghost");
                    ghostV.transform.localScale = ghost.transform.localScale * s;

                    // Trail width ignores transform scale, so it is scaled here by hand.
                    foreach (var trail in ghostV.GetComponentsInChildren<TrailRenderer>(true))
                        trail.widthMultiplier *= s;

                    // particles follow the scaled ghost hierarchy
                    foreach (var ps in ghostV.GetComponentsInChildren<ParticleSystem>(true))
                    {
                        var main = ps.main;
                        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                    }

                    pcv.ghostPrefab = ghostV;
                    pcv.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>(string.Empty);
                }

                tiers[t] = v;
                prefabs.Add(v);
            }

            // A repeated attack id overwrites the earlier tiers, though their prefabs stay
            // registered.
            variants[a.id] = tiers;
        }

        Content.Pack.projectilePrefabs.Add(prefabs.ToArray());
        Plugin.Log.LogInfo($"Charged shots built: {prefabs.Count} sizes");
    }
}
