// The survivor registered (job 2), the cached asset load (Content.Load), character select (job 3)
// and the settings read back at the start (job 17).
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace CopyXSurvivor.Tests
{
    public class ContentTests
    {
        public ContentTests() => Game.Boot();

        [Fact]
        public void SurvivorIsRegisteredWithHisTexts()
        {
            // SurvivorCatalog.FindSurvivorDefFromBody looks him up by his body prefab, so this
            // checks that the survivor entry points back to that body.
            var survivor = SurvivorCatalog.FindSurvivorDefFromBody(Content.BodyPrefab);
            Assert.NotNull(survivor);
            Assert.Equal(Content.DisplayPrefab, survivor.displayPrefab);
            Assert.NotEqual(BodyIndex.None, BodyCatalog.FindBodyIndex(Content.BodyPrefab));
            // Single throws unless exactly one loaded pack has this identifier, so the pack must
            // be registered once and only once.
            var pack = ContentManager.allLoadedContentPacks.Single(p => p.identifier == "lorviro.copyxsurvivor");
            // Each count is taken from the one content pack, so any skill def, family or
            // projectile prefab left out of it, or added twice, changes these numbers.
            Assert.Equal(7, pack.skillDefs.Count());
            Assert.Equal(7, pack.skillFamilies.Count());
            Assert.Contains(typeof(States.HunterDash), pack.entityStateTypes);
            Assert.Equal(16, pack.projectilePrefabs.Count());
            Assert.Equal("Copy X", Language.GetString(survivor.displayNameToken));
            Assert.Equal("The Perfect Copy", Language.GetString("COPYX_SUBTITLE"));
            Assert.StartsWith("Copy X is the final boss", Language.GetString(survivor.descriptionToken));
            Assert.Equal("Hunter Dash", Language.GetString("COPYX_HUNTERDASH_NAME"));
            Assert.True(Language.currentLanguage.TokenIsRegistered("COPYX_NAME"));
            // The game's own text wins over his.
            Language.currentLanguage.stringsByToken["COPYX_SUBTITLE"] = "Ruler of Neo Arcadia";
            // The finally removes the override so that later lookups of COPYX_SUBTITLE in other
            // tests get his text again.
            try { Assert.Equal("Ruler of Neo Arcadia", Language.GetString("COPYX_SUBTITLE")); }
            finally { Language.currentLanguage.stringsByToken.Remove("COPYX_SUBTITLE"); }
        }

        [Fact]
        public void AnAssetIsLoadedOnceAndAMissingOneIsNull()
        {
            // Assert.Same compares references, so the second load of the same path has to return
            // the object the first one cached.
            Assert.Same(Content.Load<GameObject>("RoR2/Base/Commando/CommandoBody.prefab"), Content.Load<GameObject>("RoR2/Base/Commando/CommandoBody.prefab"));
            // Game.Log gathers the lines logged while the action runs, so the warnings from both
            // failed loads can be checked below.
            var log = Game.Log(() =>
            {
                Assert.Null(Content.Load<GameObject>("RoR2/Base/Nothing/Nothing.prefab"));
                Assert.Null(Content.Fx("RoR2/Base/Nothing/Nothing.prefab"));
            });
            // Assert.Single with a predicate needs exactly one warning naming the path across both
            // calls, not one per call.
            Assert.Single(log, l => l.StartsWith("[Warning") && l.Contains("RoR2/Base/Nothing/Nothing.prefab"));
        }

        [Fact]
        public void CharacterSelectShowsHimPlayingSelect()
        {
            // This console command starts a ClassicRun hosted locally; the short run lets the
            // transition reach the pre-game screen before any body is picked.
            RoR2.Console.instance.SubmitCmd(null, "transition_command \"gamemode ClassicRun; host 0;\"");
            Engine.Run(0.1f);
            // Every local user picks his body, which is what makes the character display show him.
            foreach (var user in NetworkUser.readOnlyLocalPlayersList) user.CmdSetBodyPreference(BodyCatalog.FindBodyIndex(Content.BodyPrefab));
            // The half second gives the display time to spawn and to start its animation.
            Engine.Run(0.5f);
            var visual = PreGameController.instance.characterDisplay.GetComponentInChildren<CopyXVisual>();
            Assert.True(visual.displayMode);
            Assert.Equal("select", visual.CurrentAnim);
            // At least one enabled skinned mesh must have a name beginning with Changed_; a
            // disabled one with that name does not count.
            Assert.Contains(visual.GetComponentsInChildren<SkinnedMeshRenderer>(), r => r.enabled && r.name.StartsWith("Changed_"));
        }

        [Fact]
        public void ModelAndSeraphSettingsAreReadBack()
        {
            var dive = Content.BodyPrefab.GetComponent<ModelLocator>().modelTransform.Find("CopyXDiVE");
            Assert.Equal(1.2f, dive.localScale.x, 3);
            // Turning Vector3.forward by the local rotation and getting x close to 1 means the
            // model faces along its parent's +x axis.
            Assert.Equal(1f, (dive.localRotation * Vector3.forward).x, 3);
            var seraph = dive.Find("CopyXSeraph");
            var bounds = SeraphModel.Mesh.bounds.size;
            // Worked example: with mesh bounds of 2 by 1.3, the larger is 2, so the expected y
            // scale is 2.6 / 2 × 1.5 = 1.95.
            Assert.Equal(2.6f / Mathf.Max(bounds.x, bounds.y) * 1.5f, seraph.localScale.y, 3);
        }
    }
}
