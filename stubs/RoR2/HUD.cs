// Stand-in for Risk of Rain 2's HUD (RoR2.UI.HUD, SkillIcon, EquipmentIcon) and its main camera
// (CameraRigController): made when a run starts, for the first local user. The HUD is a canvas
// the size of a 1920x1080 screen; four skill icons and the equipment icon sit at the bottom right.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        public LocalUser localUserViewer;
        // The full-screen container the HUD's parts hang from.
        public GameObject mainContainer;
        // The body the HUD shows, the viewer's own.
        public GameObject targetBodyObject;
        // Primary, secondary, utility, special.
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public EquipmentIcon[] equipmentIcons = new EquipmentIcon[0];

        // Patched by plug-ins (Harmony) by name, so it must not be inlined.
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Update()
        {
            CharacterBody body = localUserViewer?.cachedBody;
            targetBodyObject = body ? body.gameObject : null;
            SkillLocator skills = body ? body.skillLocator : null;
            GenericSkill[] targets = skills ? new[] { skills.primary, skills.secondary, skills.utility, skills.special } : new GenericSkill[4];
            for (int i = 0; i < skillIcons.Length && i < targets.Length; i++) skillIcons[i].targetSkill = targets[i];
        }

        internal static HUD Create(LocalUser viewer)
        {
            var hud = new GameObject("HUD", typeof(RectTransform), typeof(Canvas), typeof(HUD)).GetComponent<HUD>();
            hud.localUserViewer = viewer;
            var root = (RectTransform)hud.transform;
            root.sizeDelta = new Vector2(1920f, 1080f);
            // In screen pixels: the bottom left corner at (0, 0).
            root.localPosition = new Vector3(960f, 540f, 0f);
            hud.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

            var main = Rect("MainContainer", root);
            Stretch(main);
            hud.mainContainer = main.gameObject;

            // Right to left from the corner: the equipment icon, then special, utility, secondary, primary.
            hud.equipmentIcons = new[] { Icon<EquipmentIcon>("EquipmentSlot", main, -24f) };
            hud.skillIcons = new SkillIcon[4];
            for (int i = 0; i < 4; i++) hud.skillIcons[i] = Icon<SkillIcon>("Skill" + (i + 1) + "Root", main, -104f - 72f * (3 - i));
            Debug.Log("[hud] made for " + viewer.userProfile?.name);
            return hud;
        }

        // A 64x64 icon anchored at the bottom right corner, with its icon image and cooldown panel.
        static T Icon<T>(string name, RectTransform parent, float x) where T : Component
        {
            var rt = Rect(name, parent);
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(1f, 0f);
            rt.sizeDelta = new Vector2(64f, 64f);
            rt.anchoredPosition = new Vector2(x, 24f);
            var icon = rt.gameObject.AddComponent<T>();
            var image = MakeImage("IconImage", rt);
            var cooldown = MakeImage("CooldownPanel", rt);
            cooldown.type = UnityEngine.UI.Image.Type.Filled;
            cooldown.fillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            cooldown.color = new Color(0f, 0f, 0f, 0.6f);
            cooldown.enabled = false;
            if (icon is SkillIcon skill) { skill.iconImage = image; skill.cooldownImage = cooldown; }
            if (icon is EquipmentIcon equipment) { equipment.iconImage = image; image.enabled = false; }
            return icon;
        }

        static RectTransform Rect(string name, Transform parent)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            return rt;
        }

        static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        static Image MakeImage(string name, RectTransform parent)
        {
            var rt = Rect(name, parent);
            Stretch(rt);
            var image = rt.gameObject.AddComponent<Image>();
            image.raycastTarget = false;
            return image;
        }
    }

    // Shows its skill's icon, darkened by the share of the cooldown left while no stock is ready.
    public class SkillIcon : MonoBehaviour
    {
        public GenericSkill targetSkill;
        public Image iconImage;
        public Image cooldownImage;

        // Patched by plug-ins (Harmony) by name, so it must not be inlined.
        [MethodImpl(MethodImplOptions.NoInlining)]
        void LateUpdate()
        {
            bool shown = targetSkill;
            iconImage.sprite = shown ? targetSkill.icon : null;
            iconImage.enabled = shown && iconImage.sprite;
            float interval = shown && targetSkill.skillDef ? targetSkill.skillDef.baseRechargeInterval : 0f;
            bool cooling = shown && targetSkill.stock < 1 && interval > 0f;
            cooldownImage.enabled = cooling;
            cooldownImage.fillAmount = cooling ? Mathf.Clamp01(targetSkill.cooldownRemaining / interval) : 0f;
        }
    }

    // The equipment slot; there is no equipment in the stand-in, so its image stays empty.
    public class EquipmentIcon : MonoBehaviour
    {
        public Image iconImage;
    }
}

namespace RoR2
{
    // The main camera: behind the viewer's body, looking the way it aims.
    public class CameraRigController : MonoBehaviour
    {
        public LocalUser localUserViewer;
        public GameObject target;
        public float distance = 6f, height = 1.5f;

        void LateUpdate()
        {
            CharacterBody body = localUserViewer?.cachedBody;
            target = body ? body.gameObject : null;
            if (!body) return;
            Vector3 aim = body.inputBank ? body.inputBank.aimDirection : body.transform.forward;
            aim.y = 0f;
            if (aim.sqrMagnitude < 1e-4f) aim = body.transform.forward;
            aim.Normalize();
            Vector3 focus = body.corePosition + Vector3.up * 0.5f;
            transform.position = focus - aim * distance + Vector3.up * height;
            transform.rotation = Quaternion.LookRotation(focus - transform.position);
        }

        internal static CameraRigController Create(LocalUser viewer)
        {
            var go = new GameObject("Main Camera", typeof(Camera), typeof(CameraRigController));
            go.tag = "MainCamera";
            var rig = go.GetComponent<CameraRigController>();
            rig.localUserViewer = viewer;
            return rig;
        }
    }
}
