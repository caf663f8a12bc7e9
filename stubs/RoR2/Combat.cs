// Stands in for the game's own libraries (RoR2), which can't be had or run here: blasts, damage,
// target searches and effects, written from the calls that the mod and the host's part make.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType { Generic = 0, Stun1s = 1 << 5 }

    public enum DamageColorIndex { Default }

    public enum AttackerFiltering { Default, NeverHitSelf }

    public struct ProcChainMask
    {
    }

    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageReport(HealthComponent victim, DamageInfo damageInfo, float damageDealt)
        {
            this.victim = victim;
            this.damageInfo = damageInfo;
            this.damageDealt = damageDealt;
        }

        public HealthComponent victim { get; }
        public DamageInfo damageInfo { get; }
        public float damageDealt { get; }
    }

    public class GlobalEventManager
    {
        public static readonly GlobalEventManager instance = new GlobalEventManager();

        /// <summary>
        /// Raised for every hit a health component takes, so the host can report it.
        /// </summary>
        public static event Action<DamageReport> onServerDamageDealt;

        internal static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);

        /// <summary>
        /// Item effects on hit; there are no items here.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
        }

        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageType damageType;
        public float procCoefficient;
        public AttackerFiltering attackerFiltering;

        /// <summary>
        /// Every health component with a hurtbox within radius takes one hit, unless it is on
        /// the blast's team or, with NeverHitSelf, is the attacker. The force pushes away from
        /// the centre, plus bonusForce.
        /// </summary>
        public void Fire()
        {
            HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
            foreach (Collider collider in UnityEngine.Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                if (!health || hurtBox.teamIndex == teamIndex || !hit.Add(health)) continue;
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && health.gameObject == attacker) continue;
                health.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage,
                    crit = crit,
                    position = hurtBox.transform.position,
                    force = (hurtBox.transform.position - position).normalized * baseForce + bonusForce,
                    procCoefficient = procCoefficient,
                    damageType = damageType
                });
            }
        }
    }

    /// <summary>
    /// Finds the main hurtboxes of living bodies on the wanted teams, within a distance and an
    /// angle off searchDirection, optionally in clear sight of the world, the one nearest the
    /// direction first.
    /// </summary>
    public class BullseyeSearch
    {
        public enum SortMode { Angle }

        public TeamMask teamMaskFilter;
        public bool filterByLoS = true;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode;

        private List<HurtBox> candidates = new List<HurtBox>();

        public void RefreshCandidates()
        {
            candidates = UnityEngine.Object.FindObjectsOfType<CharacterBody>()
                .Where(b => b.healthComponent && b.healthComponent.alive && b.teamComponent && teamMaskFilter.HasTeam(b.teamComponent.teamIndex))
                .Select(b => b.GetComponentInChildren<HurtBox>())
                .Where(h => h && InReach(h.transform.position))
                .OrderBy(h => Vector3.Angle(searchDirection, h.transform.position - searchOrigin))
                .ToList();
        }

        private bool InReach(Vector3 point)
        {
            Vector3 to = point - searchOrigin;
            if (to.magnitude > maxDistanceFilter || Vector3.Angle(searchDirection, to) > maxAngleFilter) return false;
            return !filterByLoS || !UnityEngine.Physics.Raycast(searchOrigin, to, out _, to.magnitude, LayerIndex.world.mask);
        }

        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(h => h.healthComponent && h.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public EffectData effectData;
    }

    public static class EffectManager
    {
        /// <summary>
        /// A live copy of the effect at effectData.origin that holds the data; with applyScale
        /// on, the copy is scaled by effectData.scale.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (!component) return;
            component.effectData = effectData;
            if (component.applyScale) effect.transform.localScale = Vector3.one * effectData.scale;
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }

        public enum VFXIntensity { Low, Medium, High }

        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}
