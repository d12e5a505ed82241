using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;

/// <summary>A dash that slides along the ground or flies straight through the air, cutting through whatever is in
/// the path. A row may let the dash reset the utility cooldown when it meets a wall. <see cref="Surge"/> draws the
/// line behind it.</summary>
namespace CopyXSurvivor.States
{
    /// <summary>
    /// Only the authority picks sliding and the direction; other peers get sliding through
    /// serialization and take the facing as the direction.
    /// </summary>
    public class HunterDash : BaseSkillState
    {
        /// <summary>Whether the dash started on the ground.</summary>
        public bool sliding;

        private Sheets.DashRow row;
        private Vector3 dir;
        private Surge surge;
        private bool refreshed;
        private float nextDust;

        /// <summary>
        /// Each health component is struck at most once per dash, however many of its hurt boxes
        /// overlap or however many ticks it stays inside the sphere.
        /// </summary>
        private readonly HashSet<HealthComponent> struck = new HashSet<HealthComponent>();

        private static Sheets.AttacksRow hit => Atk.Get("dash");

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority)
            {
                sliding = characterMotor && characterMotor.isGrounded;
                // Move input wins only when it is longer than 0.1 (squared length above 0.01);
                // otherwise the dash goes where the body faces.
                dir = inputBank && inputBank.moveVector.sqrMagnitude > 0.01f
                    ? inputBank.moveVector
                    : characterDirection.forward;
                // Flattened before normalizing, so the dash stays level at unit length whatever
                // the slope of the input.
                dir.y = 0f;
                dir.Normalize();
                if (characterDirection)
                    characterDirection.forward = dir;
            }
            else
                dir = characterDirection ? characterDirection.forward : transform.forward;

            // Runs on every peer, so each one has the row that sets the trail, duration and
            // motion.
            row = Array.Find(Sheets.Dash, r => r.id == (sliding ? "slide" : "air"));

            // Commando's shift stands in when the dash sound isn't available.
            if (DiveSound.Play("dash_sound", gameObject) == null)
                Util.PlaySound("Play_commando_shift", gameObject);
            Util.PlaySound("Play_loader_m2_launch", gameObject);
            DiveSound.Play("dash_voice", gameObject);

            // The trail is destroyed in OnExit, so it lives only as long as this state.
            surge = Surge.Create(transform, row, dir, sliding ? 0.6f : 1.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Runs on every peer, so the trail follows the facing, which the authority has turned
            // to the dash direction.
            if (surge)
                surge.direction = characterDirection ? characterDirection.forward : dir;
            if (sliding && fixedAge >= nextDust)
            {
                // A puff about every 0.07 s, roughly 14 per second, only while sliding. nextDust
                // starts at 0, so the first puff comes on the first tick.
                nextDust = fixedAge + 0.07f;
                GameObject dust = Content.Fx("RoR2/Base/Common/VFX/CharacterLandImpact.prefab");
                if (dust)
                    EffectManager.SpawnEffect(dust,
                        new EffectData { origin = transform.position - (characterDirection ? characterDirection.forward : dir) * 0.4f, scale = 0.6f },
                        false);
            }

            // Movement, hits, the wall reset and the end of the dash happen only on the authority.
            // Other peers only draw.
            if (!isAuthority)
                return;

            if (characterMotor)
            {
                if (row.followGround)
                {
                    characterMotor.moveDirection = Vector3.zero;
                    // rootMotion adds this tick's displacement: at move speed 7, row speed 3 and a
                    // 0.02 s step, that is 7 * 3 * 0.02 = 0.42 units per tick.
                    characterMotor.rootMotion += dir * moveSpeedStat * row.speed * Time.fixedDeltaTime;
                    // Stickiness: keep the body on the ground against downhill slopes and the odd micro-step; never
                    // let a slide launch upward.
                    characterMotor.velocity = new Vector3(0f, Mathf.Min(characterMotor.velocity.y, 0f), 0f);
                }
                else
                    characterMotor.velocity = dir * moveSpeedStat * row.speed; // an air dash is the line: no drop
            }

            // Hits run before the wall check, so a foe pinned against the wall is still struck on
            // the tick that ends the dash.
            HitWhatsInThePath();

            // Dash into a wall: reset the utility once and end the dash.
            if (row.wallRefresh && !refreshed && HitWall())
            {
                // The state leaves right after, so the reset happens once per dash. The return
                // skips the duration check on that tick.
                refreshed = true;
                skillLocator.utility.Reset();
                Util.PlaySound("Play_item_proc_crit_cooldown", gameObject);
                outer.SetNextStateToMain();
                return;
            }

            if (fixedAge >= row.duration)
                outer.SetNextStateToMain();
        }

        /// <summary>Probes for a wall just ahead at three heights; only steep surfaces facing the dash count.</summary>
        private bool HitWall()
        {
            // Falls back to a 0.5 radius when there is no capsule.
            float r = characterMotor && characterMotor.capsuleCollider ? characterMotor.capsuleCollider.radius : 0.5f;
            Vector3 origin = characterBody.corePosition;
            int mask = LayerIndex.world.mask | LayerIndex.defaultLayer.mask;
            // Three heights around the core (0.4 below, level, 0.5 above). A normal with |y| under
            // 0.6 means a surface steeper than about 53 degrees. A dot below -0.3 means it faces
            // back at the dash within about 72 degrees.
            foreach (float lift in new[] { -0.4f, 0f, 0.5f })
                if (Physics.SphereCast(origin + Vector3.up * lift, r * 0.7f, dir, out RaycastHit h,
                        r * 0.3f + row.wallCheckReach, mask, QueryTriggerInteraction.Ignore)
                    && Mathf.Abs(h.normal.y) < 0.6f && Vector3.Dot(h.normal, dir) < -0.3f)
                    return true;
            return false;
        }

        /// <summary>Anything in the dash line, hurt once: a broad sphere ahead catches it without capsule sweeps.
        /// The bump keeps the blade a shade ahead of the body so what's struck is what's visibly hit.</summary>
        private void HitWhatsInThePath()
        {
            Vector3 strikeAt = characterBody.corePosition + dir * 0.6f;
            TeamIndex team = GetTeam();
            foreach (Collider col in Physics.OverlapSphere(strikeAt, hit.radius, LayerIndex.entityPrecise.mask,
                         QueryTriggerInteraction.Collide))
            {
                HurtBox hb = col.GetComponent<HurtBox>();
                HealthComponent hc = hb ? hb.healthComponent : null;
                // Skips colliders without a health component, the dasher itself, and anything the
                // friendly-fire rules spare. struck.Add comes last, so only a target that is
                // actually hit gets recorded.
                if (!hc || hc == healthComponent || !FriendlyFireManager.ShouldDirectHitProceed(hc, team) ||
                    !struck.Add(hc))
                    continue;
                Vector3 at = hb.transform.position;
                EffectManager.SimpleImpactEffect(Content.Fx(hit.effect), at, -dir, true);
                Util.PlaySound(hit.sound, gameObject);
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = team,
                    position = at,
                    // Only this hurt box: a wider blast would reach a neighbour past the struck-once set.
                    radius = 0.05f,
                    baseDamage = hit.damageCoef * damageStat,
                    baseForce = hit.force,
                    bonusForce = dir * (hit.force * 0.5f),
                    crit = RollCrit(),
                    procCoefficient = hit.procCoef,
                    // No falloff: the blast radius is already a small disc, double-dipping the distance cut would
                    // strip the advertised damage from everything the line actually reaches.
                    falloffModel = BlastAttack.FalloffModel.None,
                    damageType = DamageTypeCombo.GenericUtility,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                }.Fire();
            }
        }

        public override void OnExit()
        {
            if (surge)
                UnityEngine.Object.Destroy(surge.gameObject);
            // The move ends soft: the slide shouldn't leave the body skating on the line past the last frame.
            if (isAuthority && characterMotor)
                characterMotor.velocity *= 0.35f;
            base.OnExit();
        }

        /// <summary>
        /// Only sliding is sent. The receiving side rebuilds the row from it and the direction from
        /// the facing.
        /// </summary>
        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(sliding);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader)
        {
            base.OnDeserialize(reader);
            sliding = reader.ReadBoolean();
        }

        /// <summary>
        /// Only death interrupts the dash.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}
