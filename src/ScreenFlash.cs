using UnityEngine;
using UnityEngine.UI;

namespace CopyXSurvivor;

// The e-tank's screen flash: a full-screen overlay on the user's own screen going from the first
// of flashColors to the second over flashSeconds, fading out from flashAlpha, then removed.
public class ScreenFlash : MonoBehaviour {
    Image image;
    Color from, to;
    float born, life, alpha;

    public static void Create(Sheets.EtankRow row) {
        var go = new GameObject("CopyXETankFlash", typeof(RectTransform), typeof(Canvas), typeof(Image));
        var canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Above the game's HUD.
        canvas.sortingOrder = 1000;
        var flash = go.AddComponent<ScreenFlash>();
        var colors = row.flashColors.Split(',');
        ColorUtility.TryParseHtmlString(colors[0], out flash.from);
        ColorUtility.TryParseHtmlString(colors[1], out flash.to);
        flash.life = row.flashSeconds;
        flash.alpha = row.flashAlpha;
        flash.image = go.GetComponent<Image>();
        flash.image.raycastTarget = false;
        flash.born = Time.unscaledTime;
        flash.Update();
    }

    void Update() {
        float t = (Time.unscaledTime - born) / life;
        if (t >= 1f) { Destroy(gameObject); return; }
        var c = Color.Lerp(from, to, t);
        c.a = alpha * (1f - t);
        image.color = c;
    }
}
