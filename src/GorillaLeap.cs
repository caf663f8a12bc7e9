using RoR2;
using UnityEngine;

namespace HoneyMod
{
    // ----- Utility: gorilla-dunk leap. Hold through the air; slam down for damage on landing. -----
    public class GorillaLeap : EntityStates.BaseSkillState
    {
        public static float ForwardSpeed = 26f;
        public static float UpwardSpeed = 22f;
        public static float LandDamageCoefficient = 3f;
        public static float LandRadius = 7f;
        public static float MaxDuration = 3f;

        // Min air time before a landing counts, so the leap doesn't detonate the instant it
        // leaves the ground (or while sliding down a slope).
        private const float MinAirTime = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();

            if (base.isAuthority && base.characterMotor)
            {
                // Only the horizontal part of the aim is used. Looking almost straight up or down
                // flattens it below 0.01 sqrMagnitude, so the body's facing is used instead.
                Vector3 dir = base.inputBank ? base.inputBank.aimDirection : base.transform.forward;
                dir.y = 0f;
                dir = dir.sqrMagnitude > 0.01f ? dir.normalized : base.characterDirection.forward;

                // Unground first so the launch velocity takes effect right away.
                base.characterMotor.Motor.ForceUnground(0.1f);
                // 26 forward and 22 up give a launch speed of about 34 units/s.
                base.characterMotor.velocity = dir * ForwardSpeed + Vector3.up * UpwardSpeed;
                base.characterDirection.forward = dir;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority) return;

            // The MinAirTime gate comes first. Without it, the still-grounded launch tick would
            // count as a landing and slam at once.
            if (base.fixedAge >= MinAirTime && base.characterMotor && base.characterMotor.isGrounded)
            {
                // Slam on landing, with the stock blast visual.
                HoneyPlugin.DoBlast(base.characterBody, base.characterBody.footPosition,
                    LandRadius, LandDamageCoefficient, 500f, Vector3.up * 800f, DamageType.Generic, true);

                this.outer.SetNextStateToMain();
                return;
            }
            // With no landing within 3 s the state ends without a slam.
            if (base.fixedAge >= MaxDuration)
                this.outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
