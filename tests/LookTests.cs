/*
 * Checks the figure of parts that stands in for the body model. Each spawned body gets its own
 * parts while the original renderers stay hidden, and a model with only a head child gets no
 * figure and a warning. Skins recolour and toggle parts, skills get distinct icons, and projectile
 * models turn on their own. HoneySkinApplier's Parts, Groups and Roles are read together by the
 * same index.
 */
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace HoneyMod.Tests
{
    public class LookTests : Host
    {
        /// <summary>
        /// Passing true also finds an applier sitting on an inactive child.
        /// </summary>
        private static HoneySkinApplier Figure(GameObject root) => root.GetComponentInChildren<HoneySkinApplier>(true);

        [Fact]
        public void TheBodyAndTheDisplayGetAFigureAndTheModelStaysHidden()
        {
            Assert.NotEmpty(Figure(HoneyPlugin.HoneyDisplay).Parts);
            CharacterBody honey = Spawn();
            Seconds(0.02f);
            HoneySkinApplier figure = Figure(honey.gameObject);
            // The part count matches the prefab's, while every part's root is the spawned body, so
            // the spawned figure never reuses the prefab's parts.
            Assert.Equal(Figure(HoneyPlugin.HoneyBody).Parts.Length, figure.Parts.Length);
            Assert.All(figure.Parts, p => Assert.Same(honey.transform, p.transform.root));
            Renderer[] originals = figure.GetComponent<HoneyModelHider>().Originals;
            // Originals must be exactly the non-part renderers under the figure, in the same
            // order, since Assert.Equal compares sequences.
            Assert.Equal(figure.GetComponentsInChildren<Renderer>(true).Except(figure.Parts), originals);
            Assert.All(originals, r => Assert.True(r.forceRenderingOff && r.transform.root == honey.transform));
        }

        [Fact]
        public void AModelWithoutChestOrArmsGetsNoFigureAndAWarning()
        {
            // The HoneyPlugin fields are static, so the real prefabs are saved here and restored
            // in finally; otherwise later tests would spawn the bare object.
            GameObject body = HoneyPlugin.HoneyBody, display = HoneyPlugin.HoneyDisplay;
            GameObject bare = new GameObject("Bare");
            new GameObject("head").transform.SetParent(bare.transform);
            HoneyPlugin.HoneyBody = bare;
            HoneyPlugin.HoneyDisplay = null;
            try
            {
                Assert.Contains("Goril modeli kurulamadi", Capture(HoneyGorilla.Apply));
                Assert.Null(Figure(bare));
            }
            finally
            {
                HoneyPlugin.HoneyBody = body;
                HoneyPlugin.HoneyDisplay = display;
            }
        }

        [Fact]
        public void EachSkinRecoloursThePartsAndShowsItsGroupsAndAnUnknownOneShowsDefault()
        {
            foreach (uint skin in new uint[] { 0, 1, 2, 3, 7 })
            {
                // Skin 7 has no palette of its own and must fall back to palette 0.
                HoneySkinPalette palette = HoneySkins.Palettes[skin < 4 ? skin : 0];
                game.Skin = skin;
                HoneySkinApplier figure = Figure(Spawn().gameObject);
                Assert.DoesNotContain("Error", Capture(() => Seconds(0.02f)));
                for (int i = 0; i < figure.Parts.Length; i++)
                {
                    HoneyGroup group = (HoneyGroup)figure.Groups[i];
                    // Groups works as a bit set: Base parts always stay active, and other parts
                    // stay active only when their bit is in palette.Groups.
                    Assert.Equal(group == HoneyGroup.Base || (palette.Groups & group) != 0, figure.Parts[i].gameObject.activeSelf);
                    Material material = figure.Parts[i].sharedMaterial;
                    HoneyRole role = (HoneyRole)figure.Roles[i];
                    Assert.Equal(palette.Get(role), material.color);
                    // Glow parts always emit, while Eye parts emit only in palettes with EyeGlow
                    // set.
                    Assert.Equal(role == HoneyRole.Glow || (role == HoneyRole.Eye && palette.EyeGlow), material.IsKeywordEnabled("_EMISSION"));
                }
            }
        }

        [Fact]
        public void EachSkillHasItsOwnDrawnIcon()
        {
            Sprite[] icons = Game.SlotNames.SelectMany(s => Game.Slot(HoneyPlugin.HoneyBody, s).skillFamily.variants).Select(v => v.skillDef.icon).ToArray();
            Assert.Equal(10, icons.Length);
            // This flattens a texture row by row into one string, so Distinct can compare whole
            // icons; ten distinct strings means no two skills share an icon.
            string Pixels(Sprite icon) => string.Join(",", Enumerable.Range(0, icon.texture.width * icon.texture.height)
                .Select(i => icon.texture.GetPixel(i % icon.texture.width, i / icon.texture.width)));
            Assert.Equal(10, icons.Select(Pixels).Distinct().Count());
            Assert.All(icons, i => Assert.Equal(64, i.texture.width));
        }

        [Fact]
        public void ProjectilesHideTheGrenadeGhostAndShowTheirOwnTurningModels()
        {
            CharacterBody honey = Spawn("Banana Peel", "Branch Boomerang");
            // Unit vector halfway between up and forward, 45 degrees above the horizon.
            honey.inputBank.aimDirection = new Vector3(0f, 1f, 1f).normalized;
            game.Press("primary");
            Seconds(0.56f);
            game.Press("utility");
            Seconds(0.06f);
            ProjectileController banana = Live<ProjectileController>().Single(p => p.GetComponent<HoneyProximityFuse>());
            ProjectileController branch = Live<ProjectileController>().Single(p => p.GetComponent<HoneyBoomerang>());
            // No ghost renderer may be enabled; the visible model is child 0 of the projectile
            // itself.
            Assert.All(new[] { banana, branch }, p => Assert.DoesNotContain(p.ghost.GetComponentsInChildren<Renderer>(), r => r.enabled));
            Transform bananaModel = banana.transform.GetChild(0), branchModel = branch.transform.GetChild(0);
            Quaternion tumble = bananaModel.localRotation, spin = branchModel.localRotation;
            Seconds(0.04f);
            Assert.NotEqual(tumble.eulerAngles, bananaModel.localRotation.eulerAngles);
            Assert.NotEqual(spin.eulerAngles.y, branchModel.localRotation.eulerAngles.y);
            // The branch turns only about its vertical axis, so its up vector stays world up;
            // Unity's Vector3 == allows a tiny tolerance.
            Assert.True(branchModel.localRotation * Vector3.up == Vector3.up);

            Seconds(0.4f);
            game.Press("secondary");
            Seconds(0.06f);
            Transform peel = Live<BananaPeelTrap>().First().transform;
            // The peel trap itself lies tilted while its model child is kept upright.
            Assert.True(peel.up != Vector3.up && peel.GetChild(0).up == Vector3.up);
        }
    }
}
