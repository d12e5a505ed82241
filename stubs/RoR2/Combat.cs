// Stand-in for Risk of Rain 2's combat: blast attacks, bullets, the bullseye search, friendly fire,
// effects and game sounds (RoR2), and projectiles (RoR2.Projectile). A projectile flies straight
// and hits the first enemy hurt box or wall it meets. What the game would draw or play (effects,
// sounds, muzzle flashes, tracers) writes one log line instead.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2
{
    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            Debug.Log("[sound] " + soundString + (gameObject ? " on " + gameObject.name : ""));
            // Every call returns 1 here; the game returns the sound engine's playing ID for that
            // sound.
            return 1u;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        // True with the given chance in percent.
        public static bool CheckRoll(float percentChance) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public static class EffectManager
    {
        static void Show(GameObject prefab, string how, Vector3 at) =>
            Debug.Log("[effect] " + (prefab ? prefab.name : "none") + " " + how + " at " + at);

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Show(effectPrefab, "x" + effectData.scale, effectData.origin);

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            Show(effectPrefab, "", position);

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) =>
            Show(effectPrefab, "impact", hitPos);

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) =>
            Show(effectPrefab, "muzzle " + muzzleName + " of " + (obj ? obj.name : "nothing"), obj ? obj.transform.position : Vector3.zero);
    }

    public static class FriendlyFireManager
    {
        // Friendly fire is off: a hit on one's own team does not proceed.
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam)
        {
            var team = victim && victim.body && victim.body.teamComponent ? victim.body.teamComponent.teamIndex : TeamIndex.None;
            return team == TeamIndex.None || team != attackerTeam;
        }
    }

    public enum AttackerFiltering { Default, NeverHitSelf }

    static class Hits
    {
        // The living health components behind the hurt boxes among these colliders, each once.
        internal static IEnumerable<(HealthComponent health, HurtBox box)> Victims(IEnumerable<Collider> colliders) =>
            colliders.Select(c => c.GetComponent<HurtBox>()).Where(h => h && h.healthComponent && h.healthComponent.alive)
                .GroupBy(h => h.healthComponent).Select(g => (g.Key, g.First()));

        internal static void Deal(HealthComponent victim, float damage, bool crit, GameObject attacker, GameObject inflictor, Vector3 at, Vector3 force, float proc, DamageTypeCombo type) =>
            victim.TakeDamage(new DamageInfo
            {
                damage = damage, crit = crit, attacker = attacker, inflictor = inflictor, position = at,
                force = force, procCoefficient = proc, damageType = type,
            });
    }

    // Damages other teams' hurt boxes within its radius.
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct Result { }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageTypeCombo damageType;
        public AttackerFiltering attackerFiltering;

        public Result Fire()
        {
            int hits = 0;
            var attackerHealth = attacker ? attacker.GetComponent<HealthComponent>() : null;
            foreach (var (victim, box) in Hits.Victims(Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide)))
            {
                if (victim == attackerHealth && attackerFiltering == AttackerFiltering.NeverHitSelf) continue;
                if (!FriendlyFireManager.ShouldDirectHitProceed(victim, teamIndex)) continue;
                float falloff = falloffModel == FalloffModel.None ? 1f
                    : Mathf.Clamp01(1f - Vector3.Distance(position, box.transform.position) / Math.Max(radius, 1e-3f)) * 0.75f + 0.25f;
                Vector3 away = (box.transform.position - position).normalized;
                Hits.Deal(victim, baseDamage * falloff, crit, attacker, inflictor, box.transform.position, away * baseForce + bonusForce, procCoefficient, damageType);
                hits++;
            }
            Debug.Log("[blast] r " + radius + " at " + position + " hits " + hits);
            return new Result();
        }
    }

    // A hitscan shot along the aim; the first hurt box or wall stops it.
    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float damage, force, procCoefficient = 1f, radius, maxDistance = 200f;
        public bool isCrit, smartCollision;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel;
        public string muzzleName;
        public LayerMask hitMask;

        public void Fire()
        {
            EffectManager.SimpleMuzzleFlash(tracerEffectPrefab, weapon, muzzleName, false);
            var team = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
            var ownHealth = owner ? owner.GetComponent<HealthComponent>() : null;
            Vector3 dir = aimVector.normalized;
            // The nearest enemy hurt box along the line, unless a wall comes first.
            float wall = Physics.Raycast(origin, dir, out RaycastHit wallHit, maxDistance, LayerIndex.world.mask) ? wallHit.distance : maxDistance;
            var victims = Hits.Victims(Physics.OverlapSphere(origin + dir * (wall * 0.5f), wall * 0.5f + radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
                .Where(v => v.health != ownHealth && FriendlyFireManager.ShouldDirectHitProceed(v.health, team))
                .Where(v => Vector3.Cross(dir, v.box.transform.position - origin).magnitude <= radius + 0.5f && Vector3.Dot(dir, v.box.transform.position - origin) > 0f)
                .OrderBy(v => Vector3.Dot(dir, v.box.transform.position - origin)).ToList();
            if (victims.Count == 0)
            {
                Debug.Log("[bullet] misses");
                return;
            }
            var (victim, box) = victims[0];
            EffectManager.SimpleImpactEffect(hitEffectPrefab, box.transform.position, -dir, false);
            // falloffModel, hitMask and smartCollision are never read here, so a bullet deals the
            // same damage at any range; the game's DefaultBullet falloff lowers damage beyond a
            // certain distance.
            Hits.Deal(victim, damage, isCrit, owner, weapon, box.transform.position, dir * force, procCoefficient, damageType);
        }
    }

    // Finds hurt boxes by team, distance and angle from a search ray, and sorts them.
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle }

        public TeamMask teamMaskFilter;
        public bool filterByLoS = true;
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            Vector3 dir = searchDirection.normalized;
            candidates = UnityEngine.Object.FindObjectsOfType<HurtBox>()
                .Where(h => h.isActiveAndEnabled && h.healthComponent && h.healthComponent.alive && teamMaskFilter.HasTeam(h.teamIndex))
                .GroupBy(h => h.healthComponent).Select(g => g.First())
                .Where(h =>
                {
                    Vector3 to = h.transform.position - searchOrigin;
                    float angle = Vector3.Angle(dir, to);
                    return to.magnitude <= maxDistanceFilter && angle <= maxAngleFilter
                        && (!filterByLoS || !Physics.Raycast(searchOrigin, to, out _, to.magnitude, LayerIndex.world.mask));
                }).ToList();
            if (sortMode == SortMode.Distance) candidates = candidates.OrderBy(h => (h.transform.position - searchOrigin).sqrMagnitude).ToList();
            else if (sortMode == SortMode.Angle) candidates = candidates.OrderBy(h => Vector3.Angle(dir, h.transform.position - searchOrigin)).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) =>
            candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates;
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        // Spawns the prefab, owned and aimed, with the shot's damage.
        public void FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab)
            {
                Debug.LogError("[projectile] FireProjectile without a prefab");
                return;
            }
            var go = UnityEngine.Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = go.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            var damage = go.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            Debug.Log("[projectile] " + go.name + " fired by " + (info.owner ? info.owner.name : "nothing") + " for " + info.damage.ToString("0.##")
                + " damage, scale " + go.transform.localScale.x.ToString("0.##") + (controller && controller.ghostPrefab ? ", ghost " + controller.ghostPrefab.name : ""));
        }
    }

    // The projectile's owner and look; it hits the first enemy hurt box or wall it touches.
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public AssetReferenceT<GameObject> ghostPrefabAddress;
        public string startSound;
        public GameObject owner;
        public float radius = 0.3f;
        bool hit;
        Vector3? last;

        void FixedUpdate()
        {
            if (hit) return;
            float r = radius * transform.lossyScale.x;
            var ownerHealth = owner ? owner.GetComponent<HealthComponent>() : null;
            var team = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
            int mask = LayerIndex.entityPrecise.mask | LayerIndex.world.mask;
            // What it passed on the way from where the last step left it, nearest first, then what it touches
            // here: a fast shot doesn't step over a body.
            var from = last ?? transform.position;
            var path = transform.position - from;
            last = transform.position;
            var touched = Physics.SphereCastAll(from, r, path, path.magnitude, mask, QueryTriggerInteraction.Collide)
                .Select(h => (h.collider, at: from + path.normalized * h.distance))
                .Concat(Physics.OverlapSphere(transform.position, r, mask, QueryTriggerInteraction.Collide).Select(c => (c, at: transform.position)));
            foreach (var (c, at) in touched)
            {
                var victim = Hits.Victims([c]).FirstOrDefault(v => v.health != ownerHealth && FriendlyFireManager.ShouldDirectHitProceed(v.health, team)).health;
                if (!victim && c.gameObject.layer != LayerIndex.world.intVal) continue;
                hit = true;
                transform.position = at;
                Impact(victim);
                Destroy(gameObject);
                return;
            }
        }

        void Impact(HealthComponent victim)
        {
            var damage = GetComponent<ProjectileDamage>();
            if (!damage) return;
            var explosions = GetComponents<ProjectileExplosion>();
            // Each blast gets the projectile's full damage and its default Linear falloff; the
            // game's ProjectileExplosion also has a damage coefficient, a proc coefficient and a
            // falloff model, which this stub lacks.
            foreach (var explosion in explosions)
                new BlastAttack
                {
                    attacker = owner, inflictor = gameObject, position = transform.position, radius = explosion.blastRadius,
                    baseDamage = damage.damage, baseForce = damage.force, crit = damage.crit, damageType = damage.damageType,
                    teamIndex = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                }.Fire();
            if (explosions.Length > 0 || !victim) return;
            var impact = GetComponent<ProjectileSingleTargetImpact>();
            if (impact) EffectManager.SimpleImpactEffect(impact.impactEffect, transform.position, -transform.forward, false);
            Hits.Deal(victim, damage.damage, damage.crit, owner, gameObject, transform.position, transform.forward * damage.force, 1f, damage.damageType);
        }
    }

    // Flies straight ahead at its speed until its lifetime ends.
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 60f, lifetime = 5f;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) { Destroy(gameObject); return; }
            transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSingleTargetImpact : MonoBehaviour
    {
        public GameObject impactEffect;
    }

    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius = 1f;
    }
}
