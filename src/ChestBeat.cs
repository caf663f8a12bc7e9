/*
 * Plays the chest-beat animation if the body carries the animator component, then applies the
 * timed buff and the instant heal. It returns to the main state after one second. The buff and
 * heal run only where NetworkServer.active is true, while leaving the state is decided by the
 * authority.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HoneyMod
{
    // ---------------------------------------------------------------------------------------------
    // Cast: pound the chest. Heals 15% of max HP at once and grants the chest-beat buff for 8s.
    // The skill itself does no damage.
    // ---------------------------------------------------------------------------------------------
    public class ChestBeat : EntityStates.BaseSkillState
    {
        public const float BuffDuration = 8f;
        public const float MoveSpeedBonus = 0.30f;
        public const float HealthBonus = 0.30f;
        public const float DamageBonus = 0.40f;
        public const float HealFraction = 0.15f;

        private const float Duration = 1f;
        /// <summary>
        /// Initialised from Duration, so by default the animation length matches the time before
        /// SetNextStateToMain.
        /// </summary>
        public static float AnimationDuration = Duration;

        public override void OnEnter()
        {
            base.OnEnter();

            HoneyChestBeatAnimator anim = base.gameObject.GetComponent<HoneyChestBeatAnimator>();
            // The animator component is optional; without it the buff and heal still apply.
            if (anim)
                anim.Play(AnimationDuration);

            if (NetworkServer.active)
            {
                base.characterBody.AddTimedBuff(HoneyPlugin.ChestBeatBuff, BuffDuration);
                base.healthComponent.HealFraction(HealFraction, default(ProcChainMask));
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= Duration)
                this.outer.SetNextStateToMain();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // PrioritySkill means requests at the ordinary Skill priority cannot cut the
            // one-second cast short.
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
