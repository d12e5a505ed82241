/*
 * Runs the timed flying form, on the state machine that StartSeraph hands it to. On entry, the
 * authority swaps the primary for LightOrbs and the secondary for LightRain, turns off gravity,
 * and ungrounds the body with an upward speed. Each tick it eases vertical speed toward rising
 * while jump is held, or toward a slow sink otherwise. When Duration passes, the state returns to
 * main. OnExit undoes the overrides and gravity and resets the ElementTracker's next to 0.
 */
using EntityStates;
using RoR2;
using UnityEngine;

/// <summary>Becoming seraph lifts the body off the ground for a fixed time and trades the primary and secondary for
/// the seraph's ranged attacks. Holding jump rises; letting go sinks slowly.</summary>
namespace CopyXSurvivor.States
{
    public class SeraphTransform : BaseState
    {
        /// <summary>
        /// Counted against fixedAge: after 8 seconds the form ends.
        /// </summary>
        public const float Duration = 8f;
        private const float RiseSpeed = 9f, SinkSpeed = -1.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_item_proc_lightningOnKill", gameObject);
            DiveSound.Play("seraph_voice", gameObject);
            DiveSound.Play("seraph_sound", gameObject);
            EffectManager.SpawnEffect(Content.Fx("RoR2/Base/Lightning/LightningStrikeImpact.prefab"),
                new EffectData { origin = transform.position, scale = 4f }, false);
            if (isAuthority)
            {
                // The seraph's attacks hold the primary and secondary slots for the duration.
                skillLocator.primary.SetSkillOverride(this, Content.SkillDefs["LightOrbs"],
                    GenericSkill.SkillOverridePriority.Contextual);
                skillLocator.secondary.SetSkillOverride(this, Content.SkillDefs["LightRain"],
                    GenericSkill.SkillOverridePriority.Contextual);
                if (characterMotor)
                {
                    characterMotor.useGravity = false;
                    // Ungrounding first keeps the grounded motor from pinning the body before the
                    // upward speed can take effect.
                    characterMotor.Motor.ForceUnground(0.1f);
                    characterMotor.velocity = new Vector3(characterMotor.velocity.x, RiseSpeed, characterMotor.velocity.z);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
                return;
            if (characterMotor)
            {
                // Set again on every tick, so gravity stays off for the whole flight even if
                // something turned it back on.
                characterMotor.useGravity = false;
                Vector3 velocity = characterMotor.velocity;
                // Flight is held jump; let go and the body sinks.
                float want = inputBank && inputBank.jump.down ? RiseSpeed : SinkSpeed;
                // Vertical speed changes by at most 60 units per second each second. Going from a
                // sink of -1.5 to a rise of 9 takes 10.5 / 60 = 0.175 seconds.
                velocity.y = Mathf.MoveTowards(velocity.y, want, 60f * Time.fixedDeltaTime);
                characterMotor.velocity = velocity;
            }
            if (fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (isAuthority)
            {
                // Unsetting needs the same source, skill and priority that were passed when
                // setting, or the override stays in place.
                skillLocator.primary.UnsetSkillOverride(this, Content.SkillDefs["LightOrbs"], GenericSkill.SkillOverridePriority.Contextual);
                skillLocator.secondary.UnsetSkillOverride(this, Content.SkillDefs["LightRain"], GenericSkill.SkillOverridePriority.Contextual);
                if (characterMotor)
                    characterMotor.useGravity = true;
                ElementTracker elements = characterBody.GetComponent<ElementTracker>();
                if (elements)
                    elements.next = 0;
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => (InterruptPriority)9;
    }
}
