/*
 * Throws a horizontal fan of peel projectiles, and separately defines a server-only trap. The trap
 * arms after a delay, polls for nearby enemies and explodes on the first one it finds. The
 * throwing state mirrors the banana fan, with one crit roll for all throws and a return to the
 * main state after a delay scaled by attack speed. The trap reads owner, damage, crit and team
 * from the ProjectileController, ProjectileDamage and TeamFilter on its own object. Its blast
 * therefore inherits whatever was set on the projectile it sits on.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace HoneyMod
{
    // ----- Wide throw: spins out a fan of banana peels in the aim direction -----
    public class ThrowBananaPeel : EntityStates.BaseSkillState
    {
        public static int Count = 3;
        public static float Spread = 24f;
        public static float DamageCoefficient = 1f;
        public static float BaseDuration = 0.4f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            this.duration = BaseDuration / this.attackSpeedStat;

            Ray aim = base.GetAimRay();
            base.StartAimMode(aim, 2f, false);
            base.PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", this.duration, 0f);

            if (base.isAuthority)
            {
                bool crit = base.RollCrit();
                for (int i = 0; i < Count; i++)
                {
                    // With the default 3 throws over 24°, t is 0, 0.5 and 1, giving yaw offsets of
                    // -12, 0 and 12° about world up.
                    float t = Count > 1 ? (float)i / (Count - 1) : 0.5f;
                    Vector3 dir = Quaternion.AngleAxis(Mathf.Lerp(-Spread / 2f, Spread / 2f, t), Vector3.up) * aim.direction;
                    ProjectileManager.instance.FireProjectile(
                        HoneyPlugin.BananaPeelProjectile, aim.origin, Util.QuaternionSafeLookRotation(dir),
                        base.gameObject, DamageCoefficient * base.damageStat, 0f, crit);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
                this.outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.Skill;
        }
    }

    // ----- Once armed, it waits and blows when an enemy crosses its trigger radius -----
    public class BananaPeelTrap : MonoBehaviour
    {
        public float ArmTime = 0.5f;     // seconds before it can be tripped
        public float TriggerRadius = 3f;
        public float BlastRadius = 5f;
        /// <summary>
        /// Counted from the first server FixedUpdate; once age reaches it, the object is destroyed
        /// whether or not it was tripped.
        /// </summary>
        public float Lifetime = 15f;

        private float age;
        /// <summary>
        /// Starts at zero, so the first overlap check runs on the first armed step. After that,
        /// checks run every 0.2 s instead of every physics step.
        /// </summary>
        private float checkTimer;
        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private TeamFilter teamFilter;

        void Awake()
        {
            this.controller = base.GetComponent<ProjectileController>();
            this.projectileDamage = base.GetComponent<ProjectileDamage>();
            this.teamFilter = base.GetComponent<TeamFilter>();
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active) return;

            this.age += Time.fixedDeltaTime;
            if (this.age >= Lifetime)
            {
                Destroy(base.gameObject);
                return;
            }
            // Before ArmTime nothing is checked, so an enemy already standing at the landing spot
            // cannot set it off during the first half second.
            if (this.age < ArmTime) return;

            this.checkTimer -= Time.fixedDeltaTime;
            if (this.checkTimer > 0f) return;
            this.checkTimer = 0.2f;

            Collider[] hits = Physics.OverlapSphere(
                base.transform.position, TriggerRadius, LayerIndex.entityPrecise.mask);
            for (int i = 0; i < hits.Length; i++)
            {
                HurtBox hb = hits[i].GetComponent<HurtBox>();
                // Colliders without a HurtBox, or whose health component is missing or dead, are
                // skipped. Hurtboxes on the trap's own team are skipped as well, so anything on
                // another team can trip it.
                if (!hb || !hb.healthComponent || !hb.healthComponent.alive) continue;
                if (hb.teamIndex == this.teamFilter.teamIndex) continue;

                this.Trigger();
                // One enemy is enough, and returning here ends the scan after the first trigger.
                return;
            }
        }

        /// <summary>
        /// Fires the blast with the stored projectile damage and no falloff, so every target inside
        /// BlastRadius takes full damage plus a one-second stun. BlastRadius (5) is wider than
        /// TriggerRadius (3), so enemies beside the one that tripped it are caught too. The owner
        /// is excluded, and the object is destroyed afterwards.
        /// </summary>
        void Trigger()
        {
            new BlastAttack
            {
                // With no controller, the blast has no attacker. With no ProjectileDamage, damage
                // falls to 0 and crit to false.
                attacker = this.controller ? this.controller.owner : null,
                inflictor = base.gameObject,
                teamIndex = this.teamFilter.teamIndex,
                position = base.transform.position,
                radius = this.BlastRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = this.projectileDamage ? this.projectileDamage.damage : 0f,
                baseForce = 300f,
                crit = this.projectileDamage && this.projectileDamage.crit,
                damageType = DamageType.Stun1s,
                procCoefficient = 1f,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            // The explosion visual is optional and is scaled to the blast radius; the damage
            // applies either way.
            if (HoneyPlugin.ExplosionEffect)
            {
                EffectManager.SpawnEffect(HoneyPlugin.ExplosionEffect, new EffectData
                {
                    origin = base.transform.position,
                    scale = this.BlastRadius
                }, true);
            }

            Destroy(base.gameObject);
        }
    }
}
