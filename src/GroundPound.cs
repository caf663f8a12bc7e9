using RoR2;
using UnityEngine;

namespace HoneyMod
{
    // ----- Secondary: slam at the feet; boom on impact -----
    public class GroundPound : EntityStates.BaseSkillState
    {
        public static float DamageCoefficient = 4f;   // big chunk on the slam
        public static float Radius = 8f;
        public static float LaunchForce = 1600f;
        public static float BaseDuration = 0.5f;
        public static float VanillaBoomScale = 0.35f; // keep the stock boom small next to the burst

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // The state length scales with attack speed. The slam itself happens in OnEnter.
            this.duration = BaseDuration / this.attackSpeedStat;

            if (base.isAuthority)
            {
                // The slam lands at the feet, not at the aim point, so aiming has no effect on
                // where it hits.
                Vector3 impact = base.characterBody.footPosition;

                // With a burst effect, blast damage-only and play the burst instead of the stock boom.
                bool hasBurst = HoneyPlugin.PoundBurstEffect;
                // The last argument is the inverse of hasBurst, so DoBlast's own visual flag and
                // the burst branch below never both ask for an effect.
                HoneyPlugin.DoBlast(base.characterBody, impact, Radius, DamageCoefficient, 600f,
                    Vector3.up * LaunchForce, DamageType.Generic, !hasBurst);

                if (hasBurst)
                {
                    EffectManager.SpawnEffect(HoneyPlugin.PoundBurstEffect, new EffectData
                    {
                        origin = impact,
                        scale = Radius
                    }, true);

                    // Keep a smaller fiery boom on top of the puff, so impacts still read as explosive.
                    if (HoneyPlugin.ExplosionEffect)
                        EffectManager.SpawnEffect(HoneyPlugin.ExplosionEffect, new EffectData
                        {
                            origin = impact,
                            scale = Radius * VanillaBoomScale
                        }, true);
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
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
