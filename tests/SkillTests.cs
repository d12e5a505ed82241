// His skills in a run, played through the input bank (jobs 4 to 9), and the rules under them:
// the charge's coefficient and tier, the dash striking each enemy once and its wall reset, and
// Light Rain's target limit.
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace CopyXSurvivor.Tests
{
    public class SkillTests
    {
        /// <summary>
        /// Each test gets its own instance, so every test starts from a freshly booted run and a
        /// new body.
        /// </summary>
        readonly CharacterBody body;

        /// <summary>
        /// Game.Boot comes before Game.Run because the run's body is taken from it, and every test
        /// works on that body.
        /// </summary>
        public SkillTests()
        {
            Game.Boot();
            body = Game.Run();
            // No lucky crits, so every hit deals its listed damage.
            body.baseCrit = 0f;
        }

        /// <summary>
        /// Matches by prefix, so a shortened line such as "[damage] LemurianBody(Clone) takes 9.6"
        /// also counts the longer log lines that begin with it.
        /// </summary>
        static int Count(System.Collections.Generic.List<string> log, string start) => log.Count(l => l.StartsWith(start));

        [Fact]
        public void CopyBusterStreamsShotsWhileHeld()
        {
            var lemurian = Game.Lemurian(body.transform.position + Vector3.forward * 8.8f);
            Game.Aim(body, lemurian.corePosition);
            // The extra second of running after the release gives the last shots time to reach the
            // target before the log is read.
            var log = Game.Log(() => { Game.Hold(ref body.inputBank.skill1, 0.9f); Engine.Run(1f); });
            // Shots at 0, 0.2, ... 0.8 s: the one due after the release ends the stream instead.
            Assert.Equal(5, Count(log, "[projectile] CopyXBusterShot(Clone) fired by CopyXBody(Clone) for 9.6 damage"));
            // Five shots and five hits: every shot fired in the stream reaches the lemurian 8.8 m
            // ahead.
            Assert.Equal(5, Count(log, "[damage] LemurianBody(Clone) takes 9.6 from CopyXBody(Clone) (Generic/Primary)"));
            // His own ghost: the stock look off, his glow, core, trail and light on.
            var ghost = BusterShot.Prefab.GetComponent<RoR2.Projectile.ProjectileController>().ghostPrefab;
            // Assert.Equal compares sequences in order, so the renderers must be enabled and found
            // in exactly this order.
            Assert.Equal(new[] { "Glow", "Core", "Trail" }, ghost.GetComponentsInChildren<Renderer>(true).Where(r => r.enabled).Select(r => r.name));
            Assert.Equal("Light", ghost.GetComponentsInChildren<Light>(true).Single(l => l.enabled).name);

            // Without the built shot, a hitscan bullet.
            var prefab = BusterShot.Prefab;
            // The prefab is static. The finally restores it so that a failed assertion cannot
            // leave later tests without the built shot.
            BusterShot.Prefab = null;
            try { log = Game.Log(() => Game.Hold(ref body.inputBank.skill1, 0.1f)); }
            finally { BusterShot.Prefab = prefab; }
            Assert.Equal(0, Count(log, "[projectile]"));
            // A 0.1 s hold fires only the first shot. Its damage matches the projectile's 9.6.
            Assert.Equal(1, Count(log, "[damage] LemurianBody(Clone) takes 9.6"));
        }

        [Fact]
        public void ElementalChargeCyclesElementsAndCoolsDownAfterTheState()
        {
            var lemurian = Game.Lemurian(body.transform.position + Vector3.forward * 10f);
            Game.Aim(body, lemurian.corePosition);
            // 5.1 s covers the 5 s it takes to reach the max cue, with a margin.
            var log = Game.Log(() => Game.Hold(ref body.inputBank.skill2, 5.1f));
            // Level cues at 1.5 and 3.5 s, then the max cue at 5 s from DiVE.
            Assert.Equal(2, Count(log, "[sound] Play_mage_m1_cast_lightning"));
            // LastPlayed holds a time, so the check passes only if the max cue played within the
            // last 0.2 s.
            Assert.True(Game.LastPlayed["charge_max"] > Time.time - 0.2f);
            Engine.Run(0.1f);
            Assert.Equal(0, body.skillLocator.secondary.stock);
            // After 0.1 s more the cooldown reads 3.9, which is checked to one decimal place. This
            // fits a cooldown that starts when the state ends rather than when the key is pressed.
            Assert.Equal(3.9f, body.skillLocator.secondary.cooldownRemaining, 1);
            Assert.Equal(1, body.GetComponent<States.ElementTracker>().next);
            // Four seconds are enough to clear the 3.9 s left, so the next press has stock.
            Engine.Run(4f);
            log = Game.Log(() => { Game.Hold(ref body.inputBank.skill2, 0.1f); Engine.Run(0.5f); });
            // The tracker now points at the next element, so a 0.1 s tap fires the smallest ice
            // projectile. "for 2" is a prefix and also matches damage such as 2.5.
            Assert.Contains(log, l => l.StartsWith("[projectile] CopyX_charge_ice_0(Clone) fired by CopyXBody(Clone) for 2"));
            Assert.Contains(log, l => l.Contains("(Freeze2s/Secondary)"));
        }

        [Fact]
        public void ChargeCoefficientIsGeometricAndTiersFollowTheSizes()
        {
            Assert.Equal(2f, ChargedShots.Coefficient(-1f), 3);
            // The coefficient grows geometrically from 2 to 15. At 0.5 it is the geometric mean,
            // sqrt(2 × 15) ≈ 5.477. At -1 it stays at 2 and at 2 it stays at 15, so input outside
            // 0 to 1 is clamped.
            Assert.Equal(System.MathF.Sqrt(2f * 15f), ChargedShots.Coefficient(0.5f), 3);
            Assert.Equal(15f, ChargedShots.Coefficient(2f), 3);
            Assert.Equal(5, ChargedShots.Sizes.Length);
            // Five sizes give tiers 0 to 4. 0.25 and 0.4 share tier 1, 0.5 reaches tier 2, 1 and 3
            // both cap at 4, and -1 floors at 0.
            Assert.Equal(new[] { 0, 1, 1, 2, 4, 4 }, new[] { -1f, 0.25f, 0.4f, 0.5f, 1f, 3f }.Select(ChargedShots.Tier));
            Assert.Equal("CopyX_charge_thunder_4", ChargedShots.Projectile("charge_thunder", 1f).name);
            // A key with no charge projectile gives null rather than a name.
            Assert.Null(ChargedShots.Projectile("buster", 1f));
        }

        [Fact]
        public void HunterDashStrikesEachEnemyOnceAndAWallRestocksIt()
        {
            var lemurian = Game.Lemurian(body.transform.position + Vector3.forward * 3f);
            // One close beside it: the strike on each reaches neither the other nor itself again.
            var neighbour = Game.Lemurian(body.transform.position + Vector3.forward * 3f + Vector3.right * 0.8f);
            // The dash follows the move vector, so it heads forward through both lemurians.
            body.inputBank.moveVector = Vector3.forward;
            var log = Game.Log(() => { Game.Hold(ref body.inputBank.skill3, 0.05f); Engine.Run(0.5f); });
            // Two hits of 36 in all. With the targets only 0.8 m apart, this shows each one is
            // struck once and not also by the strike on its neighbour.
            Assert.Equal(2, Count(log, "[damage] LemurianBody(Clone) takes 36 from CopyXBody(Clone) (Generic/Utility)"));
            Assert.True(lemurian.healthComponent.health < lemurian.healthComponent.fullHealth && neighbour.healthComponent.health < neighbour.healthComponent.fullHealth);
            Assert.Equal(1, body.skillLocator.utility.stock);

            // Into the north wall: the dash ends early and the stock comes back.
            body.transform.position = new Vector3(5f, 0.91f, 18.5f);
            Engine.Run(0.1f);
            Game.Hold(ref body.inputBank.skill3, 0.05f);
            // Stock is back to 2 right after the hold, because hitting the wall restocks the
            // charge straight away.
            Assert.Equal(2, body.skillLocator.utility.stock);
            Engine.Run(0.05f);
            // 0.05 s later the Body machine has left HunterDash, since the dash ended early.
            Assert.IsNotType<States.HunterDash>(EntityStateMachine.FindByCustomName(body.gameObject, "Body").state);
        }

        [Fact]
        public void SeraphAscensionFliesWithLightSkillsThenEverythingComesBack()
        {
            body.gameObject.AddComponent<States.ElementTracker>().next = 2;
            Game.Hold(ref body.inputBank.skill4, 0.05f);
            Engine.Run(0.5f);
            Assert.IsType<States.SeraphTransform>(EntityStateMachine.FindByCustomName(body.gameObject, "Seraph").state);
            Assert.False(body.characterMotor.useGravity);
            Assert.Equal(Content.SkillDefs["LightOrbs"], body.skillLocator.primary.skillDef);
            Assert.Equal(Content.SkillDefs["LightRain"], body.skillLocator.secondary.skillDef);
            Game.Hold(ref body.inputBank.jump, 0.5f);
            // Holding jump sets an upward speed of 9. After release the body sinks at a steady
            // 1.5, since gravity is off.
            Assert.Equal(9f, body.characterMotor.velocity.y, 1);
            Engine.Run(0.5f);
            Assert.Equal(-1.5f, body.characterMotor.velocity.y, 1);

            // Light Orbs: one orb at 250% every 0.45 s.
            var log = Game.Log(() => Game.Hold(ref body.inputBank.skill1, 1f));
            // A 1 s hold fires at 0, 0.45 and 0.9 s, which gives three orbs.
            Assert.Equal(3, Count(log, "[projectile] MageLightningBombProjectile(Clone) fired by CopyXBody(Clone) for 30 damage"));

            // Eight seconds outlast the transformation. Gravity, both skills and the element
            // tracker are then checked as restored.
            Engine.Run(8f);
            Assert.True(body.characterMotor.useGravity);
            Assert.Equal(Content.SkillDefs["CopyBuster"], body.skillLocator.primary.skillDef);
            Assert.Equal(Content.SkillDefs["ElementalCharge"], body.skillLocator.secondary.skillDef);
            Assert.Equal(0, body.GetComponent<States.ElementTracker>().next);
        }

        [Fact]
        public void LightRainStrikesAtMostSixTargetsInTheConeOrTheGround()
        {
            Game.Hold(ref body.inputBank.skill4, 0.05f);
            Engine.Run(0.3f);
            // Aiming straight down with no enemies, Light Rain falls back to a single ground
            // blast.
            body.inputBank.aimDirection = Vector3.down;
            var log = Game.Log(() => { Game.Hold(ref body.inputBank.skill2, 0.05f); Engine.Run(0.5f); });
            Assert.Equal(1, Count(log, "[blast] r 5 "));
            // Takes the second number between the brackets of the logged position, the y
            // coordinate, and expects ground height 0.
            Assert.Equal(0f, float.Parse(log.First(l => l.StartsWith("[blast] r 5 ")).Split('(', ')')[1].Split(',')[1]), 2);

            // Three seconds let Light Rain come back before the second cast.
            Engine.Run(3f);
            // Eight in an arc 40 m away, from 40 degrees left of the aim to 30 right, and one behind.
            body.inputBank.aimDirection = Vector3.back;
            // i from 0 to 7 gives angles -40, -30 ... 30 around the back aim, each 40 m out.
            for (int i = 0; i < 8; i++) Game.Lemurian(body.transform.position + Quaternion.Euler(0f, 10f * i - 40f, 0f) * Vector3.back * 40f);
            var behind = Game.Lemurian(body.transform.position + Vector3.forward * 8f);
            log = Game.Log(() => { Game.Hold(ref body.inputBank.skill2, 0.05f); Engine.Run(1f); });
            // Eight are in the cone but only six blasts and six hits of 48 land, so the cap is
            // six.
            Assert.Equal(6, Count(log, "[blast] r 5 "));
            Assert.Equal(6, Count(log, "[damage] LemurianBody(Clone) takes 48 from CopyXBody(Clone) (Generic/Secondary)"));
            // The lemurian 8 m forward is opposite the aim and stays at full health.
            Assert.Equal(behind.healthComponent.fullHealth, behind.healthComponent.health);
        }
    }
}
