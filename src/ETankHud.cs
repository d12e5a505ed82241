/*
 * Runs after each HUD update: when the HUD's target body is Copy X it finds or builds a bar named
 * CopyXETankBar under the HUD's main container, places it over the icons and sets its fill from
 * the owner's meter, and for any other body it hides that bar. Build makes the object once and
 * loads both sprites into static fields, which Place then relies on for the bar's aspect. Because
 * Place runs on each update, the bar follows the icons when they move or hide.
 */
using System.IO;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace CopyXSurvivor;

// The e-tank's meter, above the skill and equipment icons: the empty bar always
// showing, the full one filling by whole segments, and the fill pulsing while a
// charge is stored.
[HarmonyPatch(typeof(RoR2.UI.HUD), "Update")]
static class ETankHud {
    /// <summary>
    /// Loaded once and shared by all HUDs; while either is missing, Build returns null and is tried
    /// again on the next update.
    /// </summary>
    static Sprite emptySprite, fullSprite;
    /// <summary>
    /// Scratch buffer for GetWorldCorners, reused by each call in Place so no array is made per
    /// frame.
    /// </summary>
    static readonly Vector3[] corners = new Vector3[4];

    static Sprite LoadSprite(string rel) {
        var path = Path.Combine(Path.GetDirectoryName(typeof(ETankHud).Assembly.Location), rel);
        if (!File.Exists(path)) return null;
        // The 2x2 size is only a placeholder that LoadImage replaces with the image's size;
        // mipmaps are on so trilinear filtering has levels to blend.
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        tex.LoadImage(File.ReadAllBytes(path));
        tex.filterMode = FilterMode.Trilinear;
        tex.anisoLevel = 4;
        tex.wrapMode = TextureWrapMode.Clamp;
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    static void Postfix(RoR2.UI.HUD __instance) {
        var body = __instance.targetBodyObject
            ? __instance.targetBodyObject.GetComponent<CharacterBody>() : null;
        bool copyx = body && body.bodyIndex == BodyCatalog.FindBodyIndex(Content.BodyPrefab);
        // Found by name on each update, so this must match the name Build gives the root.
        var existing = __instance.mainContainer ? __instance.mainContainer.transform.Find("CopyXETankBar") : null;
        if (!copyx) {
            if (existing) existing.gameObject.SetActive(false);
            return;
        }
        if (existing == null) existing = Build(__instance);
        if (existing == null) return;
        existing.gameObject.SetActive(true);
        Place(__instance, (RectTransform)existing);
        var row = ETank.Row;
        // the fill counts whole segments and snaps between them
        var meter = ETank.Meter.For(body);
        float span = row.barSegEnd - row.barSegStart;
        int segments = Mathf.Max(1, Mathf.RoundToInt(row.barSegments));
        // Example: with 4 segments and a fill of 0.6, floor(2.4001) / 4 gives 0.5; the small
        // epsilon keeps a fill stored a hair under a segment boundary from losing that segment.
        float snapped = Mathf.Floor(meter.fill * segments + 0.0001f) / segments;
        var full = existing.Find("Full").GetComponent<Image>();
        // The segments fill only barSegStart to barSegEnd of the barWidthPx-wide sprite, so the
        // snapped fraction is mapped into that range: start 10, end 90, width 100 and 0.5 give (10
        // + 40) / 100 = 0.5.
        full.fillAmount = (row.barSegStart + snapped * span) / row.barWidthPx;
        // a full meter pulses in brightness only
        float pulse = meter.Full ? 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 9f) : 1f;
        full.color = new Color(pulse, pulse, pulse, 1f);
    }

    // spans the visible skill and equipment icons' widest extent and sits above
    // the highest of their drawn parts, in the parent's space
    static void Place(RoR2.UI.HUD hud, RectTransform root) {
        var parent = (RectTransform)root.parent;
        float minX = float.MaxValue, maxX = float.MinValue, top = float.MinValue;
        void Add(Component v) {
            if (v == null || !v.gameObject.activeInHierarchy) return;
            ((RectTransform)v.transform).GetWorldCorners(corners);
            float bottom = float.MaxValue, topWorld = float.MinValue;
            for (int i = 0; i < 4; i++) {
                var p = parent.InverseTransformPoint(corners[i]);
                minX = Mathf.Min(minX, p.x);
                maxX = Mathf.Max(maxX, p.x);
                topWorld = Mathf.Max(topWorld, p.y);
                bottom = Mathf.Min(bottom, p.y);
            }
            top = Mathf.Max(top, topWorld);
            // visible child graphics count up to 0.6 of the icon's height above it
            float cut = topWorld + (topWorld - bottom) * 0.6f;
            foreach (var g in v.GetComponentsInChildren<Graphic>(false)) {
                if (!g.enabled || g.color.a <= 0.01f) continue;
                g.rectTransform.GetWorldCorners(corners);
                for (int i = 0; i < 4; i++) {
                    float y = parent.InverseTransformPoint(corners[i]).y;
                    if (y <= cut) top = Mathf.Max(top, y);
                }
            }
        }
        if (hud.skillIcons != null) foreach (var icon in hud.skillIcons) Add(icon);
        if (hud.equipmentIcons != null) foreach (var icon in hud.equipmentIcons) Add(icon);
        // With no visible icon minX stays at float.MaxValue, so the bar keeps its last placement.
        if (minX >= maxX) return;
        float width = maxX - minX;
        // Height keeps the empty sprite's aspect: a width of 300 and a 600x40 sprite give 20.
        float barHeight = width * emptySprite.rect.height / emptySprite.rect.width;
        root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
        root.pivot = new Vector2(0.5f, 0f);
        root.sizeDelta = new Vector2(width, barHeight);
        // The points were taken relative to the parent's pivot, while a centred anchor measures
        // from the parent's rect centre, so that centre is subtracted.
        root.anchoredPosition = new Vector2((minX + maxX) * 0.5f, top + ETank.Row.barGap) - parent.rect.center;
    }

    static Transform Build(RoR2.UI.HUD hud) {
        if (hud.mainContainer == null) return null;
        var row = ETank.Row;
        if (emptySprite == null) emptySprite = LoadSprite(row.barEmpty);
        if (fullSprite == null) fullSprite = LoadSprite(row.barFull);
        if (emptySprite == null || fullSprite == null) return null;

        var root = new GameObject("CopyXETankBar", typeof(RectTransform)).transform as RectTransform;
        // Each layer stretches over the whole root and has raycastTarget off, so the bar never
        // takes pointer clicks.
        Image Layer(string name, Sprite sp) {
            var img = new GameObject(name, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            img.transform.SetParent(root, false);
            var rt = (RectTransform)img.transform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            img.sprite = sp;
            img.raycastTarget = false;
            return img;
        }
        root.SetParent(hud.mainContainer.transform, false);
        Layer("Empty", emptySprite);
        // Made after Empty so it draws on top; its name is what Postfix looks up to set the fill.
        var full = Layer("Full", fullSprite);
        full.type = Image.Type.Filled;
        full.fillMethod = Image.FillMethod.Horizontal;
        full.fillOrigin = (int)Image.OriginHorizontal.Left;
        return root;
    }
}
