/*
 * Runs after each skill icon's LateUpdate and shows a badge at the icon's top-right corner only
 * when the icon's skill is the ElementalCharge skill def and the body's model has a CopyXVisual
 * whose next element has a badge image; otherwise any badge there is hidden. The badge object is
 * made once per icon, found again by its name, and its sprite changes when the next element does.
 */
using System.IO;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace CopyXSurvivor;

// The next element's badge, drawn over ElementalCharge's icon while Copy X's
// model is the body's.
[HarmonyPatch(typeof(RoR2.UI.SkillIcon), "LateUpdate")]
static class ElementBadge {
    /// <summary>
    /// Holds a result per element id, null included, so each badge file is looked up on disk once.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, Sprite> sprites = new();

    static Sprite Badge(string elementId) {
        if (sprites.TryGetValue(elementId, out var s)) return s;
        s = null;
        var row = System.Array.Find(Sheets.Colors, r => r.id == elementId);
        // A "-" in the sheet marks an element with no badge.
        if (row != null && row.badge != "-") {
            var path = Path.Combine(Path.GetDirectoryName(typeof(ElementBadge).Assembly.Location), row.badge);
            if (File.Exists(path)) {
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                tex.LoadImage(File.ReadAllBytes(path));
                s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
        }
        sprites[elementId] = s;
        return s;
    }
    static void Postfix(RoR2.UI.SkillIcon __instance) {
        var skill = __instance.targetSkill;
        var badge = __instance.transform.Find("CopyXElementBadge");
        bool wanted = skill && Content.SkillDefs.TryGetValue("ElementalCharge", out var charge)
            && skill.skillDef == charge;
        CopyXVisual visual = null;
        if (wanted) {
            var root = skill.characterBody && skill.characterBody.modelLocator ? skill.characterBody.modelLocator.modelTransform : null;
            visual = root ? root.GetComponentInChildren<CopyXVisual>() : null;
            // Only bodies whose model carries a CopyXVisual get the badge, and only when the next
            // element has one: an Image without a sprite draws a white square.
            wanted = visual != null && Badge(visual.NextElementId) != null;
        }
        if (!wanted) { if (badge) badge.gameObject.SetActive(false); return; }
        if (badge == null) {
            var go = new GameObject("CopyXElementBadge", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            var rt = (RectTransform)go.transform;
            rt.SetParent(__instance.transform, false);
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);   // top-right corner
            // With the anchor on the corner and the pivot at 0.75, a quarter of the badge hangs
            // past the icon's top and right edges.
            rt.pivot = new Vector2(0.75f, 0.75f);
            float size = ((RectTransform)__instance.transform).rect.width;
            // Example: a 60-wide icon gives a 25.2 badge, while a 30-wide one would give 12.6 and
            // is raised to 18.
            rt.sizeDelta = Vector2.one * Mathf.Max(18f, size * 0.42f);
            rt.anchoredPosition = Vector2.zero;
            var img = go.GetComponent<UnityEngine.UI.Image>();
            img.raycastTarget = false;
            img.preserveAspect = true;
            badge = rt;
        }
        badge.gameObject.SetActive(true);
        // Moved last among the icon's children on each update so it draws over them.
        badge.SetAsLastSibling();
        var sprite = Badge(visual.NextElementId);
        var image = badge.GetComponent<UnityEngine.UI.Image>();
        if (image.sprite != sprite) image.sprite = sprite;
    }
}
