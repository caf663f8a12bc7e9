/*
 * Drives the body along a flattened heading for a fixed duration, forcing sprint and the rush
 * animation, and repeatedly blasts just ahead of it. OnEnter picks the heading from held movement,
 * falling back to facing and then to world forward. Each authority FixedUpdate eases the heading
 * toward new input, adds root motion along it and turns the body to face it. On a timer it also
 * fires a blast that throws enemies up and forward. OnExit clears the animator flag that OnEnter
 * set.
 */
using RoR2;
using UnityEngine;

namespace HoneyMod
{
    // ----- Utility: four-leg dash that bulldozes everything it runs into -----
    public class FourLegRush : EntityStates.BaseSkillState
    {
        public static float Duration = 1.2f;
        public static float SpeedMultiplier = 3f;
        public static float HitInterval = 0.3f;
        public static float HitDamageCoefficient = 1f;
        public static float HitRadius = 3.5f;
        public static float LaunchUpForce = 2400f;   // vertical — the AoE GROUPS enemies up
        public static float LaunchForwardForce = 1500f; // forward bias so the hop mostly carries them along, not at the player

        private Vector3 rushDirection;
        /// <summary>
        /// Starts at zero, so the first blast fires on the first authority FixedUpdate; later
        /// blasts follow roughly every HitInterval seconds.
        /// </summary>
        private float hitTimer;
        private HoneyRushAnimator rushAnimator;

        public override void OnEnter()
        {
            base.OnEnter();

            if (base.isAuthority)
            {
                // Only the authority chooses the heading, and only it uses rushDirection later,
                // because FixedUpdate returns early everywhere else.
                this.rushDirection = Flat(base.inputBank.moveVector);
                if (this.rushDirection == Vector3.zero)
                    this.rushDirection = Flat(base.characterDirection.forward);
                if (this.rushDirection == Vector3.zero)
                    this.rushDirection = Vector3.forward;
            }

            // Sprint is forced on every machine here, but FixedUpdate re-asserts it only on the
            // authority.
            base.characterBody.isSprinting = true;

            this.rushAnimator = base.gameObject.GetComponent<HoneyRushAnimator>();
            if (this.rushAnimator)
                this.rushAnimator.SetRushing(true);
        }

        public override void OnExit()
        {
            if (this.rushAnimator)
                this.rushAnimator.SetRushing(false);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!base.isAuthority) return;

            // Soft steering: ease toward held input, but keep most of the commitment.
            Vector3 moveDir = Flat(base.inputBank.moveVector);
            if (moveDir != Vector3.zero)
                this.rushDirection = Vector3.Slerp(this.rushDirection, moveDir, 0.15f).normalized;

            // Distance per step is moveSpeed × SpeedMultiplier × dt. At 7 m/s and 0.02 s steps
            // that is 0.42 m, an effective 21 m/s.
            base.characterMotor.rootMotion += this.rushDirection * this.moveSpeedStat * SpeedMultiplier * Time.fixedDeltaTime;
            base.characterDirection.forward = this.rushDirection;
            base.characterBody.isSprinting = true;

            this.hitTimer -= Time.fixedDeltaTime;
            if (this.hitTimer <= 0f)
            {
                this.hitTimer = HitInterval;
                // Slightly ahead of the chest so it hits what's in front, not what's underfoot.
                HoneyPlugin.DoBlast(base.characterBody, base.characterBody.corePosition + this.rushDirection * 1.5f,
                    HitRadius, HitDamageCoefficient, 0f, (this.rushDirection * LaunchForwardForce) + (Vector3.up * LaunchUpForce), DamageType.Generic, false);
            }

            if (base.fixedAge >= Duration)
                this.outer.SetNextStateToMain();
        }

        static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            // Vectors shorter than 0.1 after flattening count as no input and come back as zero,
            // which callers treat as fall back or don't steer. For example, (0.05, 0.9, 0.05)
            // flattens to a length of about 0.07 and returns zero.
            return v.sqrMagnitude > 0.01f ? v.normalized : Vector3.zero;
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
