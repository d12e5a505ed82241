using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace CopyXSurvivor
{
    // Copy X's DiVE model on the body or the character-select display. A Playables graph, built
    // on each client, plays the Animations row for what the body is doing; the Colors scheme is
    // shown on the DiVE parts; during SeraphTransform the Seraph model shows in their place. The
    // armored Changed_* parts are his look; the Unchange_* parts stay hidden.
    public class CopyXVisual : MonoBehaviour
    {
        public bool displayMode;
        public string CurrentAnim { get; private set; }
        public string Scheme { get; private set; }
        public bool IsSeraph { get; private set; }

        CharacterBody body;
        SkinnedMeshRenderer[] parts;
        Transform seraph;
        PlayableGraph graph;
        AnimationPlayableOutput output;
        AnimationClipPlayable playing;
        int lastNext;

        States.ElementTracker Tracker => body ? body.GetComponent<States.ElementTracker>() : null;

        /// <summary>The Colors id of the next charge shot's element, in FireElemental's order.</summary>
        public string NextElementId
        {
            get
            {
                var elements = States.FireElemental.Elements;
                var tracker = Tracker;
                return elements[tracker ? tracker.next % elements.Length : 0];
            }
        }

        public Color NextElementColor => Glow(NextElementId);

        static Color Glow(string colorsId)
        {
            var row = Array.Find(Sheets.Colors, r => r.id == colorsId);
            ColorUtility.TryParseHtmlString(row != null ? row.glow : null, out Color c);
            return c;
        }

        void Start()
        {
            body = displayMode ? null : GetComponentInParent<CharacterBody>();
            parts = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            seraph = transform.Find("CopyXSeraph");
            foreach (var p in parts) p.enabled = !p.name.StartsWith("Unchange_");
            graph = PlayableGraph.Create("CopyXVisual");
            graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            output = AnimationPlayableOutput.Create(graph, "CopyX", GetComponentInChildren<Animator>(true));
            graph.Play();
            var tracker = Tracker;
            lastNext = tracker ? tracker.next : 0;
            ShowScheme("base");
            Update();
        }

        void OnDestroy()
        {
            if (graph.IsValid()) graph.Destroy();
        }

        void Update()
        {
            if (!graph.IsValid()) return;
            var seraphMachine = body ? EntityStateMachine.FindByCustomName(body.gameObject, "Seraph") : null;
            bool nowSeraph = seraphMachine && seraphMachine.state is States.SeraphTransform;
            var tracker = Tracker;
            int next = tracker ? tracker.next : 0;
            // The end of the form brings the base colours back, before the shot count that it resets is read.
            if (IsSeraph && !nowSeraph) ShowScheme("base");
            else if (next != lastNext) ShowScheme(NextElementId);
            lastNext = next;
            if (nowSeraph != IsSeraph)
            {
                IsSeraph = nowSeraph;
                if (seraph) seraph.gameObject.SetActive(IsSeraph);
                foreach (var p in parts) if (!p.name.StartsWith("Unchange_")) p.enabled = !IsSeraph;
            }
            string want = Wanted(seraphMachine);
            if (want != CurrentAnim) Play(want);
        }

        void ShowScheme(string id)
        {
            Scheme = id;
            var row = Array.Find(Sheets.Colors, r => r.id == id);
            if (row == null) return;
            DiveAssets.Textures.TryGetValue(row.texture, out var tex);
            Color glow = Glow(id);
            foreach (var m in parts.SelectMany(p => p.sharedMaterials).Where(m => m).Distinct())
            {
                if (tex) m.mainTexture = tex;
                m.SetColor("_EmColor", glow);
            }
        }

        static float Length(string animId)
        {
            var row = Array.Find(Sheets.Animations, r => r.id == animId);
            return row != null && DiveAssets.Clips.TryGetValue(row.clip, out var clip) ? clip.length : 0f;
        }

        // The Animations row whose "when" fits what the body is doing now.
        string Wanted(EntityStateMachine seraphMachine)
        {
            if (displayMode || !body) return displayMode ? "select" : "idle";
            var bodyState = EntityStateMachine.FindByCustomName(body.gameObject, "Body")?.state;
            var weaponState = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon")?.state;
            bool firing = weaponState is States.FireBuster || weaponState is States.FireLightOrb;
            if (bodyState is UseETank) return "etank";
            if (bodyState is States.HunterDash dash) return dash.sliding ? "slide" : "dash";
            if (seraphMachine && seraphMachine.state is States.SeraphTransform form)
                return form.fixedAge < Length("transform") ? "transform" : "seraph_hover";
            if (weaponState is States.FireElemental) return "charge_release";
            var wall = body.GetComponent<WallKick>();
            if (wall && wall.Sliding) return firing ? "wallslide_shoot" : "wallslide";
            if (wall && Time.time - wall.LastKickTime < Length("walljump")) return "walljump";
            var motor = body.characterMotor;
            if (!motor) return "idle";
            if (motor.isGrounded)
            {
                var v = motor.velocity;
                bool moving = new Vector3(v.x, 0f, v.z).sqrMagnitude > 1f;
                return moving ? (firing ? "run_shoot" : "run") : (firing ? "stand_shoot" : "idle");
            }
            return firing ? "air_shoot" : motor.velocity.y > 0f ? "jump" : "fall";
        }

        // A new playable for the row's clip from its start. A one-shot row is not restarted: its
        // clip holds its last frame until another row is wanted.
        void Play(string animId)
        {
            CurrentAnim = animId;
            var row = Array.Find(Sheets.Animations, r => r.id == animId);
            if (row == null || !DiveAssets.Clips.TryGetValue(row.clip, out var clip)) return;
            if (playing.IsValid()) playing.Destroy();
            playing = AnimationClipPlayable.Create(graph, clip);
            output.SetSourcePlayable(playing);
        }
    }
}
