/*
 * Drives each skill through timed presses and checks the damage reports in hits, the live effects
 * and the spawned objects. Every damage figure comes from a base damage of 12: the 320% toss gives
 * 38.4, the 100% peel and rush give 12, the 400% pound 48, the 150% bunch bananas 18, the 300%
 * leap 36 and the 250% boomerang 30. Spawn takes the variant names to select, and Enemy places a
 * target by x and z.
 */
using System.Linq;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace HoneyMod.Tests
{
    public class SkillTests : Host
    {
        [Fact]
        public void BananaTossBurstsNearAnEnemyFor320PercentButNotNearAnAlly()
        {
            Spawn();
            // The ally stands nearer than the enemy, so a burst set off by it would show up as a
            // second hit or the wrong victim.
            CharacterBody ally = Enemy(0f, 6f);
            ally.teamComponent.teamIndex = TeamIndex.Player;
            CharacterBody enemy = Enemy(0f, 10f);
            game.Press("primary");
            Seconds(0.3f);
            DamageReport hit = Assert.Single(hits);
            Assert.Same(enemy.healthComponent, hit.victim);
            Assert.Equal(38.4f, hit.damageDealt, 3);
            // The fuse goes off 1.6 m short, before the banana reaches the enemy's side at 9.5 m.
            EffectComponent blast = Assert.Single(Live<EffectComponent>());
            Assert.InRange(blast.transform.position.z, 7.5f, 9.2f);
            Assert.Equal(4f, blast.effectData.scale);
            // At 12 m the banana touches the enemy in the step it comes within 1.6 m: still one burst.
            Object.DestroyImmediate(enemy.gameObject);
            hits.Clear();
            Enemy(0f, 12f);
            Seconds(0.3f);
            Assert.True(game.Press("primary"));
            Seconds(0.3f);
            Assert.Equal(38.4f, Assert.Single(hits).damageDealt, 3);
        }

        [Fact]
        public void BananaPeelThrowsThreeTrapsThatArmThenTripStunningAndVanishUntripped()
        {
            Spawn();
            game.Press("secondary");
            Seconds(0.1f);
            // The yaw of each trap is rounded to whole degrees: the three peels fan out 12 degrees
            // either side of straight ahead.
            Assert.Equal(new[] { -12f, 0f, 12f }, Live<BananaPeelTrap>().Select(p => Yaw(p.transform.position)).OrderBy(y => y).Select(y => (float)System.Math.Round(y)));
            CharacterBody enemy = Enemy(0f, 9.5f);
            // There is no hit by 0.44 s after the throw but there are hits by 0.54 s, so the traps
            // arm in between.
            Seconds(0.34f);
            Assert.Empty(hits);
            Seconds(0.1f);
            Assert.NotEmpty(hits);
            Assert.All(hits, h => Assert.Equal((12f, DamageType.Stun1s), (h.damageDealt, h.damageInfo.damageType)));
            // Each trip deals 12 with a one-second stun and removes its peel, so hits plus
            // remaining peels always equal three.
            Assert.Equal(hits.Count, 3 - Live<BananaPeelTrap>().Length);
        }

        [Fact]
        public void AnUntrippedPeelVanishesAt15SecondsWithoutABlast()
        {
            Spawn();
            game.Press("secondary");
            // All three peels are still there at 14.9 s and none at 15.1 s, with no effect
            // spawned, so expiry removes them silently.
            Seconds(14.9f);
            Assert.Equal(3, Live<BananaPeelTrap>().Length);
            Seconds(0.2f);
            Assert.Empty(Live<BananaPeelTrap>());
            Assert.Empty(Live<EffectComponent>());
        }

        [Fact]
        public void GroundPoundBlasts8MetresAtTheFeetWithItsBurst()
        {
            Spawn("Ground Pound");
            CharacterBody near = Enemy(7f, 0f), far = Enemy(12f, 0f);
            game.Press("secondary");
            Seconds(0.02f);
            Assert.Equal(48f, Lost(near), 3);
            // The enemy at 7 m is inside the 8 m radius, so it loses 48 and is lifted; the one at
            // 12 m is untouched.
            Assert.Equal(0f, Lost(far));
            Assert.True(near.characterMotor.velocity.y > 0f);
            EffectComponent burst = Live<EffectComponent>().Single(e => e.GetComponent<HoneyPoundBurst>());
            Assert.Equal(Vector3.zero, burst.transform.position);
            // The second effect's scale is 0.35 of the 8 m radius, which is 2.8.
            Assert.Equal(8f * 0.35f, Live<EffectComponent>().Single(e => e != burst).effectData.scale, 3);
            // After the earlier 0.02 s, this puts the check at exactly Duration after the press.
            // The widest renderer's lossy scale is then 16, half of which is the radius. 0.36 s
            // later the destroyed burst compares false.
            Seconds(HoneyPoundBurst.Duration - 0.02f);
            Assert.Equal(8f, burst.GetComponentsInChildren<Renderer>().Max(r => r.transform.lossyScale.x) / 2f, 2);
            Seconds(0.36f);
            Assert.False(burst);
        }

        [Fact]
        public void BananaBunchFansFiveBananasOf150PercentAndRefundsOnceACast()
        {
            CharacterBody honey = Spawn("Banana Bunch");
            Enemy(0f, 19.5f);
            game.Press("secondary");
            Seconds(0.04f);
            Assert.Equal(new[] { -15f, -7.5f, 0f, 7.5f, 15f },
                Live<ProjectileController>().Select(p => Yaw(p.transform.position)).OrderBy(y => y).Select(y => (float)System.Math.Round(y * 2f) / 2f));
            Seconds(0.5f);
            Assert.NotEmpty(hits);
            Assert.All(hits, h => Assert.Equal(18f, h.damageDealt, 3));

            game.Press("special");
            Seconds(5f);
            float before = honey.skillLocator.special.cooldownRemaining;
            game.Press("secondary");
            Seconds(0.04f);
            // The special's cooldown falls by the 0.04 s elapsed plus a single 1 s refund, already
            // applied 0.04 s after the cast.
            Assert.Equal(before - 0.04f - 1f, honey.skillLocator.special.cooldownRemaining, 3);
        }

        [Fact]
        public void GorillaLeapSlamsOnlyWhereItLands()
        {
            CharacterBody honey = Spawn();
            // One target stands 3 m behind the start and one 36 m ahead where the leap comes down;
            // only the landing spot takes the 36 slam.
            CharacterBody start = Enemy(0f, -3f), landing = Enemy(0f, 36f);
            Seconds(0.1f);
            game.Press("utility");
            Seconds(0.5f);
            Assert.True(honey.transform.position.y > 5f);
            Seconds(1.5f);
            Assert.Equal(0f, Lost(start));
            Assert.Equal(36f, Lost(landing), 3);
            Assert.Equal(7f, Assert.Single(Live<EffectComponent>()).effectData.scale);
        }

        [Fact]
        public void GorillaLeapThatHasNotLandedBy3SecondsEndsWithoutASlam()
        {
            // Starting 100 m up means the leap cannot land within its 3 s limit.
            CharacterBody honey = game.SpawnHoney(new Vector3(0f, 100f, 0f));
            game.Press("utility");
            Seconds(3.1f);
            // By 3.1 s the Body machine is back in GenericCharacterMain. Landing a second later
            // still spawns no effect, so the slam belongs only to the leap state.
            Assert.IsType<GenericCharacterMain>(EntityStateMachine.FindByCustomName(honey.gameObject, "Body").state);
            Seconds(1f);
            Assert.True(honey.characterMotor.isGrounded);
            Assert.Empty(Live<EffectComponent>());
        }

        [Fact]
        public void FourLegRushChargesAt21MetresASecondHittingAndPosing()
        {
            CharacterBody honey = Spawn("Four-Leg Rush");
            CharacterBody enemy = Enemy(0f, 10f);
            Seconds(0.02f);
            Transform hand = honey.GetComponent<ModelLocator>().modelTransform.GetComponentsInChildren<Transform>().First(t => t.name == "hand.l");
            Vector3 rest = hand.position - honey.transform.position;
            game.Press("utility");
            Seconds(0.5f);
            HoneyRushAnimator rush = honey.GetComponent<HoneyRushAnimator>();
            Assert.True(rush.IsRushing && honey.isSprinting);
            Vector3 posed = hand.position - honey.transform.position;
            // Half a second into the rush, the left hand sits lower and more than 0.2 m further
            // forward, relative to the body, than at rest.
            Assert.True(posed.y < rest.y && posed.z > rest.z + 0.2f);
            Seconds(1f);
            Assert.False(rush.IsRushing);
            // At 21 m/s, an end near 25 m means about 1.2 s of travel.
            Assert.InRange(honey.transform.position.z, 24.8f, 25.7f);
            Assert.Equal(12f, Assert.Single(hits).damageDealt, 3);
            // A single 12 hit, with the enemy ending above 1.5 m and past its 10 m start, shows it
            // was struck once and knocked up and forward.
            Assert.True(enemy.transform.position.y > 1.5f && enemy.transform.position.z > 10f);
        }

        [Fact]
        public void FourLegRushCutShortLeavesTheRushPose()
        {
            CharacterBody honey = Spawn("Four-Leg Rush");
            game.Press("utility");
            Seconds(0.2f);
            // Forcing Idle on the Body machine interrupts the rush, and the pose must still be
            // cleared.
            EntityStateMachine.FindByCustomName(honey.gameObject, "Body").SetNextState(new Idle());
            Seconds(0.04f);
            Assert.False(honey.GetComponent<HoneyRushAnimator>().IsRushing);
        }

        [Fact]
        public void BranchBoomerangPrefersFlyingEnemiesAndHitsOnEachPass()
        {
            Spawn("Branch Boomerang");
            // The flying target is slightly farther away and 4 m up, yet it is struck first,
            // taking 30 on the way out and 30 on the way back.
            CharacterBody standing = Enemy(4f, 15f), flying = Enemy(-4f, 16f, flying: true, y: 4f);
            game.Press("utility");
            Seconds(3f);
            Assert.Same(flying.healthComponent, hits[0].victim);
            Assert.Equal(new[] { 30f, 30f }, hits.Where(h => h.victim == flying.healthComponent).Select(h => h.damageDealt));
            Assert.Empty(Live<HoneyBoomerang>());
        }

        [Fact]
        public void BranchBoomerangTurnsBackAtAWallAndIsGoneWithoutItsOwner()
        {
            CharacterBody honey = Spawn("Branch Boomerang");
            // The wall is centred at z 12 and is 1 m deep, so its near face is at z 11.5.
            game.Wall(new Vector3(0f, 2f, 12f), new Vector3(20f, 4f, 1f));
            game.Press("utility");
            Seconds(0.1f);
            HoneyBoomerang boomerang = Live<HoneyBoomerang>().Single();
            float farthest = 0f;
            for (int i = 0; i < 25; i++)
            {
                Seconds(0.02f);
                farthest = Mathf.Max(farthest, boomerang.transform.position.z);
            }
            // The farthest reach over 0.5 s of sampling stays between 10 m and that face, and the
            // final position is closer than the farthest, so the boomerang turned back.
            Assert.InRange(farthest, 10f, 11.5f);
            Assert.True(boomerang.transform.position.z < farthest);
            Object.DestroyImmediate(honey.gameObject);
            Seconds(0.04f);
            // Once the owner is destroyed, Unity's bool conversion reads false for the removed
            // boomerang.
            Assert.False(boomerang);
        }

        [Fact]
        public void ChestBeatHealsAndBuffsFor8Seconds()
        {
            CharacterBody honey = Spawn();
            game.Damage(50f);
            game.Press("special");
            Seconds(0.1f);
            // 156 is 120 plus 30%, 16.8 is 12 plus 40%, and 9.1 is 7 plus 30%.
            Assert.Equal(new[] { 156f, 16.8f, 9.1f }, new[] { honey.maxHealth, honey.damage, honey.moveSpeed }, Near);
            // 70 left, 36 more with the higher maximum, then 15% of 156.
            Assert.Equal(70f + 36f + 23.4f, honey.healthComponent.health, 3);
            Transform[] bones = honey.GetComponent<ModelLocator>().modelTransform.GetComponentsInChildren<Transform>();
            Transform chest = bones.First(t => t.name == "chest");
            Transform[] hands = { bones.First(t => t.name == "hand.l"), bones.First(t => t.name == "hand.r") };
            float widest = 1f;
            float[] nearest = { 9f, 9f };
            // Forty-six steps of 0.02 s sample the beat pose.
            for (int i = 0; i < 46; i++)
            {
                Seconds(0.02f);
                widest = Mathf.Max(widest, chest.localScale.x);
                // The arms take turns: one hand pounds the chest while the other holds out front.
                float[] reach = hands.Select(h => Vector3.Distance(h.position, chest.position)).ToArray();
                Assert.False(reach[0] < 0.25f && reach[1] < 0.25f);
                nearest = new[] { Mathf.Min(nearest[0], reach[0]), Mathf.Min(nearest[1], reach[1]) };
            }
            // The chest swells by only 3 to 4 percent, each hand comes within 0.2 of it, and the
            // chest scale ends back at exactly 1.
            Assert.InRange(widest, 1.03f, 1.04f);
            Assert.All(nearest, d => Assert.InRange(d, 0f, 0.2f));
            Assert.Equal(1f, chest.localScale.x);
            // About 8.3 s after the cast the buff is gone and the stats are back to 120, 12 and 7.
            Seconds(7.2f);
            Assert.Equal(new[] { 120f, 12f, 7f }, new[] { honey.maxHealth, honey.damage, honey.moveSpeed }, Near);
            Assert.False(honey.HasBuff(HoneyPlugin.ChestBeatBuff));
        }

        [Fact]
        public void BananaEnergyCutsChestBeatsCooldownOnlyWhenChosen()
        {
            foreach ((string passive, float refund) in new[] { ("Banana Energy", 0.3f), ("Thick Fur", 0f) })
            {
                CharacterBody honey = Spawn(passive);
                game.Press("special");
                Seconds(1.1f);
                float before = honey.skillLocator.special.cooldownRemaining;
                game.Press("primary");
                Seconds(0.02f);
                // With Banana Energy, a primary press takes 0.3 s off the special beyond the
                // elapsed 0.02 s; with Thick Fur it takes nothing extra.
                Assert.Equal(before - 0.02f - refund, honey.skillLocator.special.cooldownRemaining, 3);
            }
        }

        [Fact]
        public void ThickFurArmorsBelowHalfHealthOnlyWhenChosen()
        {
            CharacterBody honey = Spawn("Thick Fur");
            game.Damage(60f);
            Seconds(0.02f);
            // 60 damage leaves exactly half of 120, which gives no armor; one more point drops
            // below half and brings 50 armor.
            Assert.Equal(0f, honey.armor);
            game.Damage(1f);
            Seconds(0.02f);
            Assert.Equal(50f, honey.armor);
            game.Heal(100f);
            Seconds(0.02f);
            // Healing back above half removes the buff.
            Assert.False(honey.HasBuff(HoneyPlugin.ThickFurBuff));

            honey = Spawn("Banana Energy");
            game.Damage(100f);
            Seconds(0.02f);
            // The same drop below half gives no armor when Banana Energy is the chosen passive.
            Assert.Equal(0f, honey.armor);
        }
    }
}
