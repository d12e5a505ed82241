/*
 * Runs an in-game self-test only when a launch file is present, driving the game through console
 * commands and entity states and recording each named check. Active reads the launch file once,
 * caching both the on/off answer and the path of the checks file. Report logs every result but
 * writes a check name to that file at most once, and only when active. Start launches Run, which
 * waits for the title screen, hosts a run with this survivor, then checks spawning, model, skills,
 * Seraph form and E-Tank in that order, stopping early when a step it depends on fails.
 */
using RoR2;
using RoR2.Networking;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
namespace CopyXSurvivor
{
    // Run checks, active only when Lorviro's test runner left its launch file: runs the console
    // commands that exercise us and writes the pass/fail results where the runner reads them.
    public class LorviroTest : MonoBehaviour
    {
        /// <summary>
        /// The launch file Active looks for is named after this, as Slug plus ".json".
        /// </summary>
        public const string Slug = "copy-x-survivor";
        /// <summary>
        /// Check names already written to the checks file; a second Report for the same name is
        /// still logged but not written, so the first written result stands.
        /// </summary>
        static readonly HashSet<string> reported = new HashSet<string>();
        static readonly List<string> early = new List<string>();
        static string checksPath;
        /// <summary>
        /// Null until Active is first read, then fixed for the life of the process: the launch file
        /// is never checked again.
        /// </summary>
        static bool? active;
        static bool Active
        {
            get
            {
                if (active != null) return (bool)active;
                // the runner writes its file where Lorviro always reads it
                active = false;
                try
                {
                    string launch = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        "Lorviro", "test", Slug + ".json");
                    if (File.Exists(launch))
                    {
                        // Pulls the string value of the "checks" key out of the raw JSON text,
                        // allowing backslash-escaped characters inside the quotes; if the key is
                        // missing or its value is not a quoted string, active stays false.
                        var m = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(launch),
                            "\"checks\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                        if (m.Success)
                        {
                            // Only the file name of the unescaped value is kept, placed in the
                            // launch file's own folder: a value of "sub/dir/results.txt" becomes
                            // results.txt beside the launch file.
                            checksPath = Path.Combine(Path.GetDirectoryName(launch), Path.GetFileName(System.Text.RegularExpressions.Regex.Unescape(m.Groups[1].Value)));
                            active = true;
                        }
                    }
                }
                catch {}
                return (bool)active;
            }
        }
        public static void Report(string check, bool ok, string why)
        {
            // Logging comes before the Active check, so results reach the log even when no runner
            // is present.
            Plugin.Log?.LogInfo("[test] " + (ok ? "pass" : "fail") + " " + check + (ok ? "" : ": " + why));
            if (!Active || reported.Contains(check)) return;
            reported.Add(check);
            // Each line is "pass name" or "fail name: reason", with "failed" when no reason is
            // given; write errors are ignored.
            try { File.AppendAllText(checksPath, (ok ? "pass " + check : "fail " + check + ": " + (why ?? "failed")) + "\n"); }
            catch {}
        }
        void Start() { if (Active) StartCoroutine(Run()); }
        /// <summary>
        /// Submits the command through the game console with no sender, logging it first so the log
        /// shows the order of commands.
        /// </summary>
        static void Cmd(string c) { Plugin.Log.LogInfo("[test] console: " + c); RoR2.Console.instance.SubmitCmd(null, c); }
        System.Collections.IEnumerator Run()
        {
            // wait for the game to reach its title screen with a user profile loaded
            float t0 = Time.realtimeSinceStartup;
            // Polls once a real-time second for up to 240 seconds; real time is used so the wait
            // does not depend on the game's time scale.
            while (RoR2.Console.instance == null || SurvivorCatalog.survivorCount == 0
                || LocalUserManager.readOnlyLocalUsersList.Count == 0)
            {
                if (Time.realtimeSinceStartup - t0 > 240) { Report("survivor-registered", false, "the game never reached the title screen with a profile"); yield break; }
                yield return new WaitForSecondsRealtime(1f);
            }

            // our survivor appears in the game's own survivor list, and its voice lines loaded from DiVE
            SurvivorDef def = SurvivorCatalog.FindSurvivorDefFromBody(Content.BodyPrefab);
            Report("survivor-registered", def != null, "Copy X is not in the survivor list");
            // Passes when sound is off, or when at most two of the Sheets.Sounds entries failed to
            // load: with 30 entries, 28 loaded passes and 27 fails.
            Report("voice-loaded", !Plugin.SoundOn.Value || DiveSound.Loaded >= Sheets.Sounds.Length - 2,
                "only " + DiveSound.Loaded + " of " + Sheets.Sounds.Length + " voice lines and sounds loaded from DiVE");
            // Everything below needs the survivor, so the sequence ends here and the later checks
            // are never written.
            if (def == null) yield break;
            yield return new WaitForSecondsRealtime(3f);

            // a run with him: host a standard (no simulacrum) run lobby, set the body preference, start
            Cmd("transition_command \"gamemode ClassicRun; host 0;\"");
            t0 = Time.realtimeSinceStartup;
            while (PreGameController.instance == null)
            {
                if (Time.realtimeSinceStartup - t0 > 60) { Report("copyx-spawned", false, "could not open a run lobby"); yield break; }
                yield return new WaitForSecondsRealtime(0.5f);
            }
            yield return new WaitForSecondsRealtime(2f);
            var bodyIndex = BodyCatalog.FindBodyIndex(Content.BodyPrefab);
            // Every local player's body preference is set to this survivor's body index before the
            // run starts, so the spawned body can be recognised by bodyIndex below.
            foreach (var u in NetworkUser.readOnlyLocalPlayersList) u.CmdSetBodyPreference(bodyIndex);
            yield return new WaitForSecondsRealtime(10f);
            Cmd("pregame_start_run");
            t0 = Time.realtimeSinceStartup;
            CharacterBody body = null;
            while (body == null)
            {
                if (Time.realtimeSinceStartup - t0 > 120) { Report("copyx-spawned", false, "no Copy X body appeared in the run"); yield break; }
                // Polls the first local user's cached body every half second; a body with any
                // other index is ignored until the 120 second limit.
                var b = LocalUserManager.GetFirstLocalUser()?.cachedBody;
                if (b != null && b.bodyIndex == bodyIndex) body = b;
                yield return new WaitForSecondsRealtime(0.5f);
            }

            // Copy X spawns riding his hover platform. Eject him after a few seconds,
            // so the model checks below see him on his own
            float t = 0;
            // Waits in game time while he rides the vehicle, trying to eject him on each step from
            // 4 seconds on; after 20 seconds the test goes on even if he is still riding, and an
            // eject exception is only logged.
            while (t < 20 && body.currentVehicle != null)
            {
                if (t >= 4) { try { body.currentVehicle.EjectPassenger(body.gameObject); } catch (System.Exception e) { Plugin.Log.LogWarning("[test] eject: " + e.Message); } }
                yield return new WaitForSeconds(0.5f);
                t += 0.5f;
            }

            // his model is showing: DiVE geometry, real textures, animated
            var vis = body.modelLocator?.modelTransform?.GetComponentInChildren<CopyXVisual>(true);
            int parts = 0;
            t = 0;
            // Counts renderers that are enabled, active in the hierarchy and have a mesh,
            // resetting the count each pass; with no CopyXVisual found the count stays 0 and the
            // loop runs the full 15 seconds.
            while (t < 15 && parts == 0)
            {
                yield return new WaitForSeconds(0.5f);
                parts = 0;
                if (vis)
                    foreach (var r in vis.GetComponentsInChildren<SkinnedMeshRenderer>())
                        if (r.enabled && r.gameObject.activeInHierarchy && r.sharedMesh) parts++;
                t += 0.5f;
            }
            // The renderer dump is written before the report, whatever its outcome, so the log
            // shows the model state on failure too.
            DumpModel(body);
            Report("copyx-spawned", vis != null && parts > 0, "Copy X's model is not showing (" + parts + " parts visible)");
            yield return new WaitForSeconds(1f);
            // Also requires more than 20 clips in DiveAssets.Clips, not only a current animation
            // on the visual.
            Report("animations-playing", vis != null && vis.CurrentAnim != null
                && DiveAssets.Clips.Count > 20, "DiVE animations are not playing");

            // each of his skills fires without error
            var weapon = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
            var bodySm = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            var seraphSm = EntityStateMachine.FindByCustomName(body.gameObject, "Seraph");
            // ok collects every condition below; each failure overwrites why, so the report
            // carries the reason of the last failure found.
            bool ok = true; string why = null;
            // a burst of buster shots, then a fully charged elemental shot
            for (int i = 0; i < 12; i++) { weapon.SetNextState(new States.FireBuster()); yield return new WaitForSeconds(0.2f); }
            weapon.SetNextState(new States.FireElemental { charge = 1f });
            yield return new WaitForSeconds(0.6f);
            // A missing ElementTracker gives a null count, and the lifted comparison with 0 is
            // then false, so the check fails.
            ok &= body.GetComponent<States.ElementTracker>()?.next > 0;
            if (!ok) why = "the elemental charge shot did not fire";
            // his charged shots are built on top of the real buster
            if (BusterShot.Prefab == null) { ok = false; why = "the buster shot was not built"; }
            if (ChargedShots.Projectile("charge_fire", 1) == null) { ok = false; why = "the charged shot sizes were not built"; }
            // after a Fire shot his colors move on to Ice
            if (ok && vis && vis.Scheme != "charge_ice") { ok = false; why = "after a Fire shot his colors should show Ice next, but show " + vis.Scheme; }
            // The dash itself is not checked; the half-second wait lets it start before
            // skills-fire is reported.
            bodySm.SetNextState(new States.HunterDash());
            yield return new WaitForSeconds(0.5f);
            Report("skills-fire", ok, why);

            // R: Seraph Ascension changes his form, and changes back
            seraphSm.SetNextState(new States.SeraphTransform());
            yield return new WaitForSeconds(1.5f);
            bool isSeraph = vis && vis.IsSeraph;
            // Flying is judged by gravity being off on his character motor.
            bool flying = body.characterMotor && !body.characterMotor.useGravity;
            bool lightSkills = body.skillLocator.primary.skillDef == Content.SkillDefs["LightOrbs"]
                && body.skillLocator.secondary.skillDef == Content.SkillDefs["LightRain"];
            Report("seraph-form", isSeraph && flying && lightSkills,
                "seraph form " + isSeraph + ", flying " + flying + ", light skills " + lightSkills);
            weapon.SetNextState(new States.FireLightOrb());
            yield return new WaitForSeconds(0.7f);
            weapon.SetNextState(new States.LightRain());
            // Waits out the rest of the transform using SeraphTimeLeft, so the form should have
            // ended before it is checked.
            yield return new WaitForSeconds(SeraphTimeLeft(seraphSm));
            bool backToNormal = vis && !vis.IsSeraph
                && body.skillLocator.primary.skillDef == Content.SkillDefs["CopyBuster"]
                && vis.Scheme == "base";
            Report("seraph-ends", backToNormal, "Copy X did not return to his normal form");

            // E-Tank: once it is full, R becomes E-Tank, and using it heals him
            ETank.Meter.For(body).fill = 1;
            // Damage is applied only on the server, half of full health and non-lethal, so the
            // heal has something to restore; hp below records the health before the E-Tank for the
            // report.
            if (NetworkServer.active) body.healthComponent.TakeDamage(new DamageInfo { damage = body.healthComponent.fullHealth * 0.5f, position = body.corePosition, damageType = DamageType.NonLethal });
            yield return new WaitForSeconds(0.5f);
            var hp = body.healthComponent.health;
            // The special slot is read only after two physics steps have passed since the meter
            // was filled.
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            bool onR = body.skillLocator.special.skillDef == Content.SkillDefs["ETank"];
            // Set as an interrupt state at Death priority, so it replaces whatever state the body
            // machine is running.
            bodySm.SetInterruptState(new UseETank(), EntityStates.InterruptPriority.Death);
            yield return new WaitForSeconds(0.4f);
            bool invincible = body.HasBuff(RoR2Content.Buffs.HiddenInvincibility);
            // Healed means at least 95% of full health 0.4 seconds after use; whether R is back to
            // Seraph Ascension is read 0.3 seconds later.
            bool healed = body.healthComponent.health >= body.healthComponent.fullHealth * 0.95f;
            yield return new WaitForSeconds(0.3f);
            bool backToSeraph = body.skillLocator.special.skillDef == Content.SkillDefs["SeraphAscension"];
            Report("etank-works", onR && invincible && healed && backToSeraph,
                string.Format("R became E-Tank {0}, invincible {1}, healed {2} ({3:0}->{4:0}), R back to Seraph {5}",
                    onR, invincible, healed, hp, body.healthComponent.health, backToSeraph));
        }
        // logs the renderers his model is built from
        public static void DumpModel(CharacterBody body)
        {
            // A missing model locator or model transform is logged as "none" and ends the dump.
            var t = body.modelLocator ? body.modelLocator.modelTransform : null;
            Plugin.Log.LogInfo("[diag] model " + (t ? t.name + " scale " + t.lossyScale : "none"));
            if (!t) return;
            foreach (var r in t.GetComponentsInChildren<Renderer>(true))
            {
                var s = r as SkinnedMeshRenderer;
                var m = r.sharedMaterial;
                // One line per renderer, inactive ones included; the mesh field reads "-" for a
                // renderer that is not skinned and "null" for a skinned one with no mesh.
                Plugin.Log.LogInfo($"[diag] {r.GetType().Name} {r.name} enabled={r.enabled} active={r.gameObject.activeInHierarchy} mesh={(s ? (s.sharedMesh ? s.sharedMesh.name + "/" + s.sharedMesh.vertexCount : "null") : "-")} root={(s && s.rootBone ? s.rootBone.name : "-")} bounds={r.bounds.size} mat={(m ? m.name + "/" + (m.shader ? m.shader.name : "noshader") : "null")} pos={r.transform.position}");
            }
            var cm = t.GetComponent<CharacterModel>();
            // Adds the CharacterModel's base renderer count and the name of the first one, "-" if
            // there is none.
            if (cm) Plugin.Log.LogInfo("[diag] baseRendererInfos " + cm.baseRendererInfos.Length + " first " + (cm.baseRendererInfos.Length > 0 && cm.baseRendererInfos[0].renderer ? cm.baseRendererInfos[0].renderer.name : "-"));
        }
        /// <summary>
        /// Time left in the transform, counting its 8 second Duration plus a 1 second margin, and
        /// never less than 0.5 seconds. At a fixedAge of 2.2 this gives 6.8 seconds. If the state
        /// has already ended, it waits 1 second.
        /// </summary>
        static float SeraphTimeLeft(EntityStateMachine m)
        {
            var s = m.state as States.SeraphTransform;
            return s == null ? 1 : Mathf.Max(0.5f, States.SeraphTransform.Duration - s.fixedAge + 1f);
        }
    }
}
