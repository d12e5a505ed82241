/*
 * Builds a networked projectile prefab from the BusterShot row of Projectiles and registers it
 * with the content pack. Build clones the row's base projectile, then clones a stock ghost,
 * switches off its renderers, particle emission and lights, and adds primitive spheres, a point
 * light and a trail colored from the row. Glow and Sphere are the helpers behind those visuals.
 * The new ghost is attached through ProjectileController, and speed, lifetime, impact effect and
 * damage type are set only where those components exist. Prefab stays null until Build runs.
 */
namespace CopyXSurvivor;

using System.Linq;
using RoR2;
using RoR2.Projectile;
using static Sheets;
using UnityEngine;

/// <summary>X's Buster shot, built from the BusterShot row in Projectiles as a glowing
/// glow+core orb with its own light and trail.</summary>
public static class BusterShot
{
    public static GameObject Prefab;

    public static void Build()
    {
        // First throws if no row has the id "BusterShot", so Build fails before anything is
        // cloned.
        var r = Projectiles.First(r => r.id == "BusterShot");

        Prefab = Content.CloneNetworked(Content.Load<GameObject>(r.baseProjectile), "CopyX" + r.id);

        // Reuse the stock Mage Firebolt ghost as a bare shell: its renderers, particles and
        // lights are all switched off.
        var ghost = Content.ClonePlain(
            Content.Load<GameObject>("RoR2/Base/Mage/MageFireboltGhost.prefab"), "CopyX" + r.id + "Ghost");
        foreach (var rend in ghost.GetComponentsInChildren<Renderer>(true))
            rend.enabled = false;
        foreach (var ps in ghost.GetComponentsInChildren<ParticleSystem>(true))
        {
            var emis = ps.emission; emis.enabled = false;
        }
        foreach (var light in ghost.GetComponentsInChildren<Light>(true))
            light.enabled = false;

        // Our own glow and core colors from the row.
        Color glow, core;
        ColorUtility.TryParseHtmlString(r.glowColor, out glow);
        ColorUtility.TryParseHtmlString(r.coreColor, out core);
        float d = r.size;
        // The outer sphere is stretched along local z; with a size of 0.4 it is 0.4 × 0.4 × 0.64.
        Sphere(ghost.transform, "Glow", new Vector3(d, d, d * 1.6f), Glow(glow, 6));
        // The core is smaller, 0.22 × 0.22 × 0.38 for size 0.4, with emission power 9 against the
        // glow's 6, so it reads brighter inside the glow.
        Sphere(ghost.transform, "Core", new Vector3(d * .55f, d * .55f, d * .95f), Glow(core, 9));

        var lightGo = new GameObject("Light").AddComponent<Light>();
        lightGo.transform.SetParent(ghost.transform, false);
        lightGo.type = LightType.Point;
        lightGo.color = glow;
        lightGo.range = r.light;
        lightGo.intensity = 2.5f;

        // Own trail in the glow color, tapering to nothing.
        var trail = new GameObject("Trail").AddComponent<TrailRenderer>();
        trail.transform.SetParent(ghost.transform, false);
        trail.time = r.trailTime;
        trail.startWidth = d * .8f;
        trail.endWidth = 0;
        trail.minVertexDistance = .05f;
        trail.sharedMaterial = Glow(glow, 4);
        trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        var pc = Prefab.GetComponent<ProjectileController>();
        pc.ghostPrefab = ghost;
        // Clearing the address leaves the cloned ghost assigned above as the controller's only
        // ghost source.
        pc.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>(string.Empty);
        pc.startSound = "";

        var simple = Prefab.GetComponent<ProjectileSimple>();
        // Unity's bool conversion treats a missing component as false, so speed and lifetime are
        // kept from the base prefab if it has no ProjectileSimple.
        if (simple)
        {
            simple.desiredForwardSpeed = r.speed;
            simple.lifetime = r.lifetime;
        }

        if (Prefab.GetComponent<ProjectileSingleTargetImpact>() is { } impact)
            impact.impactEffect = Content.Fx("RoR2/Base/Commando/HitsparkCommando.prefab");

        if (Prefab.GetComponent<ProjectileDamage>() is { } dmg)
            dmg.damageType = DamageTypeCombo.GenericPrimary;

        Content.Pack.projectilePrefabs.Add([Prefab]);
        Plugin.Log.LogInfo("Buster shot built");
    }

    /// <summary>
    /// Each call makes a new white-texture material, so the glow, core and trail never share one.
    /// </summary>
    static Material Glow(Color c, float power)
    {
        var m = Content.MakeMaterial(Texture2D.whiteTexture);
        m.SetColor("_Color", c);
        m.EnableKeyword("_EMISSION");
        m.SetColor("_EmColor", c);
        m.SetFloat("_EmPower", power);
        return m;
    }

    static void Sphere(Transform parent, string name, Vector3 scale, Material mat)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // The collider is removed at once so the spheres stay purely visual and cannot hit
        // anything.
        Object.DestroyImmediate(go.GetComponent<Collider>());
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localScale = scale;
        var mr = go.GetComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }
}
