/*
 * Checks that loading the plugin leaves the survivor body prefab with its fixed stats, skill
 * families, names and skins, and that every buff, projectile, entity state and effect was passed
 * to ContentAddition.
 */
using System.Linq;
using R2API;
using RoR2;
using Xunit;

namespace HoneyMod.Tests
{
    public class LoadTests : Host
    {
        [Fact]
        public void LoadingRegistersTheSurvivorBodySkillsAndContent()
        {
            Assert.Contains("Honey loaded!", LoadLog);
            CharacterBody body = HoneyPlugin.HoneyBody.GetComponent<CharacterBody>();
            Assert.Contains(HoneyPlugin.HoneyBody, ContentAddition.Bodies);
            // The level gains are fixed fractions of the base values: 36 is 30% of 120 health and
            // 2.4 is 20% of 12 damage.
            Assert.Equal(new[] { 120f, 36f, 1f, 0.2f, 12f, 2.4f, 0f, 7f },
                new[] { body.baseMaxHealth, body.levelMaxHealth, body.baseRegen, body.levelRegen, body.baseDamage, body.levelDamage, body.baseArmor, body.baseMoveSpeed });
            Assert.Equal(1, body.baseJumpCount);

            // This builds one array of variant names per slot, in Game.SlotNames order, with the
            // passives in the fifth slot. The 1+3+3+1+2 names add up to the ten icons counted in
            // LookTests.
            string[][] families = Game.SlotNames
                .Select(s => Game.Slot(HoneyPlugin.HoneyBody, s).skillFamily.variants.Select(v => Game.SkillName(v.skillDef)).ToArray()).ToArray();
            Assert.Equal(new[]
            {
                new[] { "Banana Toss" }, new[] { "Banana Peel", "Ground Pound", "Banana Bunch" },
                new[] { "Gorilla Leap", "Four-Leg Rush", "Branch Boomerang" }, new[] { "Chest Beat" }, new[] { "Banana Energy", "Thick Fur" }
            }, families);

            Assert.Equal(new[] { "HoneyChestBeatBuff", "HoneyThickFurBuff" }, ContentAddition.BuffDefs.Select(b => b.name));
            Assert.Equal(new[] { "HoneyBananaProjectile", "HoneyBananaTossProjectile", "HoneyBananaPeelProjectile", "HoneyBoomerangProjectile" },
                ContentAddition.Projectiles.Select(p => p.name));
            // Only the count of entity states is pinned, so adding or dropping one state class
            // changes this number.
            Assert.Equal(8, ContentAddition.EntityStates.Count);
            Assert.Equal(new[] { "HoneyPoundBurstEffect" }, ContentAddition.Effects.Select(e => e.name));

            SurvivorDef survivor = Assert.Single(ContentAddition.SurvivorDefs);
            Assert.Equal("Honey", Language.GetString(survivor.displayNameToken));
            Assert.Equal("The Banana Brawler", Language.GetString(body.subtitleNameToken));
            Assert.Same(HoneyPlugin.HoneyDisplay, survivor.displayPrefab);
            // Skins sit on the model transform's ModelSkinController rather than on the body
            // object, and their order matches skin indices 0 to 3 used in LookTests.
            SkinDef[] skins = HoneyPlugin.HoneyBody.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            Assert.Equal(new[] { "Default", "Silverback Monarch", "Magma Brute", "Glacier Warden" }, skins.Select(s => Language.GetString(s.nameToken)));
        }
    }
}
