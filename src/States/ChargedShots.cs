/*
 * Runs the survivor's two buster skills as entity states: a held primary that fires a shot each
 * interval until the key is released, and a charge state that grows an orb and, on release, passes
 * its charge fraction to a one-shot fire state. Attack values come from sheet rows looked up by id
 * through Atk, and every duration is divided by attack speed. Sounds and effects play on every
 * peer, while only the authority spawns projectiles and decides state changes. The element fired
 * rotates through a counter kept on a component of the body, so the rotation carries over from one
 * charge to the next.
 */
using System;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace CopyXSurvivor.States
{
    internal static class Atk
    {
        /// <summary>
        /// Returns the first attack row whose id matches; Enumerable.First throws when none does,
        /// so every id used here must exist in the sheet.
        /// </summary>
        public static Sheets.AttacksRow Get(string id)
        {
            return Sheets.Attacks.First(a => a.id == id);
        }
    }

    // Steady stream of buster shots while the key is held. Falls back to a hitscan bullet when
    // the shot prefab is missing.
    public class FireBuster : global::EntityStates.BaseSkillState
    {
        private float stopwatch;
        private float interval;

        /// <summary>
        /// Looked up again on each access, so the row is read afresh whenever the state needs a
        /// value.
        /// </summary>
        private static Sheets.AttacksRow row => Atk.Get("buster");

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: a row interval of 0.3 at attack speed 1.5 gives 0.2 seconds between shots.
            // The first shot fires at once on entry.
            interval = row.interval / attackSpeedStat;
            Fire();
        }

        private void Fire()
        {
            characterBody.SetAimTimer(2f);
            // When no DiveSound clip is loaded, the game's own sound named in the row plays
            // instead.
            if (DiveSound.Loaded == 0) Util.PlaySound(row.sound, gameObject);
            else DiveSound.Play("buster_shot", gameObject);
            // Sound and aim timer run on every peer; only the authority creates the hit.
            if (!isAuthority) return;
            Ray aim = GetAimRay();
            AddRecoil(-0.3f, -0.6f, -0.2f, 0.2f);
            // The projectile path returns early, so the bullet below runs only when no prefab is
            // set.
            if (BusterShot.Prefab != null)
            {
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = BusterShot.Prefab,
                    position = aim.origin + aim.direction * 0.6f,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = row.damageCoef * damageStat,
                    force = row.force,
                    crit = RollCrit(),
                    damageTypeOverride = DamageTypeCombo.GenericPrimary
                });
                return;
            }
            new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aim.origin,
                aimVector = aim.direction,
                damage = row.damageCoef * damageStat,
                force = row.force,
                isCrit = RollCrit(),
                procCoefficient = row.procCoef,
                radius = row.radius,
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                tracerEffectPrefab = Content.Fx("RoR2/Base/Commando/TracerCommandoDefault.prefab"),
                hitEffectPrefab = Content.Fx(row.effect),
                muzzleName = "MuzzleRight",
                maxDistance = 200f,
                smartCollision = true,
                hitMask = LayerIndex.CommonMasks.bullet
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= interval)
            {
                // The key is read only when a shot is due, so a release ends the stream at the
                // next interval rather than at once. Only the authority reads it; other peers keep
                // the rhythm to hear each shot.
                if (isAuthority && !IsKeyDownAuthority())
                {
                    outer.SetNextStateToMain();
                    return;
                }
                // Subtracting rather than zeroing keeps the overshoot, so shots stay on the
                // interval grid; the interval is then recomputed so attack speed changes take
                // effect from the next shot.
                stopwatch -= interval;
                interval = row.interval / attackSpeedStat;
                Fire();
            }
        }

        public override global::EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => global::EntityStates.InterruptPriority.Skill;
    }

    // Grows a charge orb on the buster bone while the key is held and fires the element shot on
    // release. Each charge level reached plays a cue.
    public class ChargeElemental : global::EntityStates.BaseSkillState
    {
        private float chargeTime;
        public float charge;
        private ChargeOrb orb;
        private int level;
        private DiveSound.Handle chargeLoop;

        public override void OnEnter()
        {
            base.OnEnter();
            // charge reaches 1 after maxSeconds divided by attack speed.
            chargeTime = ChargedShots.Row.maxSeconds / attackSpeedStat;
            if (DiveSound.Loaded == 0) Util.PlaySound("Play_mage_m2_charge", gameObject);
            chargeLoop = DiveSound.Play("charge_loop", gameObject, true);
            Transform model = GetModelTransform();
            CopyXVisual visual = model ? model.GetComponentInChildren<CopyXVisual>() : null;
            Transform bone = null;
            // The search includes inactive children; without the bone it falls back to the
            // MuzzleRight child, then to the state's own transform.
            if (visual)
                bone = visual.transform.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == "BusterBone_0");
            if (bone == null) bone = FindModelChild("MuzzleRight") ?? transform;
            orb = ChargeOrb.Create(bone, visual ? visual.NextElementColor : Color.yellow);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            charge = Mathf.Clamp01(fixedAge / chargeTime);
            if (orb) orb.charge01 = charge;
            // Counts the thresholds already passed, each scaled by attack speed. Example:
            // thresholds 0.5, 1 and 1.5 at attack speed 2 with fixedAge 0.6 give reached 2.
            int reached = 0;
            foreach (float seconds in ChargedShots.Levels)
            {
                if (fixedAge >= seconds / attackSpeedStat) reached++;
            }
            // level only rises, so each level's cue and orb change happen once per charge.
            if (reached > level)
            {
                level = reached;
                if (orb) orb.SetLevel(reached);
                bool max = reached >= ChargedShots.Levels.Length;
                // Below max the first operand is true, so DiveSound is not tried and the lightning
                // cue plays; at max the game cue plays only when DiveSound returns null.
                if (!max || DiveSound.Play("charge_max", gameObject) == null)
                    Util.PlaySound(max ? "Play_item_proc_crit_cooldown" : "Play_mage_m1_cast_lightning", gameObject);
            }
            characterBody.SetAimTimer(2f);
            // The current charge fraction is handed to the fire state, whose serialization carries
            // it to other peers.
            if (isAuthority && !IsKeyDownAuthority()) outer.SetNextState(new FireElemental { charge = charge });
        }

        public override void OnExit()
        {
            // Runs on any exit, including interruption, so the orb and the loop end with the
            // charge.
            if (orb) UnityEngine.Object.Destroy(orb.gameObject);
            chargeLoop?.Stop();
            base.OnExit();
        }

        public override global::EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => global::EntityStates.InterruptPriority.PrioritySkill;
    }

    // Fires one projectile, cycling fire, ice and thunder from one shot to the next.
    public class FireElemental : global::EntityStates.BaseSkillState
    {
        public float charge;
        internal static readonly string[] Elements = { "charge_fire", "charge_ice", "charge_thunder" };
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // The tracker lives on the body and is added on first use, so the counter persists
            // across states.
            var tracker = characterBody.GetComponent<ElementTracker>()
                ?? characterBody.gameObject.AddComponent<ElementTracker>();
            // Example: next 4 gives 4 % 3 = 1, the ice row.
            Sheets.AttacksRow row = Atk.Get(Elements[tracker.next % Elements.Length]);
            tracker.next++;
            duration = row.interval / attackSpeedStat;
            if (DiveSound.Play(row.id, gameObject, allowInterrupt: false) == null)
                Util.PlaySound(row.sound, gameObject);
            DiveSound.Play("charge_voice", gameObject, allowInterrupt: false);
            EffectManager.SimpleMuzzleFlash(Content.Fx(row.effect), gameObject, "MuzzleRight", false);
            if (isAuthority)
            {
                Ray aim = GetAimRay();
                float coef = ChargedShots.Coefficient(charge);
                // The sheet stores the damage type by name; Enum.Parse throws if the name matches
                // no DamageType member.
                var type = (DamageTypeCombo)(DamageType)Enum.Parse(typeof(DamageType), row.damageType);
                type.damageSource = DamageSource.Secondary;
                // The prefab comes from ChargedShots for this element and charge; when that
                // returns null, the row's own projectile is loaded.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = ChargedShots.Projectile(row.id, charge) ?? Content.Load<GameObject>(row.projectile),
                    position = aim.origin,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = coef * damageStat,
                    force = row.force,
                    crit = RollCrit(),
                    damageTypeOverride = type
                });
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Written after the base data and read back in the same order, which is how remote
            // copies of the state get the charge.
            writer.Write(charge);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            charge = reader.ReadSingle();
        }

        public override global::EntityStates.InterruptPriority GetMinimumInterruptPriority()
            => global::EntityStates.InterruptPriority.Skill;
    }

    public class ElementTracker : MonoBehaviour
    {
        /// <summary>
        /// Only ever incremented; the modulo in FireElemental keeps the index in range.
        /// </summary>
        public int next;
    }
}
