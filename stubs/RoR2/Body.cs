// Stand-in for Risk of Rain 2's bodies: CharacterBody (stats from base and level values, buffs with
// timers), CharacterMaster, HealthComponent (health, healing, damage and its notice), teams and
// layers, the input bank, the body's direction, its model (ModelLocator, CharacterModel,
// ChildLocator), hurt boxes and the death behaviour. Every body is this machine's own: the game
// runs locally as a hosted game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2, Lunar = 3, Void = 4, Count = 5 }

    public struct TeamMask
    {
        public byte a;
        public bool HasTeam(TeamIndex team) => team >= 0 && (a & 1 << (int)team) != 0;
        public void AddTeam(TeamIndex team) { if (team >= 0) a |= (byte)(1 << (int)team); }

        // Every team but the given one and the neutral team.
        public static TeamMask GetEnemyTeams(TeamIndex team)
        {
            var mask = new TeamMask();
            for (var t = TeamIndex.Player; t < TeamIndex.Count; t++) if (t != team) mask.AddTeam(t);
            return mask;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    // The game's physics layers; a value's mask is its bit.
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex defaultLayer = new LayerIndex { intVal = 0 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = world.mask | entityPrecise.mask;
        }
    }

    public class BuffDef : ScriptableObject
    {
        internal static BuffDef Make(string name)
        {
            var buff = CreateInstance<BuffDef>();
            buff.name = name;
            return buff;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            // Blocks all damage.
            public static readonly BuffDef HiddenInvincibility = BuffDef.Make("bdHiddenInvincibility");
        }
    }

    // A seat a body can ride in; nothing in the stand-in seats a body.
    public class VehicleSeat : MonoBehaviour
    {
        public void EjectPassenger(GameObject passenger) { }
    }

    public class CharacterBody : NetworkBehaviour
    {
        public string baseNameToken, subtitleNameToken;
        public BodyIndex bodyIndex = BodyIndex.None;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f;
        public float baseRegen = 1f, levelRegen = 0.2f;
        public float baseArmor;
        public float baseDamage = 12f, levelDamage = 2.4f;
        public float baseAttackSpeed = 1f;
        public float baseCrit = 1f;
        public float baseMoveSpeed = 7f;
        public float baseJumpPower = 15f;
        public float baseAcceleration = 80f;
        public int baseJumpCount = 1;
        public float level = 1f;

        public CharacterMaster master;
        public VehicleSeat currentVehicle;

        // The stats, worked out from the base and level values.
        public float maxHealth => baseMaxHealth + levelMaxHealth * (level - 1f);
        public float regen => baseRegen + levelRegen * (level - 1f);
        public float damage => baseDamage + levelDamage * (level - 1f);
        /// <summary>
        /// Attack speed, crit, move speed, jump power, acceleration and jump count ignore level
        /// here, and no stat takes items or buffs into account; the game's stat recalculation
        /// includes level terms for several of these, as well as items and buffs.
        /// </summary>
        public float attackSpeed => baseAttackSpeed;
        public float crit => baseCrit;
        public float moveSpeed => baseMoveSpeed;
        public float jumpPower => baseJumpPower;
        public float acceleration => baseAcceleration;
        public int maxJumpCount => baseJumpCount;

        // Every body in a local hosted game is this machine's to move.
        public bool hasEffectiveAuthority => true;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        // The body's origin is the middle of its capsule.
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition
        {
            get
            {
                var motor = characterMotor;
                float half = motor && motor.capsuleCollider ? motor.capsuleCollider.height * 0.5f : 0.9f;
                return transform.position + Vector3.down * half;
            }
        }

        public float aimTimer;
        readonly Dictionary<BuffDef, List<float>> timedBuffs = new Dictionary<BuffDef, List<float>>();

        // Keeps the body facing its aim for the given time.
        public void SetAimTimer(float duration) => aimTimer = Math.Max(aimTimer, duration);

        public void AddTimedBuff(BuffDef buff, float duration)
        {
            if (!buff) return;
            if (!timedBuffs.TryGetValue(buff, out var timers)) timedBuffs[buff] = timers = new List<float>();
            timers.Add(duration);
            Debug.Log("[buff] " + name + " gains " + buff.name + " for " + duration + " s");
        }

        public bool HasBuff(BuffDef buff) => buff && timedBuffs.TryGetValue(buff, out var timers) && timers.Count > 0;

        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Math.Max(0f, aimTimer - dt);
            foreach (var timers in timedBuffs.Values)
            {
                for (int i = 0; i < timers.Count; i++) timers[i] -= dt;
                timers.RemoveAll(t => t <= 0f);
            }
        }
    }

    // Spawns its body and keeps it.
    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        CharacterBody body;

        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab) return null;
            var go = Instantiate(bodyPrefab, position, rotation);
            body = go.GetComponent<CharacterBody>();
            body.master = this;
            if (body.teamComponent) body.teamComponent.teamIndex = teamIndex;
            return body;
        }
    }

    public struct ProcChainMask { }

    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        NonLethal = 1 << 0,
        IgniteOnHit = 1 << 7,
        Freeze2s = 1 << 8,
        Shock5s = 1 << 24,
    }

    public enum DamageSource
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8,
    }

    // A damage type with the skill slot it came from.
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;

        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo { damageSource = DamageSource.Primary };
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo { damageSource = DamageSource.Secondary };
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo { damageSource = DamageSource.Utility };

        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
        public override string ToString() => damageType + "/" + damageSource;
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
    }

    // What the client hears of damage dealt.
    public class DamageDealtMessage
    {
        public GameObject attacker, victim;
        public float damage;
        public bool crit;
        public Vector3 position;
        public DamageTypeCombo damageType;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageDealtMessage> onClientDamageNotified;

        internal static void ClientDamageNotified(DamageDealtMessage message) => onClientDamageNotified?.Invoke(message);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = -1f;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 100f;
        public bool alive => health > 0f;
        public float combinedHealthFraction => fullHealth > 0f ? Mathf.Clamp01(health / fullHealth) : 0f;

        void Awake()
        {
            if (health < 0f) health = fullHealth;
        }

        void FixedUpdate()
        {
            if (alive && body) health = Math.Min(fullHealth, health + body.regen * Time.fixedDeltaTime);
        }

        public float Heal(float amount, ProcChainMask procChainMask)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Math.Min(fullHealth, health + amount);
            Debug.Log("[heal] " + name + " heals " + (health - before).ToString("0.#"));
            return health - before;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        // Invincibility blocks the damage; NonLethal damage leaves at least 1. The attacker's client
        // hears of it.
        public void TakeDamage(DamageInfo info)
        {
            if (!alive || info == null) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility))
            {
                Debug.Log("[damage] " + name + " is invincible");
                return;
            }
            // The victim's armor plays no part here, while the game scales incoming damage by
            // armor. Crit doubles the damage, and NonLethal then holds health at no less than 1.
            float dealt = info.damage * (info.crit ? 2f : 1f);
            health -= dealt;
            if ((info.damageType.damageType & DamageType.NonLethal) != 0) health = Math.Max(1f, health);
            string by = info.attacker ? info.attacker.name : "the world";
            Debug.Log("[damage] " + name + " takes " + dealt.ToString("0.#") + " from " + by + " (" + info.damageType + "), " + Math.Max(0f, health).ToString("0.#") + " left");
            GlobalEventManager.ClientDamageNotified(new DamageDealtMessage
            {
                attacker = info.attacker, victim = gameObject, damage = dealt, crit = info.crit,
                position = info.position, damageType = info.damageType,
            });
            if (!alive)
            {
                Debug.Log("[death] " + name + " dies");
                var death = GetComponent<CharacterDeathBehavior>();
                if (death) death.OnDeath();
            }
        }
    }

    // On death every listed machine goes idle and the body's own machine plays its death.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        internal void OnDeath()
        {
            foreach (var machine in idleStateMachine.Where(m => m)) machine.SetNextState(new EntityStates.Idle());
            // The death machine is set to Idle, so nothing plays a death here; the game sets it to
            // the body's configured death state.
            if (deathStateMachine) deathStateMachine.SetNextState(new EntityStates.Idle());
        }
    }

    // A collider on the entityPrecise layer that takes hits for its health component.
    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent
            ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }

    // The body's turning: it turns toward its move vector at its turn speed.
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public float turnSpeed = 720f;

        public Vector3 forward
        {
            get => transform.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(value.normalized);
            }
        }

        void FixedUpdate()
        {
            var target = new Vector3(moveVector.x, 0f, moveVector.z);
            if (target.sqrMagnitude < 1e-4f) return;
            var now = forward;
            float angle = Vector3.Angle(new Vector3(now.x, 0f, now.z), target);
            float step = turnSpeed * Time.fixedDeltaTime;
            // Turns the short way round about the up axis.
            float sign = Vector3.Cross(now, target).y < 0f ? -1f : 1f;
            forward = angle <= step ? target : Quaternion.AngleAxis(sign * step, Vector3.up) * now;
        }
    }

    // The player's buttons and aim for a body, set by whoever plays it.
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4, jump, activateKeyItem;

        /// <summary>
        /// Fixed at half a metre above the body's origin here; the game takes the aim origin from
        /// the body's aim origin transform.
        /// </summary>
        public Vector3 aimOrigin => transform.position + Vector3.up * 0.5f;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);

        void OnEnable() => StartCoroutine(EndOfFixedStep());

        // After each fixed step this step's buttons become the previous ones, so a press is
        // "just pressed" for one step.
        IEnumerator EndOfFixedStep()
        {
            while (true)
            {
                yield return new WaitForFixedUpdate();
                foreach (var field in buttons) field.SetValue(this, Pushed((ButtonState)field.GetValue(this)));
            }
        }

        static readonly System.Reflection.FieldInfo[] buttons = typeof(InputBankTest).GetFields().Where(f => f.FieldType == typeof(ButtonState)).ToArray();

        static ButtonState Pushed(ButtonState button)
        {
            button.PushState(button.down);
            return button;
        }
    }

    // The body's model below it.
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
    }

    // Puts the survivor's default skin on the model.
    public class ModelSkinController : MonoBehaviour
    {
    }

    // Named points on the model, such as the muzzles.
    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }
}
