// His DiVE model in a run (job 16), and the wall slide and kick (job 14) with the kick's input
// buffer and coyote time.
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace CopyXSurvivor.Tests
{
    /// <summary>
    /// Tests, inside one running game, that the survivor model's animation, colour scheme and
    /// Seraph form follow movement and skill input, and that the wall slide and kick behave
    /// correctly, including a jump pressed just before touching a wall and one pressed just after
    /// leaving it. Each test drives the body through its input bank, advances time with Engine.Run
    /// or Engine.RunUntil, then reads state from CopyXVisual and WallKick. Timings are chosen to
    /// fall on either side of the kick's timing windows.
    /// </summary>
    public class VisualTests
    {
        readonly CharacterBody body;
        readonly CopyXVisual visual;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from its own freshly
        /// started run.
        /// </summary>
        public VisualTests()
        {
            Game.Boot();
            body = Game.Run();
            visual = body.GetComponentInChildren<CopyXVisual>();
        }

        [Fact]
        public void ModelAnimatesAndChangesColoursAndForm()
        {
            Assert.Equal("idle", visual.CurrentAnim);
            body.inputBank.moveVector = Vector3.right;
            Engine.Run(0.5f);
            Assert.Equal("run", visual.CurrentAnim);
            body.inputBank.moveVector = Vector3.zero;

            Assert.Equal("base", visual.Scheme);
            Game.Hold(ref body.inputBank.skill2, 0.1f);
            Engine.Run(0.1f);
            Assert.Equal("charge_release", visual.CurrentAnim);
            Assert.Equal("charge_ice", visual.Scheme);
            // The expected glow and texture come from the same Sheets.Colors entry as the active
            // scheme, so the test does not depend on any particular colour values.
            var ice = Array.Find(Sheets.Colors, r => r.id == "charge_ice");
            ColorUtility.TryParseHtmlString(ice.glow, out Color glow);
            var material = visual.GetComponentsInChildren<SkinnedMeshRenderer>(true).First().sharedMaterial;
            Assert.Equal(glow, material.GetColor("_EmColor"));
            Assert.Equal(ice.texture, material.mainTexture.name);

            Engine.Run(0.6f);
            Game.Hold(ref body.inputBank.skill4, 0.05f);
            Engine.Run(0.1f);
            Assert.True(visual.IsSeraph);
            Assert.Equal("transform", visual.CurrentAnim);
            Assert.True(visual.transform.Find("CopyXSeraph").gameObject.activeSelf);
            // Passing true includes inactive children, so in Seraph form no base mesh may be left
            // visible, even one under a hidden object.
            Assert.DoesNotContain(visual.GetComponentsInChildren<SkinnedMeshRenderer>(true), r => r.enabled);
            Engine.Run(8f);
            Assert.False(visual.IsSeraph);
            Assert.Equal("base", visual.Scheme);
            Assert.False(visual.transform.Find("CopyXSeraph").gameObject.activeSelf);
            // After the 8 s form ends, each renderer must be enabled exactly when its name starts
            // with "Changed_". This restores the base look rather than turning every mesh on.
            Assert.All(visual.GetComponentsInChildren<SkinnedMeshRenderer>(true), r => Assert.Equal(r.name.StartsWith("Changed_"), r.enabled));
        }

        WallKick Wall => body.GetComponent<WallKick>();

        [Fact]
        public void WallSlideCapsTheFallAndJumpKicksAway()
        {
            // This spot puts the body beside a wall, and the forward input presses it against that
            // wall while it falls after the jump.
            body.transform.position = new Vector3(0f, 0.91f, 18.8f);
            body.inputBank.moveVector = Vector3.forward;
            Engine.Run(0.1f);
            Game.Hold(ref body.inputBank.jump, 0.05f);
            Engine.Run(1f);
            Assert.True(Wall.Sliding);
            // Compared to one decimal place, the slide caps the fall speed at about -2.5.
            Assert.Equal(-2.5f, body.characterMotor.velocity.y, 1);
            Assert.Equal("wallslide", visual.CurrentAnim);
            body.inputBank.jump.down = true;
            // RunUntil is expected to report true only if the kick lands within 0.1 s of holding
            // jump.
            Assert.True(Engine.RunUntil(() => Wall.Kicks == 1, 0.1f));
            // The kick pushes away from the wall (negative z) and upward, and the body turns to
            // face away from it.
            Assert.True(body.characterMotor.velocity.z < -10f && body.characterMotor.velocity.y > 15f);
            Assert.True(body.characterDirection.forward.z < -0.9f);
        }

        // Hovering with gravity off, so only the wall and the timing decide.
        void Hover(float z)
        {
            // Without gravity and with the old velocity cleared, the body stays at the placed
            // height, so only the wall's distance and the input timing can trigger a kick.
            body.characterMotor.useGravity = false;
            body.characterMotor.velocity = Vector3.zero;
            body.transform.position = new Vector3(0f, 5f, z);
            // The short run lets the game register the new position before the next assertion.
            Engine.Run(0.04f);
        }

        [Fact]
        public void AJumpPressIsBufferedBeforeTheWall()
        {
            Hover(14f);
            Game.Hold(ref body.inputBank.jump, 0.02f);
            Engine.Run(0.08f);
            body.inputBank.moveVector = Vector3.forward;
            // The press came about 0.08 s before reaching the wall, and it still counts, so the
            // buffer is longer than that gap.
            Hover(18.8f);
            Assert.Equal(1, Wall.Kicks);

            Engine.Run(0.5f);
            body.inputBank.moveVector = Vector3.zero;
            Hover(14f);
            Game.Hold(ref body.inputBank.jump, 0.02f);
            Engine.Run(0.3f);
            body.inputBank.moveVector = Vector3.forward;
            Hover(18.8f);
            Engine.Run(0.1f);
            // A press 0.3 s old is no longer buffered, so the count stays at 1.
            Assert.Equal(1, Wall.Kicks);
        }

        [Fact]
        public void AWallCountsForCoyoteTimeAfterLeavingIt()
        {
            body.inputBank.moveVector = Vector3.forward;
            Hover(18.8f);
            Hover(14f);
            Game.Hold(ref body.inputBank.jump, 0.02f);
            Engine.Run(0.04f);
            // Pressing jump within 0.04 s of leaving the wall still kicks.
            Assert.Equal(1, Wall.Kicks);

            Engine.Run(0.5f);
            Hover(18.8f);
            Hover(14f);
            Engine.Run(0.3f);
            Game.Hold(ref body.inputBank.jump, 0.02f);
            // 0.3 s after leaving the wall is outside coyote time.
            Assert.Equal(1, Wall.Kicks);

            // Never during Seraph Ascension.
            Game.Hold(ref body.inputBank.skill4, 0.05f);
            Hover(18.8f);
            Game.Hold(ref body.inputBank.jump, 0.02f);
            Assert.Equal(1, Wall.Kicks);
        }
    }
}
