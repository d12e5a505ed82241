// The --play form of the start: a player at the keyboard. The run is started as Lorviro's runner
// starts one (the console, the body preference, pregame_start_run), a Lemurian is put in front of
// him, and every move goes through his input bank: hold M1, hold and release M2, the utility, R,
// Jump toward a wall, and the E-Tank when it is full.
using System;
using Console = System.Console;
using System.Linq;
using CopyXSurvivor;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace CopyXExample
{
    /// <summary>
    /// Plays the whole session by writing straight into the body's input bank and then advancing
    /// the game with Engine.Run or Engine.RunUntil. Nothing here reads a real keyboard, so every
    /// press lasts exactly as long as the Run call that follows it.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// Play sets this before anything else runs; bank, Aim and Hold all read through it, so
        /// they fail if they are called before Play.
        /// </summary>
        static CharacterBody body;
        static InputBankTest bank => body.inputBank;

        static void Say(string line) => Console.WriteLine("[player] " + line);

        // Hosts a lobby, picks the given body and starts the run; the local user's body once it spawns.
        public static CharacterBody StartRun(GameObject bodyPrefab)
        {
            // A lobby still open goes when the new one is hosted.
            var open = PreGameController.instance;
            RoR2.Console.instance.SubmitCmd(null, "transition_command \"gamemode ClassicRun; host 0;\"");
            // The check against the saved lobby is what makes this wait: if a lobby was already
            // open, a bare non-null check would pass at once, before the new host exists. The wait
            // gives up after 5 s.
            Engine.RunUntil(() => PreGameController.instance && PreGameController.instance != open, 5f);
            // Every local user gets the same body, taken from the catalog index of the given
            // prefab.
            foreach (var user in NetworkUser.readOnlyLocalPlayersList) user.CmdSetBodyPreference(BodyCatalog.FindBodyIndex(bodyPrefab));
            Engine.Run(0.5f);
            RoR2.Console.instance.SubmitCmd(null, "pregame_start_run");
            // If no body turns up within 5 s, cachedBody is still null and the caller gets null,
            // which Play reports as "no body spawned".
            Engine.RunUntil(() => LocalUserManager.GetFirstLocalUser().cachedBody, 5f);
            return LocalUserManager.GetFirstLocalUser().cachedBody;
        }

        // A monster of the Lemurian's kind, standing at the given place.
        public static CharacterBody SpawnLemurian(Vector3 at)
        {
            // Each call makes a fresh master object. Monster is its team, so the player's shots
            // treat the Lemurian as an enemy.
            var master = new GameObject("LemurianMaster", typeof(CharacterMaster)).GetComponent<CharacterMaster>();
            master.bodyPrefab = LemurianPrefab;
            master.teamIndex = TeamIndex.Monster;
            // A 180° turn about y faces the body toward -z, back toward a player who stands 12 m
            // behind it on z, as Play places it.
            return master.SpawnBody(at, Quaternion.Euler(0f, 180f, 0f));
        }

        /// <summary>
        /// Scans the whole body catalog each time it is read. First throws if no prefab is named
        /// "LemurianBody".
        /// </summary>
        static GameObject LemurianPrefab => Enumerable.Range(0, BodyCatalog.bodyCount).Select(i => BodyCatalog.GetBodyPrefab((BodyIndex)i)).First(p => p.name == "LemurianBody");

        /// <summary>
        /// ButtonState is a struct, so the button is passed by ref; a copy would change nothing in
        /// the bank. The extra 0.1 s after release lets the released state be seen before the next
        /// press, so two Holds in a row are two separate presses.
        /// </summary>
        static void Hold(ref InputBankTest.ButtonState button, float seconds)
        {
            button.down = true;
            Engine.Run(seconds);
            button.down = false;
            Engine.Run(0.1f);
        }

        static void Aim(Vector3 at)
        {
            // The direction is fixed when this runs, so it goes stale once the body or the target
            // moves; Play aims again after R and after each respawn.
            bank.aimDirection = (at - bank.aimOrigin).normalized;
        }

        public static void Play()
        {
            body = StartRun(Content.BodyPrefab);
            // Unity's bool test on the body is false both for null and for a destroyed object.
            if (!body) { Say("no body spawned"); return; }
            var visual = body.GetComponentInChildren<CopyXVisual>();
            Engine.Run(1f);
            Say("plays " + body.name + ", animation " + visual.CurrentAnim + ", colours " + visual.Scheme);

            // The Lemurian stands 12 m along +z from the player.
            var lemurian = SpawnLemurian(body.transform.position + new Vector3(0f, 0f, 12f));
            Say("a Lemurian stands 12 m ahead with " + lemurian.healthComponent.health + " health");
            Aim(lemurian.corePosition);

            Say("holds M1 for 1 s");
            Hold(ref bank.skill1, 1f);
            Engine.Run(0.3f);
            Say("holds M2 for 5.1 s, then lets go; next element " + visual.NextElementId);
            // This 5.1 s hold is the one the later loop repeats as a "full charge shot"; the
            // NextElementId logged before it can then be compared with the one logged after.
            Hold(ref bank.skill2, 5.1f);
            Engine.Run(0.5f);
            Say("colours now " + visual.Scheme + ", next element " + visual.NextElementId + ", M2 cooldown " + body.skillLocator.secondary.cooldownRemaining.ToString("0.0") + " s");

            Say("presses the utility toward the Lemurian");
            Hold(ref bank.skill3, 0.05f);
            Engine.Run(0.6f);

            Say("presses R");
            Hold(ref bank.skill4, 0.05f);
            Engine.Run(1.5f);
            Say("Seraph " + visual.IsSeraph + ", gravity " + body.characterMotor.useGravity + ", M1 " + body.skillLocator.primary.skillDef.skillName + ", M2 " + body.skillLocator.secondary.skillDef.skillName);
            Aim(lemurian.corePosition);
            Say("holds M1, then presses M2");
            Hold(ref bank.skill1, 1f);
            Hold(ref bank.skill2, 0.05f);
            // Waits at most 10 s for Seraph to end. If it never ends, the next line reports
            // whatever state remains.
            Engine.RunUntil(() => !visual.IsSeraph, 10f);
            Say("Seraph over: M1 " + body.skillLocator.primary.skillDef.skillName + ", colours " + visual.Scheme + ", gravity " + body.characterMotor.useGravity);

            Say("jumps toward the north wall, holding into it, and jumps again");
            // Velocity is cleared before the teleport so that motion left over from the fight does
            // not carry into the wall jump.
            body.characterMotor.velocity = Vector3.zero;
            body.transform.position = new Vector3(0f, 0.91f, 18.8f);
            // Pressing forward (+z) during the jump is what keeps the body against the wall, so
            // the slide can be read 0.9 s later.
            bank.moveVector = Vector3.forward;
            Engine.Run(0.2f);
            Hold(ref bank.jump, 0.1f);
            Engine.Run(0.9f);
            var wall = body.GetComponent<WallKick>();
            Say("wall sliding " + wall.Sliding + ", falling at " + body.characterMotor.velocity.y.ToString("0.0") + ", animation " + visual.CurrentAnim);
            // The kick count and velocity are read right after this Hold, whose 0.05 s press and
            // 0.1 s tail have already run.
            Hold(ref bank.jump, 0.05f);
            Say("wall kicks " + wall.Kicks + ", velocity " + body.characterMotor.velocity);
            bank.moveVector = Vector3.zero;
            Engine.RunUntil(() => body.characterMotor.isGrounded, 5f);

            var meter = ETank.Meter.For(body);
            Say("E-Tank meter at " + meter.fill.ToString("0.00") + " (full at " + Plugin.ETankDamageToFill.Value + " damage)");
            // The Lemurian may already be dead by now; a new one is placed 10 m behind the player
            // on z.
            if (!lemurian.healthComponent.alive) lemurian = SpawnLemurian(body.transform.position + new Vector3(0f, 0f, -10f));
            Aim(lemurian.corePosition);
            Say("fights on with full charge shots until the E-Tank is full");
            // The loop stops after 60 rounds even if the meter never fills. Each round runs about
            // 5.1 + 0.1 + 4 = 9.2 s, so at most about 552 s of game time.
            for (int i = 0; i < 60 && !meter.Full; i++)
            {
                // A dead target is replaced where it stood, and the aim is set again toward the
                // new one.
                if (!lemurian.healthComponent.alive) { lemurian = SpawnLemurian(lemurian.transform.position); Aim(lemurian.corePosition); }
                Hold(ref bank.skill2, 5.1f);
                Engine.Run(4f);
            }
            Say("E-Tank meter " + meter.fill.ToString("0.00") + ", R is " + body.skillLocator.special.skillDef.skillName + ", HUD bar " + BarState());
            // Takes 60% of full health. NonLethal means the hit cannot kill, so the E-Tank press
            // that follows always starts from a living body.
            body.healthComponent.TakeDamage(new DamageInfo { damage = body.healthComponent.fullHealth * 0.6f, damageType = DamageType.NonLethal });
            Say("hurt to " + body.healthComponent.health.ToString("0") + ", presses R");
            Hold(ref bank.skill4, 0.05f);
            Engine.Run(0.3f);
            Say("health " + body.healthComponent.health.ToString("0") + " of " + body.healthComponent.fullHealth + ", invincible " + body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)
                + ", flash " + (bool)GameObject.Find("CopyXETankFlash") + ", meter " + meter.fill.ToString("0.00"));
            Engine.Run(1.5f);
            Say("R is " + body.skillLocator.special.skillDef.skillName + " again, HUD bar " + BarState());
        }

        static string BarState()
        {
            // Each step of the path HUD, mainContainer, CopyXETankBar and Full can be missing; any
            // gap gives "not shown" instead of an exception.
            var hud = UnityEngine.Object.FindObjectOfType<HUD>();
            var bar = hud ? hud.mainContainer.transform.Find("CopyXETankBar") : null;
            var full = bar ? bar.Find("Full").GetComponent<UnityEngine.UI.Image>() : null;
            return full ? "filled to " + full.fillAmount.ToString("0.000") : "not shown";
        }
    }
}
