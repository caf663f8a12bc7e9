using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;

namespace HoneyMod
{
    // ---------------------------------------------------------------------------------------------
    // Cast: pull back and throw the boomerang. Travels a fixed distance, curve-homes toward anything
    // it passes, then flies home and hits enemies again on the way back.
    // ---------------------------------------------------------------------------------------------
    public class ThrowBoomerang : EntityStates.BaseSkillState
    {
        public static float DamageCoefficient = 2.5f;
        public static float BaseDuration = 0.35f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            this.duration = BaseDuration / this.attackSpeedStat;

            Ray aim = base.GetAimRay();
            base.StartAimMode(aim, 2f, false);
            base.PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", this.duration, 0f);

            // A single boomerang is spawned on the authority, with its own crit roll.
            if (base.isAuthority)
            {
                // Spawn just ahead of the chest so it doesn't clip the throwing paw.
                ProjectileManager.instance.FireProjectile(
                    HoneyPlugin.BoomerangProjectile,
                    aim.origin + aim.direction * 1f,
                    Util.QuaternionSafeLookRotation(aim.direction),
                    base.gameObject,
                    DamageCoefficient * base.damageStat, 0f,
                    base.RollCrit());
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

    // ---------------------------------------------------------------------------------------------
    // The boomerang projectile. Flies straight out to MaxDistance, turning toward a target when it
    // flies within homing range, then switches to return mode and steers back to the owner. Damages
    // enemies in its path on BOTH passes, once per pass. Destroys itself when it reaches the owner;
    // despawns if its owner is gone.
    // ---------------------------------------------------------------------------------------------
    public class HoneyBoomerang : MonoBehaviour
    {
        public static float OutSpeed = 45f;
        public static float ReturnSpeed = 55f;
        public static float MaxDistance = 38f;
        public static float HitRadius = 2.6f;
        public static float HomingRange = 22f;   // cone + LoS filtered
        public static float HomingAngle = 40f;
        public static float TurnRate = 240f;     // deg/sec
        public static float HitForce = 600f;
        public static float CatchDistance = 2.5f; // how close to the owner's chest counts as caught
        public static float MaxLifetime = 6f;     // safety net for a return trip that never lands

        private ProjectileController controller;
        private ProjectileDamage projectileDamage;
        private TeamFilter teamFilter;

        /// <summary>
        /// The current flight heading, always a unit vector. Steer changes it on the way out; on
        /// the way back it is recomputed toward the owner each tick.
        /// </summary>
        private Vector3 direction;
        /// <summary>
        /// Counts only outbound distance.
        /// </summary>
        private float travelled;
        private float age;
        private bool returning;

        private HurtBox target;
        /// <summary>
        /// Each HealthComponent takes at most one hit per pass, however many hurtboxes it owns.
        /// Steering also ignores anything in this set.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<HealthComponent> hitThisPass =
            new System.Collections.Generic.HashSet<HealthComponent>();

        void Awake()
        {
            this.controller = base.GetComponent<ProjectileController>();
            this.projectileDamage = base.GetComponent<ProjectileDamage>();
            this.teamFilter = base.GetComponent<TeamFilter>();
        }

        void Start()
        {
            // Prefab rotation carries the spawn aim; the effect's local forward is the flight axis.
            this.direction = base.transform.forward;
        }

        void FixedUpdate()
        {
            // Flight, steering and damage all run only on the server.
            if (!NetworkServer.active) return;

            float dt = Time.fixedDeltaTime;
            this.age += dt;

            // Owner is null if there is no controller. The lifetime cap applies on both passes; a
            // missing owner only ends the return pass.
            GameObject owner = this.controller ? this.controller.owner : null;

            // Give up if it's lingered too long or its owner is gone on the way back.
            if (this.age >= MaxLifetime || (this.returning && !owner))
            {
                Destroy(base.gameObject);
                return;
            }

            Vector3 position = base.transform.position;
            Vector3 motion;

            if (!this.returning)
            {
                // Steer runs before the step is built, so this tick's move already uses the new
                // heading.
                Steer(position, dt);
                motion = this.direction * OutSpeed * dt;

                // Wall hit on the way out -> come back early.
                RaycastHit rayHit;
                // The ray reaches 0.3 past this tick's step, so a wall just beyond the step is
                // caught. The boomerang then sits 0.3 short of the wall, and the early return
                // skips damage this tick.
                if (Physics.Raycast(position, this.direction, out rayHit, motion.magnitude + 0.3f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    base.transform.position = rayHit.point - (this.direction * 0.3f);
                    StartReturn();
                    return;
                }

                // The step that crosses MaxDistance is still applied, and the return starts on the
                // next tick. At 45 units/s, 38 units takes about 0.84 s.
                this.travelled += motion.magnitude;
                if (this.travelled >= MaxDistance)
                    StartReturn();
            }
            else
            {
                CharacterBody body = (owner ? owner.GetComponent<CharacterBody>() : null);
                // The return aims for the chest, falling back to the owner's transform.
                Vector3 chest = body ? body.corePosition : (owner ? owner.transform.position : position);
                Vector3 toOwner = chest - position;

                // A catch destroys the boomerang before it moves or deals damage this tick.
                if (toOwner.magnitude <= CatchDistance)
                {
                    Destroy(base.gameObject);
                    return;
                }

                this.direction = toOwner.normalized;
                // The step is clamped to the remaining distance, so it cannot overshoot the chest.
                motion = this.direction * Mathf.Min(ReturnSpeed * dt, toOwner.magnitude);
            }

            base.transform.position = position + motion;
            DealDamage();
        }

        void StartReturn()
        {
            this.returning = true;
            // Dropping the target makes the return a pure chase of the owner.
            this.target = null;
            this.hitThisPass.Clear(); // second pass may re-hit enemies the first pass already did
        }

        void Steer(Vector3 position, float dt)
        {
            this.searchTimer -= dt;
            // A target already hit this pass counts as lost, so the boomerang moves on to a new
            // one after each hit.
            bool targetLost = !this.target || !this.target.healthComponent || !this.target.healthComponent.alive
                              || this.hitThisPass.Contains(this.target.healthComponent);

            // Re-acquire on a short interval, or right away when the target is lost.
            if (targetLost || this.searchTimer <= 0f)
            {
                // Targets are rescanned every 0.1 s even while one is held, so a better-aligned or
                // airborne enemy can take over.
                this.searchTimer = 0.1f;
                this.target = FindTarget(position);
            }

            if (this.target)
            {
                Vector3 toTarget = this.target.transform.position - position;
                // Turning is skipped when the boomerang is within 0.1 of the target, to avoid
                // normalizing a near-zero vector.
                if (toTarget.sqrMagnitude > 0.01f)
                    this.direction = Vector3.RotateTowards(this.direction, toTarget.normalized,
                        TurnRate * Mathf.Deg2Rad * dt, 0f).normalized;
            }
            // No target: keep flying the current bearing.
        }

        float searchTimer;

        // Airborne targets win outright; otherwise take the first grounded target in the cone,
        // sorted by angle to the flight direction.
        HurtBox FindTarget(Vector3 position)
        {
            // Without a team the enemy mask cannot be built, so there is no homing.
            if (!this.teamFilter)
                return null;

            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(this.teamFilter.teamIndex),
                filterByLoS = true,
                searchOrigin = position,
                searchDirection = this.direction,
                maxDistanceFilter = HomingRange,
                maxAngleFilter = HomingAngle,
                sortMode = BullseyeSearch.SortMode.Angle
            };
            // Candidates are gathered first, and the owner is then removed from that list, so this
            // order is required.
            search.RefreshCandidates();
            if (this.controller && this.controller.owner)
                search.FilterOutGameObject(this.controller.owner);

            HurtBox bestGrounded = null;
            foreach (HurtBox candidate in search.GetResults())
            {
                if (!candidate || !candidate.healthComponent || this.hitThisPass.Contains(candidate.healthComponent))
                    continue;

                // Results come sorted by angle, so the first airborne candidate is the
                // best-aligned one. A grounded target is used only when no airborne one is in the
                // cone.
                if (IsAirborne(candidate.healthComponent))
                    return candidate;

                if (!bestGrounded)
                    bestGrounded = candidate;
            }
            // Nothing airborne — settle for the best-aligned grounded target in the cone.
            return bestGrounded;
        }

        /// <summary>
        /// A body without a CharacterMotor counts as airborne. A missing body counts as grounded.
        /// </summary>
        static bool IsAirborne(HealthComponent hc)
        {
            CharacterBody b = hc.body;
            if (!b)
                return false;
            CharacterMotor m = b.characterMotor;
            return !m || !m.isGrounded;
        }

        void DealDamage()
        {
            // Without a team it cannot tell friend from foe, so it deals no damage.
            if (!this.teamFilter)
                return;

            Collider[] hits = Physics.OverlapSphere(
                base.transform.position, HitRadius, LayerIndex.entityPrecise.mask);

            foreach (Collider collider in hits)
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                if (!hurtBox)
                    continue;

                HealthComponent health = hurtBox.healthComponent;
                if (!health || !health.alive || hurtBox.teamIndex == this.teamFilter.teamIndex)
                    continue;

                // Never hit the owner.
                if (this.controller && this.controller.owner && health.gameObject == this.controller.owner)
                    continue;

                if (this.hitThisPass.Contains(health))
                    continue;

                // The target is marked before damage is applied, so it stays excluded even if the
                // hit kills it.
                this.hitThisPass.Add(health);

                // Damage is the projectile's fired value, 2.5 × the damage stat, and is the same
                // on both passes.
                DamageInfo info = new DamageInfo
                {
                    attacker = this.controller ? this.controller.owner : null,
                    inflictor = base.gameObject,
                    damage = this.projectileDamage ? this.projectileDamage.damage : 0f,
                    crit = this.projectileDamage && this.projectileDamage.crit,
                    position = hurtBox.transform.position,
                    force = this.direction * HitForce,
                    procCoefficient = 1f,
                    damageColorIndex = DamageColorIndex.Default,
                    procChainMask = default(ProcChainMask)
                };
                if (this.projectileDamage)
                    info.damageType = this.projectileDamage.damageType;

                health.TakeDamage(info);
                // Damage is applied directly here, so the on-hit events are raised by hand for
                // on-hit effects to run.
                GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
                GlobalEventManager.instance.OnHitAll(info, health.gameObject);

                GameObject hitFx = HitEffect();
                if (hitFx)
                    EffectManager.SpawnEffect(hitFx, new EffectData
                    {
                        origin = hurtBox.transform.position,
                        scale = 1f
                    }, true);
            }
        }

        /// <summary>
        /// The effect is cached statically and shared by every boomerang.
        /// </summary>
        static GameObject hitEffect;
        static bool hitEffectLoaded;

        static GameObject HitEffect()
        {
            if (!hitEffectLoaded)
            {
                // The flag is set before loading, so a failed load is never retried. HitEffect
                // then returns null and no impact effect is spawned.
                hitEffectLoaded = true;
                try
                {
                    // Vanilla omnidirectional impact twinkle — small, not a fireball.
                    hitEffect = UnityEngine.AddressableAssets.Addressables
                        .LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFX.prefab").WaitForCompletion();
                }
                catch { hitEffect = null; }
            }
            return hitEffect;
        }
    }
}
