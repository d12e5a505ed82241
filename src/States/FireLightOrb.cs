/*
 * Fires one projectile, taken from the "orb" row, along the aim ray, then holds the state for the
 * row's interval scaled by attack speed before returning to main. Only the authority spawns the
 * projectile and ends the state. Sound and aim timer run on every copy.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

/// <summary>Fires a ball of light along the aim, on a cadence that scales with attack speed.</summary>
namespace CopyXSurvivor.States
{
    public class FireLightOrb : BaseSkillState
    {
        private float duration;

        private static Sheets.AttacksRow row => Atk.Get("orb");

        public override void OnEnter()
        {
            base.OnEnter();
            // Faster attack speed shortens the hold: an interval of 0.5 at attack speed 2 gives
            // 0.25 seconds.
            duration = row.interval / attackSpeedStat;
            characterBody.SetAimTimer(2f);

            // The sheet's sound stands in when the shot clip isn't available.
            if (DiveSound.Play("orb_shot", gameObject) == null)
                Util.PlaySound(row.sound, gameObject);
            if (isAuthority)
            {
                Ray aim = GetAimRay();
                // The shot spawns 1.5 units ahead along the aim, and its damage is the row's
                // coefficient times the body's damage stat.
                ProjectileManager.instance.FireProjectile(new FireProjectileInfo
                {
                    projectilePrefab = Content.Load<GameObject>(row.projectile),
                    position = aim.origin + aim.direction * 1.5f,
                    rotation = Util.QuaternionSafeLookRotation(aim.direction),
                    owner = gameObject,
                    damage = row.damageCoef * damageStat,
                    force = row.force,
                    crit = RollCrit(),
                    damageTypeOverride = DamageTypeCombo.GenericPrimary,
                });
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Only interrupts of at least Skill priority can cut the wait short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
