// Stands in for the game's own libraries (RoR2.Projectile), which can't be had or run here: the
// projectile parts the mod's projectiles are cloned from, written from the calls that the mod and
// the host's part make.
using System.Linq;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// Spawns a live copy of the prefab at the pose given and hands it its owner, the owner's
        /// team, damage, force and crit; a speedOverride of 0 or more replaces its speed.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force,
            bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            GameObject projectile = Object.Instantiate(prefab, position, rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller) controller.owner = owner;
            TeamFilter filter = projectile.GetComponent<TeamFilter>();
            TeamComponent team = owner ? owner.GetComponent<TeamComponent>() : null;
            if (filter) filter.teamIndex = team ? team.teamIndex : TeamIndex.None;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            if (projectileDamage)
            {
                projectileDamage.damage = damage;
                projectileDamage.force = force;
                projectileDamage.crit = crit;
            }
            ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && speedOverride >= 0f) simple.desiredForwardSpeed = speedOverride;
        }
    }

    /// <summary>
    /// Spawns a copy of the ghost prefab that follows the projectile and goes with it.
    /// </summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public bool allowPrediction = true;
        public GameObject owner;

        public ProjectileGhostController ghost { get; private set; }

        private void Start()
        {
            if (!ghostPrefab) return;
            ghost = Instantiate(ghostPrefab, transform.position, transform.rotation).GetComponent<ProjectileGhostController>();
            if (ghost) ghost.authorityTransform = transform;
        }

        private void OnDestroy()
        {
            if (ghost) Destroy(ghost.gameObject);
        }
    }

    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        private void Update()
        {
            if (!authorityTransform) return;
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }

    /// <summary>
    /// Sends the projectile along its forward at desiredForwardSpeed when it starts, and removes
    /// it after lifetime seconds.
    /// </summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        private float age;

        private void Start()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body) body.velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public float force;
        public bool crit;
        public DamageType damageType;
    }

    public class ProjectileNetworkTransform : MonoBehaviour
    {
    }

    /// <summary>
    /// Blasts when the projectile touches the world (with destroyOnWorld) or a living enemy
    /// (with destroyOnEnemy), after lifetimeAfterImpact when timerAfterImpact is on, or at its
    /// lifetime; the blast uses its settings and impactEffect, and the projectile is gone.
    /// </summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject impactEffect;
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public bool timerAfterImpact;
        public float lifetimeAfterImpact;
        public float lifetime;

        private float age, impactAge;
        private bool impacted;
        private Vector3 lastPosition;

        private void Awake()
        {
            lastPosition = transform.position;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (impacted) impactAge += Time.fixedDeltaTime;
            if (age >= lifetime || (impacted && impactAge >= lifetimeAfterImpact)) Detonate();
        }

        /// <summary>
        /// A touch counts once the bodies have moved, where the engine reports a collision; with
        /// no timer after impact, the blast comes in that step.
        /// </summary>
        private void OnPhysicsStep()
        {
            if (!impacted && (impacted = Touches()) && !timerAfterImpact) Detonate();
            lastPosition = transform.position;
        }

        /// <summary>
        /// Checks the whole way moved since the last step, in steps no longer than the
        /// projectile's own size, so a fast one does not pass through a target.
        /// </summary>
        private bool Touches()
        {
            Collider own = GetComponent<Collider>();
            float reach = (own ? own.Reach : 0f) + 0.05f;
            TeamFilter filter = GetComponent<TeamFilter>();
            Vector3 path = transform.position - lastPosition;
            int steps = Mathf.FloorToInt(path.magnitude / reach) + 1;
            for (int i = 1; i <= steps; i++)
            {
                Collider[] touched = UnityEngine.Physics.OverlapSphere(lastPosition + path * ((float)i / steps), reach,
                    LayerIndex.world.mask | LayerIndex.entityPrecise.mask);
                if (destroyOnWorld && touched.Any(c => c.gameObject.layer == LayerIndex.world.intVal)) return true;
                if (destroyOnEnemy && touched.Select(c => c.GetComponent<HurtBox>()).Any(h => h && h.healthComponent
                    && h.healthComponent.alive && (!filter || h.teamIndex != filter.teamIndex))) return true;
            }
            return false;
        }

        private void Detonate()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            TeamFilter filter = GetComponent<TeamFilter>();
            new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = filter ? filter.teamIndex : TeamIndex.None,
                position = transform.position,
                radius = blastRadius,
                falloffModel = falloffModel,
                baseDamage = projectileDamage ? projectileDamage.damage * blastDamageCoefficient : 0f,
                baseForce = projectileDamage ? projectileDamage.force : 0f,
                crit = projectileDamage && projectileDamage.crit,
                damageType = projectileDamage ? projectileDamage.damageType : DamageType.Generic,
                procCoefficient = blastProcCoefficient,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
            if (impactEffect)
                EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            Destroy(gameObject);
        }
    }
}
