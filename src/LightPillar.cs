/*
 * Create builds a holder object at the user's position carrying this component, a collider-less
 * quad child with a material from Content.UnlitMaterial, and a point light. LateUpdate then moves
 * the holder onto the user, raises and turns the quad, alternates its colour, fades it, and
 * destroys the holder once its lifetime has passed.
 */
using UnityEngine;

namespace CopyXSurvivor;

// The e-tank's effect: a tall unlit quad following the user for the
// invincibility's whole length, turned to face the camera, with a point light.
public class LightPillar : MonoBehaviour {
    Transform follow;
    Transform card;
    Material mat;
    Color blue, white;
    float born, height, life;
    Light glow;
    /// <summary>
    /// Shared by all pillars and loaded on first use; a white texture stands in when it doesn't
    /// load.
    /// </summary>
    static Texture2D strip;

    public static void Create(Transform who, Sheets.EtankRow row) {
        var go = new GameObject("CopyXETankPillar");
        go.transform.position = who.position;
        var pillar = go.AddComponent<LightPillar>();
        pillar.follow = who;
        ColorUtility.TryParseHtmlString(row.pillarOuter, out pillar.blue);
        ColorUtility.TryParseHtmlString(row.pillarInner, out pillar.white);
        pillar.height = row.pillarHeight;
        pillar.life = row.invincibleSeconds;
        if (strip == null) strip = Content.LoadPluginTexture("Icons/pillar_strip.png");

        var card = GameObject.CreatePrimitive(PrimitiveType.Quad);
        Object.DestroyImmediate(card.GetComponent<Collider>());
        card.transform.SetParent(go.transform, false);
        var r = card.GetComponent<MeshRenderer>();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;
        pillar.mat = Content.UnlitMaterial(strip ? strip : Texture2D.whiteTexture, pillar.blue);
        r.sharedMaterial = pillar.mat;
        pillar.card = card.transform;

        var light = go.AddComponent<Light>();
        light.type = LightType.Point;
        light.range = 14f;
        light.intensity = 6f;
        pillar.glow = light;
        pillar.born = Time.time;
    }

    // The material is this pillar's own.
    void OnDestroy() { Destroy(mat); }

    void LateUpdate() {
        float age = Time.time - born;
        if (age > life) { Destroy(gameObject); return; }
        if (follow) transform.position = follow.position;
        var cam = Camera.main;
        // the pillar stands up out of the ground and holds its full height
        float h = height * Mathf.Clamp01(age / 0.12f);
        // level, facing the camera
        var toCam = Vector3.forward;
        if (cam) {
            toCam = transform.position - cam.transform.position;
            toCam.y = 0f;
            if (toCam.sqrMagnitude < 0.001f) toCam = cam.transform.forward;
            // The camera-forward fallback can point up or down, so y is cleared again before
            // normalising.
            toCam.y = 0f;
            toCam.Normalize();
        }
        // The quad is centred on its position, so h * 0.5 - 0.5 puts its bottom half a unit below
        // the user: a height of 10 spans -0.5 to 9.5.
        card.position = transform.position + toCam * 0.9f + Vector3.up * (h * 0.5f - 0.5f);
        card.rotation = Quaternion.LookRotation(toCam, Vector3.up);
        card.localScale = new Vector3(2.8f, h, 1f);
        // Switches every 0.12 seconds: an age of 0.13 gives 1, which is odd, so white.
        bool flash = (int)(age / 0.12f) % 2 == 1;   // shimmers between its two colours
        // Alpha holds at 0.9 until the last 0.25 seconds, then falls to zero: a life of 2 at age
        // 1.9 gives 0.4 * 0.9 = 0.36, and the light's intensity follows.
        float a = Mathf.Clamp01((life - age) / 0.25f) * 0.9f;
        var col = flash ? white : blue;
        col.a = a;
        mat.color = col;
        if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", col);
        glow.color = flash ? white : blue;
        glow.intensity = 7f * a;
    }
}
