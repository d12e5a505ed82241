namespace CopyXSurvivor;

using RoR2;
using UnityEngine;

/// <summary>The X-Buster charge orb: a glowing sphere at the muzzle that grows with the
/// charge, with one brighter pulse on each level-up. Built from primitives; size and
/// light range come from the Charge row.</summary>
public class ChargeOrb : MonoBehaviour
{
    /// <summary>
    /// Meant as 0 to 1. Lerp clamps the size, but light and emission use the value unclamped.
    /// </summary>
    public float charge01;
    public int level;

    Transform glow, core;
    Light light;
    Material glowMat;
    float flash;

    public static ChargeOrb Create(Transform anchor, Color color)
    {
        var go = new GameObject("CopyXChargeOrb");
        go.transform.SetParent(anchor, false);
        var orb = go.AddComponent<ChargeOrb>();
        orb.glowMat = MakeGlow(color, 5);
        orb.glow = Sphere(go.transform, orb.glowMat);
        orb.core = Sphere(go.transform, MakeGlow(Color.white, 8));
        orb.light = go.AddComponent<Light>();
        orb.light.type = LightType.Point;
        orb.light.color = color;
        orb.light.intensity = 1;
        orb.light.range = ChargedShots.Row.lightRange;
        return orb;
    }

    static Material MakeGlow(Color c, float power)
    {
        var m = Content.MakeMaterial(Texture2D.whiteTexture);
        m.SetColor("_Color", c);
        m.EnableKeyword("_EMISSION");
        m.SetColor("_EmColor", c);
        m.SetFloat("_EmPower", power);
        return m;
    }

    static Transform Sphere(Transform parent, Material mat)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // The primitive's collider is removed so the orb at the muzzle blocks nothing.
        Object.DestroyImmediate(go.GetComponent<Collider>());
        go.transform.SetParent(parent, false);
        var mr = go.GetComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        return go.transform;
    }

    /// <summary>A level-up just fired: pulse brighter than the growth, over a third of a second.</summary>
    public void SetLevel(int l)
    {
        // Only a higher level pulses, so repeated calls at the same level do nothing.
        if (l <= level) return;
        level = l;
        flash = 1;
    }

    void Update()
    {
        var r = ChargedShots.Row;
        var size = Mathf.Lerp(r.orbMinSize, r.orbMaxSize, charge01);
        // gathering flutter: faster and wider as the charge grows
        var flutter = 1 + Mathf.Sin(Time.time * (10 + 14 * charge01)) * (0.06f + 0.1f * charge01);
        // Decays at 3 per second, so a pulse fades from 1 to 0 in a third of a second.
        flash = Mathf.MoveTowards(flash, 0, Time.deltaTime * 3);

        // Only the outer glow swells with the pulse, up to 1.6 times. The core follows the charge
        // alone.
        glow.localScale = Vector3.one * size * flutter * (1 + flash * 0.6f);
        core.localScale = Vector3.one * size * 0.45f * flutter;
        // Full charge at the start of a pulse gives 1 + 4 + 6 = 11.
        light.intensity = 1f + 4f * charge01 + 6f * flash;
        glowMat.SetFloat("_EmPower", 4 + 6 * charge01 + 10 * flash);
    }
}
