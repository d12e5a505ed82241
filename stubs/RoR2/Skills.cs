// Stand-in for Risk of Rain 2's skills: SkillDef and SkillFamily (RoR2.Skills), GenericSkill (a
// body's skill slot: its def is its highest override, else its family's first variant; stocks,
// recharge, Reset; executing sets the def's state on the named machine at its interrupt priority)
// and SkillLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool mustKeyPress, isCombatSkill = true, canceledFromSprinting, cancelSprintingOnActivation = true;
        public bool fullRestockOnAssign = true, beginSkillCooldownOnSkillEnd, resetCooldownTimerOnUse;
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }
}

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect, hideInLoadoutSelect;

        public int stock;
        public float rechargeStopwatch;

        struct Override
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        readonly List<Override> overrides = new List<Override>();
        SkillDef shown;

        public SkillDef baseSkill => _skillFamily ? _skillFamily.defaultSkillDef : null;

        // The highest override, the latest of equals; else the family's default.
        public SkillDef skillDef
        {
            get
            {
                var top = overrides.Count > 0 ? overrides.OrderBy(o => o.priority).Last().skillDef : baseSkill;
                if (top != shown)
                {
                    shown = top;
                    if (top && top.fullRestockOnAssign) { stock = top.baseMaxStock; rechargeStopwatch = 0f; }
                }
                return top;
            }
        }

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public Sprite icon => skillDef ? skillDef.icon : null;
        /// <summary>
        /// Max stock here is the def's base only; the game also adds stock that the body grants
        /// through items.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        /// <summary>
        /// The recharge interval here is the def's base only; the game scales it by the body's
        /// cooldown reductions.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public float cooldownRemaining => stock < maxStock ? Math.Max(0f, finalRechargeInterval - rechargeStopwatch) : 0f;
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        void Awake()
        {
            shown = null;
            _ = skillDef;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.Any(o => o.source == source && o.skillDef == skillDef && o.priority == priority)) return;
            overrides.Add(new Override { source = source, skillDef = skillDef, priority = priority });
            Debug.Log("[skill] " + skillName + " of " + name + " becomes " + (this.skillDef ? this.skillDef.skillName : "nothing"));
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority) == 0) return;
            Debug.Log("[skill] " + skillName + " of " + name + " back to " + (this.skillDef ? this.skillDef.skillName : "nothing"));
        }

        // Full stock and a fresh cooldown.
        public void Reset()
        {
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        public bool IsReady() => skillDef && stock >= skillDef.requiredStock;

        public bool CanExecute()
        {
            var machine = stateMachine;
            return IsReady() && machine && !machine.HasPendingState() && machine.CanInterruptState(skillDef.interruptPriority);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            var def = skillDef;
            var state = (EntityState)Activator.CreateInstance(def.activationState.stateType);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            if (!stateMachine.SetInterruptState(state, def.interruptPriority)) return false;
            // Executing here never cancels the body's sprint, whatever cancelSprintingOnActivation
            // says; the game clears sprinting when that flag is set.
            stock -= def.stockToConsume;
            if (def.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            return true;
        }

        void FixedUpdate()
        {
            var def = skillDef;
            if (!def || stock >= maxStock) return;
            // Such a skill's cooldown waits for its state to end.
            var machine = stateMachine;
            if (def.beginSkillCooldownOnSkillEnd && machine && machine.state != null && machine.state.GetType() == def.activationState.stateType) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < finalRechargeInterval) return;
            stock = Math.Min(maxStock, stock + def.rechargeStock);
            rechargeStopwatch = stock < maxStock ? rechargeStopwatch - finalRechargeInterval : 0f;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }
}
