/*
 * Picks targets once on entry, then drops a beam on each one in turn. On the authority, a
 * BullseyeSearch looks for enemies within 70 units and 50 degrees of the aim, ignoring line of
 * sight, and keeps at most six. FixedUpdate strikes them one by one, each row.interval apart. Each
 * strike plays the row's sound, spawns its effect scaled to the radius, and fires a BlastAttack
 * with no falloff. If there is no target and the aim ray meets the world within 70 units, a single
 * strike lands there at once. If it meets nothing, no beam falls at all.
 */
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

/// <summary>Picks up to six enemies ahead and drops a light beam on each in turn, one per interval. With no target,
/// a single beam falls where the aim meets the ground.</summary>
namespace CopyXSurvivor.States
{
    public class LightRain : BaseSkillState
    {
        /// <summary>
        /// Starts empty so that Length is valid before any search and on copies that never search.
        /// </summary>
        private HurtBox[] targets = new HurtBox[0];
        /// <summary>
        /// Index of the next target to strike, which is also the count already used.
        /// </summary>
        private int fired;
        private float stopwatch;

        private static Sheets.AttacksRow row => Atk.Get("beam");

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(2f);
            DiveSound.Play("rain_voice", gameObject);
            DiveSound.Play("rain_sound", gameObject);
            if (isAuthority)
            {
                Ray look = GetAimRay();
                var search = new BullseyeSearch
                {
                    teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                    filterByLoS = false,
                    searchOrigin = look.origin,
                    searchDirection = look.direction,
                    maxDistanceFilter = 70f,
                    maxAngleFilter = 50f,
                    sortMode = BullseyeSearch.SortMode.Angle,
                };
                search.RefreshCandidates();
                search.FilterOutGameObject(gameObject);
                // Sorting by angle means these six are the ones nearest the centre of the aim.
                targets = search.GetResults().Take(6).ToArray();
                if (targets.Length == 0 && Physics.Raycast(look, out RaycastHit ground, 70f, LayerIndex.world.mask))
                    Strike(ground.point);
            }
        }

        private void Strike(Vector3 at)
        {
            Util.PlaySound(row.sound, gameObject);
            EffectManager.SpawnEffect(Content.Fx(row.effect),
                new EffectData { origin = at, scale = row.radius }, true);
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = at,
                radius = row.radius,
                baseDamage = row.damageCoef * damageStat,
                baseForce = row.force,
                crit = RollCrit(),
                procCoefficient = row.procCoef,
                // No falloff: the whole beam deals its full damage.
                falloffModel = BlastAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSecondary,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
                return;
            stopwatch += Time.fixedDeltaTime;
            // Target k is due once the stopwatch reaches k times the interval, so the first fires
            // on the first tick. With an interval of 0.2, six targets fall at about 0, 0.2, 0.4,
            // 0.6, 0.8 and 1.0 seconds. The while loop lets several fire on one tick when the
            // interval is shorter than a step.
            while (fired < targets.Length && stopwatch >= fired * row.interval)
            {
                HurtBox hb = targets[fired++];
                // A target destroyed since the search is skipped but still counted, so the
                // schedule moves on.
                if (hb)
                    Strike(hb.transform.position);
            }
            // Even when every strike has fired at once, the state lasts at least 0.35 seconds.
            if (fired >= targets.Length && fixedAge >= 0.35f)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
