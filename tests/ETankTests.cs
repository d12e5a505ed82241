// The E-Tank: its meter (job 10), its use on R or the key item button with the screen flash
// (job 11), its HUD bar (job 12), and the element badge on the M2 icon (job 13).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CopyXSurvivor.Tests
{
    public class ETankTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own booted game and
        /// freshly spawned body.
        /// </summary>
        readonly CharacterBody body;

        public ETankTests()
        {
            Game.Boot();
            body = Game.Run();
        }

        /// <summary>
        /// Unity's bool conversion turns a null or destroyed attacker into a null attacker object,
        /// so the hit counts as coming from nobody.
        /// </summary>
        static void Hit(CharacterBody victim, CharacterBody attacker, float damage) =>
            victim.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = attacker ? attacker.gameObject : null });

        [Fact]
        public void DamageHeDealsFillsTheMeterOnHisMaster()
        {
            var lemurian = Game.Lemurian(body.transform.position + Vector3.forward * 5f);
            var meter = ETank.Meter.For(body);
            // The meter is kept on the master's object rather than the body's, so a fill can
            // outlast the body it was earned with.
            Assert.Same(body.master.gameObject, meter.gameObject);
            Hit(lemurian, body, 250f);
            // Worked example: 250 damage at the default 5000 damage per full tank (the value the
            // finally below restores) gives 250 / 5000 = 0.05.
            Assert.Equal(0.05f, meter.fill, 4);
            // Not damage to himself, nor damage the monster deals.
            Hit(body, body, 10f);
            Hit(body, lemurian, 10f);
            // The fill stays at 0.05, so hits he takes, including ones he deals to himself, add
            // nothing.
            Assert.Equal(0.05f, meter.fill, 4);
            // The setting's amount, and never past full.
            Plugin.ETankDamageToFill.Value = 100f;
            try { Hit(lemurian, body, 200f); }
            finally { Plugin.ETankDamageToFill.Value = 5000f; }
            // At 100 per fill, 200 damage would add 2.0 on top of 0.05, yet the meter stops at 1.
            Assert.Equal(1f, meter.fill);
        }

        [Fact]
        public void FullTankOnRHealsAndFlashesThenRIsSeraphAgain()
        {
            ETank.Meter.For(body).fill = 1f;
            // A tenth of a second lets the full meter swap the special slot over to the ETank
            // skill before R is pressed.
            Engine.Run(0.1f);
            Assert.Equal(Content.SkillDefs["ETank"], body.skillLocator.special.skillDef);
            body.healthComponent.health = 20f;
            Game.Hold(ref body.inputBank.skill4, 0.05f);
            Engine.Run(0.1f);
            Assert.Equal(body.healthComponent.fullHealth, body.healthComponent.health);
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.NotNull(GameObject.Find("CopyXETankPillar"));
            var flash = GameObject.Find("CopyXETankFlash").GetComponentInChildren<Image>();
            Assert.Equal(0f, ETank.Meter.For(body).fill);
            Assert.Equal(Content.SkillDefs["SeraphAscension"], body.skillLocator.special.skillDef);
            // Right after use the flash is visible but its alpha is no more than 0.35.
            Assert.True(flash.color.a > 0f && flash.color.a <= 0.35f);
            // Within 0.8 s more the flash object is gone; about two seconds after use the hidden
            // invincibility has ended too.
            Engine.Run(0.8f);
            Assert.Null(GameObject.Find("CopyXETankFlash"));
            Engine.Run(1.2f);
            Assert.False(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        }

        [Fact]
        public void WithItsOwnButtonAndNoFlashTheKeyItemButtonUsesIt()
        {
            // The settings are shared across tests, so the finally sets both back to true even
            // when an assert fails.
            Plugin.ETankOnSpecial.Value = false;
            Plugin.ScreenFlashOn.Value = false;
            try
            {
                ETank.Meter.For(body).fill = 1f;
                Engine.Run(0.1f);
                // With ETankOnSpecial off the special keeps SeraphAscension while the tank is
                // full, so only the key item button can use it.
                Assert.Equal(Content.SkillDefs["SeraphAscension"], body.skillLocator.special.skillDef);
                body.healthComponent.health = 20f;
                Game.Hold(ref body.inputBank.activateKeyItem, 0.05f);
                Engine.Run(0.1f);
                // The Body state machine running UseETank shows that the key item press started
                // the tank's state directly.
                Assert.IsType<UseETank>(EntityStateMachine.FindByCustomName(body.gameObject, "Body").state);
                Assert.Equal(body.healthComponent.fullHealth, body.healthComponent.health);
                Assert.Null(GameObject.Find("CopyXETankFlash"));
            }
            finally
            {
                Plugin.ETankOnSpecial.Value = true;
                Plugin.ScreenFlashOn.Value = true;
            }
        }

        /// <summary>
        /// The ?. gives null when no bar object exists, which the last test uses to check that
        /// another survivor has no bar.
        /// </summary>
        static Image Bar() => Object.FindObjectOfType<HUD>().mainContainer.transform.Find("CopyXETankBar")?.Find("Full").GetComponent<Image>();

        [Fact]
        public void HudBarFillsByWholeSegmentsAndPulsesWhenFull()
        {
            var meter = ETank.Meter.For(body);
            // Worked example: 33/64 rounds down to 16/32 = 0.5, and fillAmount runs linearly from
            // 186/966 when empty to 944/966 when full, so 0.5 gives 565/966 ≈ 0.585.
            meter.fill = 0.5f + 1f / 64f;
            Engine.Run(0.05f);
            var bar = Bar();
            Assert.True(bar.transform.parent.gameObject.activeSelf);
            Assert.Equal((186f + 0.5f * (944f - 186f)) / 966f, bar.fillAmount, 4);
            // Just under a half drops to 15/32, one whole segment lower, so the bar only ever
            // shows whole segments.
            meter.fill = 0.5f - 1e-5f;
            Engine.Run(0.05f);
            Assert.Equal((186f + 15f / 32f * (944f - 186f)) / 966f, bar.fillAmount, 4);
            // Above the skill and equipment icons, as wide as they are.
            var rect = (RectTransform)bar.transform.parent;
            Assert.Equal(360f, rect.sizeDelta.x, 1);
            meter.fill = 1f;
            // Over 45 steps with a full meter, the red channel must go both below and above 0.9,
            // which is what a pulse means here.
            var shades = Enumerable.Range(0, 45).Select(_ => { Engine.Step(); return Bar().color.r; }).ToList();
            Assert.True(shades.Min() < 0.9f && shades.Max() > 0.9f);
        }

        [Fact]
        public void BadgeShowsTheNextElementOnHisM2Only()
        {
            // The second skill icon is the one for his M2.
            var icon = Object.FindObjectOfType<HUD>().skillIcons[1];
            Engine.Run(0.05f);
            var badge = icon.transform.Find("CopyXElementBadge").GetComponent<Image>();
            Assert.True(badge.gameObject.activeSelf);
            var fire = badge.sprite;
            Assert.NotNull(fire);
            // Holding M2 and then waiting moves the element on, so the badge must switch to a
            // different sprite.
            Game.Hold(ref body.inputBank.skill2, 0.1f);
            Engine.Run(0.5f);
            Assert.NotNull(badge.sprite);
            Assert.NotSame(fire, badge.sprite);
            // Without its badge file the next element has no badge, not a blank square.
            var file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "Icons", "badge_ice.png");
            // Reflection reads the badge's private static sprite cache so that one entry can be
            // dropped and the sprite loaded again.
            var sprites = (Dictionary<string, Sprite>)typeof(Plugin).Assembly.GetType("CopyXSurvivor.ElementBadge").GetField("sprites", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // With the file moved aside and its cache entry removed, the next badge lookup finds
            // no file and has to hide the badge.
            File.Move(file, file + ".away");
            try
            {
                sprites.Remove("charge_ice");
                Engine.Run(0.05f);
                Assert.False(badge.gameObject.activeSelf);
            }
            finally
            {
                File.Move(file + ".away", file);
                // The entry is dropped once more so that the next lookup reads the restored file
                // instead of whatever the failed load left.
                sprites.Remove("charge_ice");
            }

            // Another survivor gets neither the badge nor the bar.
            Game.Run(Content.Load<GameObject>("RoR2/Base/Commando/CommandoBody.prefab"));
            icon = Object.FindObjectOfType<HUD>().skillIcons[1];
            // The badge may never have been made, or it may be left inactive; either one passes.
            Assert.True(icon.transform.Find("CopyXElementBadge") == null || !icon.transform.Find("CopyXElementBadge").gameObject.activeSelf);
            Assert.Null(Bar());
        }
    }
}
