/*
 * Casts a horizontal fan of Count banana projectiles, then hands control back to the main state
 * after a delay scaled by attack speed. OnEnter does all the work. It sets the delay, turns the
 * body toward the aim and plays the throw gesture. Only the authority rolls one crit for every
 * projectile, fires them and requests the energy refund. FixedUpdate just waits on fixedAge.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using EntityStates;

namespace HoneyMod
{
    // ----- Throw N banana projectiles in a fan -----
    public class BananaBunch : EntityStates.BaseSkillState
    {
        public static int Count = 5;
        public static float Spread = 30f;          // total cone angle, degrees
        public static float DamageCoefficient = 1.5f;
        public static float BaseDuration = 0.4f;
        public static float EnergyRefund = 1f;      // energy handed back on each throw

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // At the default 0.4 s and an attack speed of 2, the cast lasts 0.2 s before
            // FixedUpdate ends it.
            this.duration = BaseDuration / this.attackSpeedStat;

            Ray aim = base.GetAimRay();
            base.StartAimMode(aim, 2f, false);
            base.PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", this.duration, 0f);

            if (base.isAuthority)
            {
                bool crit = base.RollCrit();

                for (int i = 0; i < Count; i++)
                {
                    // t spreads the throws evenly from 0 to 1, and Lerp maps it onto the cone.
                    // With 5 throws over 30°, the yaw offsets are -15, -7.5, 0, 7.5 and 15° about
                    // world up. A single throw gets t = 0.5, which is straight ahead.
                    float t = Count > 1 ? (float)i / (Count - 1) : 0.5f;
                    Vector3 dir = Quaternion.AngleAxis(Mathf.Lerp(-Spread / 2f, Spread / 2f, t), Vector3.up) * aim.direction;
                    // The 100f argument is the launch force; damage is the coefficient times the
                    // caster's damage stat.
                    ProjectileManager.instance.FireProjectile(
                        HoneyPlugin.BananaProjectile,
                        aim.origin,
                        Util.QuaternionSafeLookRotation(dir),
                        base.gameObject,
                        DamageCoefficient * base.damageStat, 100f,
                        crit);
                }

                // Called once per cast, after the loop, so the amount refunded does not grow with
                // Count.
                HoneyPlugin.BananaEnergyRefund(base.characterBody, EnergyRefund);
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
}
