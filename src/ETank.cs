using System.Linq;
using EntityStates;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace CopyXSurvivor;

public static class ETank {
    /// <summary>
    /// First throws if the sheet has no "ETank" row.
    /// </summary>
    public static Sheets.EtankRow Row => Sheets.Etank.First(r => r.id == "ETank");

    public static void Init() {
        // damage dealt by the owner's own Copy X body fills the meter
        GlobalEventManager.onClientDamageNotified += OnDamage;
    }

    static void OnDamage(DamageDealtMessage msg) {
        // Damage to oneself never fills the meter.
        if (msg == null || msg.attacker == null || msg.victim == msg.attacker) return;
        var body = msg.attacker.GetComponent<CharacterBody>();
        // Counted only on the client that controls the body, and only for Copy X's body.
        if (body == null || !body.hasEffectiveAuthority
            || body.bodyIndex != BodyCatalog.FindBodyIndex(Content.BodyPrefab)) return;
        var meter = Meter.For(body);
        if (meter == null) return;
        // Example: with 2000 to fill, a 500 hit adds 0.25. Settings below 1 are treated as 1.
        meter.Add(msg.damage / Mathf.Max(1f, Plugin.ETankDamageToFill.Value));
    }

    // the charge, kept on the owner's master when there is one, so it outlives
    // the body
    public class Meter : MonoBehaviour {
        public float fill;
        public bool Full => fill >= 1f;
        /// <summary>
        /// Kept within 0..1, so damage dealt while full is lost.
        /// </summary>
        public void Add(float amount) => fill = Mathf.Clamp01(fill + amount);

        public static Meter For(CharacterBody body) {
            // Without a master the charge lives on the body and goes with it.
            var go = body.master ? body.master.gameObject : body.gameObject;
            return go.GetComponent<Meter>() ?? go.AddComponent<Meter>();
        }
    }

    // owner only: with the setting on, a full charge puts the e-tank on the special
    // key as an override for as long as it's full; with it off, the equipment key
    // uses a full charge
    public class Trigger : MonoBehaviour {
        CharacterBody body;
        bool overridden;

        void Awake() => body = GetComponent<CharacterBody>();

        void FixedUpdate() {
            if (!body || !body.hasEffectiveAuthority || body.skillLocator == null) return;
            var meter = Meter.For(body);
            var special = Content.SkillDefs.TryGetValue("ETank", out var def) ? def : null;
            bool on = Plugin.ETankOnSpecial.Value && special != null;
            bool shouldFire = on && meter.Full;
            // Set or unset only when the state changes, so the override isn't re-applied every
            // tick.
            if (shouldFire != overridden) {
                if (shouldFire) body.skillLocator.special.SetSkillOverride(this, special, GenericSkill.SkillOverridePriority.Upgrade);
                else body.skillLocator.special.UnsetSkillOverride(this, special, GenericSkill.SkillOverridePriority.Upgrade);
                overridden = shouldFire;
            }
            if (!on && meter.Full && body.inputBank != null && body.inputBank.activateKeyItem.justPressed) {
                var machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
                // Not restarted while already in UseETank; Death priority interrupts any other
                // state.
                if (machine != null && !(machine.state is UseETank))
                    machine.SetInterruptState(new UseETank(), InterruptPriority.Death);
            }
        }

        void OnDestroy() {
            // Removes an override still in place when the component goes away.
            if (overridden && body && body.skillLocator
                && Content.SkillDefs.TryGetValue("ETank", out var def))
                body.skillLocator.special.UnsetSkillOverride(this, def, GenericSkill.SkillOverridePriority.Upgrade);
        }
    }
}

public class UseETank : BaseState {
    public override void OnEnter() {
        base.OnEnter();
        var row = ETank.Row;
        Util.PlaySound("Play_item_proc_crit_cooldown", gameObject);
        Util.PlaySound("Play_item_use_fruit", gameObject);
        DiveSound.Play("etank_voice", gameObject);
        LightPillar.Create(transform, row);
        // The flash is on the screen of the player whose body this is.
        if (Plugin.ScreenFlashOn.Value && characterBody.hasEffectiveAuthority) ScreenFlash.Create(row);
        // The buff and heal run on the server only; the sounds and the pillar play on every
        // client.
        if (NetworkServer.active) {
            characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, row.invincibleSeconds);
            healthComponent.HealFraction(row.healFraction, default);
        }
        // Horizontal movement stops and a fall is halted, while upward speed is kept.
        if (isAuthority && characterMotor != null)
            characterMotor.velocity = new Vector3(0f, Mathf.Max(characterMotor.velocity.y, 0f), 0f);
        // the meter is emptied on the owner, where it is kept
        if (characterBody.hasEffectiveAuthority)
            ETank.Meter.For(characterBody).fill = 0f;
    }

    public override void FixedUpdate() {
        base.FixedUpdate();
        // a short planted pause: horizontal speed bleeds off
        if (isAuthority && characterMotor != null) {
            var v = characterMotor.velocity;
            // Multiplied by 0.8 every fixed tick, so after 10 ticks about 0.11 of the speed is
            // left.
            v.x *= 0.8f;
            v.z *= 0.8f;
            characterMotor.velocity = v;
        }
        if (isAuthority && fixedAge >= ETank.Row.stateSeconds) outer.SetNextStateToMain();
    }

    public override void OnExit() {
        base.OnExit();
    }

    /// <summary>
    /// Nothing short of death interrupts it.
    /// </summary>
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}
