// Stand-in for Risk of Rain 2's entity states: state machines (RoR2.EntityStateMachine) with next,
// main and interrupt states, the states' base classes (EntityStates.EntityState, BaseState,
// BaseSkillState), Idle, and the Body machine's main state (GenericCharacterMain), which turns the
// input bank's move, jump and skill buttons into movement and skill use.
using System;
using System.Linq;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public bool isAuthority => characterBody ? characterBody.hasEffectiveAuthority : NetworkServer.active;
        public RoR2.CharacterBody characterBody => outer.GetComponent<RoR2.CharacterBody>();
        public RoR2.CharacterMotor characterMotor => outer.GetComponent<RoR2.CharacterMotor>();
        public RoR2.CharacterDirection characterDirection => outer.GetComponent<RoR2.CharacterDirection>();
        public RoR2.InputBankTest inputBank => outer.GetComponent<RoR2.InputBankTest>();
        public RoR2.HealthComponent healthComponent => outer.GetComponent<RoR2.HealthComponent>();
        public RoR2.SkillLocator skillLocator => outer.GetComponent<RoR2.SkillLocator>();
        public RoR2.ModelLocator modelLocator => outer.GetComponent<RoR2.ModelLocator>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;

        protected Transform FindModelChild(string childName)
        {
            var model = GetModelTransform();
            var locator = model ? model.GetComponent<RoR2.ChildLocator>() : null;
            return locator ? locator.FindChild(childName) : null;
        }

        protected RoR2.TeamIndex GetTeam()
        {
            var body = characterBody;
            return body && body.teamComponent ? body.teamComponent.teamIndex : RoR2.TeamIndex.None;
        }

        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
    }

    public class Idle : EntityState
    {
    }

    // A state with the body's stats as they were when it began.
    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;

        public override void OnEnter()
        {
            base.OnEnter();
            var body = characterBody;
            if (!body) return;
            attackSpeedStat = body.attackSpeed;
            damageStat = body.damage;
            critStat = body.crit;
            moveSpeedStat = body.moveSpeed;
        }

        protected bool RollCrit() => RoR2.Util.CheckRoll(critStat);

        // The camera's kick; the stand-in has no camera shake.
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    // A state begun by a skill: it knows the skill and reads that skill's button.
    public class BaseSkillState : BaseState
    {
        public RoR2.GenericSkill activatorSkillSlot;

        protected bool IsKeyDownAuthority()
        {
            var bank = inputBank;
            var skills = skillLocator;
            if (!bank || !skills || !activatorSkillSlot) return false;
            switch (skills.FindSkillSlot(activatorSkillSlot))
            {
                case RoR2.SkillSlot.Primary: return bank.skill1.down;
                case RoR2.SkillSlot.Secondary: return bank.skill2.down;
                case RoR2.SkillSlot.Utility: return bank.skill3.down;
                case RoR2.SkillSlot.Special: return bank.skill4.down;
                default: return false;
            }
        }
    }

    // The Body machine's main state: walking, jumping, and the skill buttons.
    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// This stub never reads the sprint button and never sets sprinting, unlike the game's main
        /// state, which turns sprint input into sprinting; here it only moves, jumps and fires
        /// skills.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var bank = inputBank;
            var motor = characterMotor;
            if (!bank || !isAuthority) return;
            if (motor)
            {
                motor.moveDirection = bank.moveVector;
                if (bank.jump.justPressed && (motor.isGrounded || motor.jumpCount < characterBody.maxJumpCount))
                {
                    motor.Motor.ForceUnground(0.1f);
                    motor.velocity.y = characterBody.jumpPower;
                    motor.jumpCount++;
                }
            }
            if (characterDirection)
                characterDirection.moveVector = characterBody.aimTimer > 0f ? bank.aimDirection : bank.moveVector;
            var skills = skillLocator;
            if (!skills) return;
            Handle(skills.primary, bank.skill1);
            Handle(skills.secondary, bank.skill2);
            Handle(skills.utility, bank.skill3);
            Handle(skills.special, bank.skill4);
        }

        static void Handle(RoR2.GenericSkill skill, RoR2.InputBankTest.ButtonState button)
        {
            if (button.down && skill && (!skill.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }
    }
}

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state;
        EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject ? gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName) : null;

        void Start()
        {
            if (state == null && nextState == null) SetState(Make(initialStateType) ?? new Idle());
        }

        static EntityState Make(SerializableEntityStateType type) =>
            type.stateType != null ? (EntityState)Activator.CreateInstance(type.stateType) : null;

        public bool HasPendingState() => nextState != null;

        public void SetNextState(EntityState newNextState) => nextState = newNextState;

        public void SetNextStateToMain() => SetNextState(Make(mainStateType) ?? new Idle());

        public bool CanInterruptState(InterruptPriority priority) =>
            state == null || state.GetMinimumInterruptPriority() <= priority;

        // The new state replaces the current one only if that one allows the priority.
        public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        void OnDestroy() => state?.OnExit();
    }

    // Sends its machines' states to the other players.
    public class NetworkStateMachine : NetworkBehaviour
    {
        /// <summary>
        /// This stub only holds the list and has no serialization, so no state reaches other
        /// players, unlike the game's component, which writes its machines' states over the
        /// network.
        /// </summary>
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
