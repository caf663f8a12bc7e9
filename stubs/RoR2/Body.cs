// Stands in for the game's own libraries (RoR2), which can't be had or run here: the character
// body, its health, team, movement and looks, written from the calls that the mod and the host's
// part make.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using R2API;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player = 1, Monster = 2 }

    public struct TeamMask
    {
        private int mask;

        public bool HasTeam(TeamIndex team) => team >= 0 && (mask & (1 << (int)team)) != 0;

        /// <summary>
        /// Every fighting team but the given one: for Player that is Monster.
        /// </summary>
        public static TeamMask GetEnemyTeams(TeamIndex team) =>
            new TeamMask { mask = ((1 << (int)TeamIndex.Player) | (1 << (int)TeamIndex.Monster)) & ~(team >= 0 ? 1 << (int)team : 0) };
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public struct LayerIndex
    {
        public int intVal;

        public LayerMask mask => 1 << intVal;

        public static readonly LayerIndex world = new LayerIndex { intVal = UnityEngine.Physics.WorldLayer };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 14 };
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public Sprite iconSprite;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        /// <summary>
        /// The text added for a token; an unknown token reads as itself.
        /// </summary>
        public static string GetString(string token) => token != null && Strings.TryGetValue(token, out string text) ? text : token;
    }

    public static class Util
    {
        /// <summary>
        /// Every roll draws from here; the host sets a new seed to repeat a run.
        /// </summary>
        public static System.Random rng = new System.Random(0);

        /// <summary>
        /// True with the given chance in percent: 1 is one roll in a hundred, 0 never.
        /// </summary>
        public static bool CheckRoll(float percentChance) => percentChance > 0f && rng.NextDouble() * 100.0 < percentChance;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-12f ? Quaternion.LookRotation(forward) : Quaternion.identity;
    }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor;
        public float baseMaxHealth, levelMaxHealth;
        public float baseRegen, levelRegen;
        public float baseDamage, levelDamage;
        public float baseArmor;
        public float baseMoveSpeed;
        public float baseAttackSpeed = 1f;
        public float baseCrit;
        public int baseJumpCount;
        public float level = 1f;
        public uint skinIndex;
        public bool isSprinting;

        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        private readonly Dictionary<BuffDef, float> buffTimers = new Dictionary<BuffDef, float>();

        public float maxHealth { get; private set; }
        public float damage { get; private set; }
        public float armor { get; private set; }
        public float moveSpeed { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }

        public bool hasEffectiveAuthority => true;
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();

        /// <summary>
        /// Bodies here are 2 m tall with their position at the middle, so the feet are 1 m below
        /// it.
        /// </summary>
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position + Vector3.down * CharacterMotor.HalfHeight;

        private void Awake()
        {
            RecalculateStats();
        }

        private void FixedUpdate()
        {
            foreach (BuffDef buff in buffTimers.Keys.ToArray())
            {
                buffTimers[buff] -= Time.fixedDeltaTime;
                if (buffTimers[buff] > 0f) continue;
                buffTimers.Remove(buff);
                RemoveBuff(buff);
            }
        }

        /// <summary>
        /// Level stats grow by their level values from level 2; the stat hook's bonuses then
        /// multiply: health 120 with +0.3 is 156. A body that gains max health gains the same
        /// health, and one that loses it keeps at most the new maximum.
        /// </summary>
        public void RecalculateStats()
        {
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Collect(this);
            float levels = level - 1f;
            float oldMax = maxHealth;
            maxHealth = (baseMaxHealth + levelMaxHealth * levels) * (1f + args.healthMultAdd);
            damage = (baseDamage + levelDamage * levels) * (1f + args.damageMultAdd);
            armor = baseArmor + args.armorAdd;
            moveSpeed = baseMoveSpeed * (1f + args.moveSpeedMultAdd);
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;

            HealthComponent health = healthComponent;
            if (!health) return;
            if (oldMax <= 0f) health.health = maxHealth;
            else if (health.alive && maxHealth > oldMax) health.health += maxHealth - oldMax;
            health.health = Mathf.Min(health.health, maxHealth);
        }

        public bool RollCrit() => Util.CheckRoll(crit);

        public int GetBuffCount(BuffDef buff) => buff && buffs.TryGetValue(buff, out int count) ? count : 0;
        public bool HasBuff(BuffDef buff) => GetBuffCount(buff) > 0;

        /// <summary>
        /// A buff that can't stack is held once however often it is added.
        /// </summary>
        public void AddBuff(BuffDef buff)
        {
            if (!buff || (!buff.canStack && HasBuff(buff))) return;
            buffs[buff] = GetBuffCount(buff) + 1;
            RecalculateStats();
        }

        public void RemoveBuff(BuffDef buff)
        {
            if (!HasBuff(buff)) return;
            buffs[buff]--;
            RecalculateStats();
        }

        /// <summary>
        /// Held for duration seconds; adding it again while held runs the longer of the two
        /// timers.
        /// </summary>
        public void AddTimedBuff(BuffDef buff, float duration)
        {
            if (!buff) return;
            if (buffTimers.TryGetValue(buff, out float left) && !buff.canStack)
            {
                buffTimers[buff] = Mathf.Max(left, duration);
                return;
            }
            buffTimers[buff] = duration;
            AddBuff(buff);
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;

        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public bool alive => health > 0f;
        public float combinedHealthFraction => fullHealth > 0f ? health / fullHealth : 0f;

        /// <summary>
        /// Only the living heal, and never past full health. Returns what was healed.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(health + amount, fullHealth);
            return health - before;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);

        /// <summary>
        /// A crit doubles the damage and armor scales it by 100 / (100 + armor): 60 against 50
        /// armor takes 40. The force pushes the body's motor.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive) return;
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            amount *= 100f / (100f + (body ? body.armor : 0f));
            float before = health;
            health = Mathf.Max(health - amount, 0f);

            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor) motor.velocity += damageInfo.force / motor.mass;

            GlobalEventManager.ServerDamageDealt(new DamageReport(this, damageInfo, before - health));
        }
    }

    /// <summary>
    /// Walks along moveDirection at the body's move speed while grounded, falls under gravity
    /// otherwise, adds rootMotion once, stops at walls and stands on the floor.
    /// </summary>
    public class CharacterMotor : MonoBehaviour
    {
        internal const float HalfHeight = 1f;
        private const float Radius = 0.5f;

        public Vector3 velocity;
        public Vector3 rootMotion;
        public Vector3 moveDirection;
        public float mass = 100f;

        internal float ungroundTimer;

        public CharacterMotor() { Motor = new KinematicCharacterMotor(this); }

        public KinematicCharacterMotor Motor { get; }
        public bool isGrounded { get; private set; }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            ungroundTimer -= dt;
            CharacterBody body = GetComponent<CharacterBody>();
            if (isGrounded && velocity.y <= 0f)
            {
                Vector3 walk = moveDirection * (body ? body.moveSpeed : 0f);
                velocity = new Vector3(walk.x, 0f, walk.z);
            }
            else
            {
                velocity += UnityEngine.Physics.gravity * dt;
            }

            Vector3 move = velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            Vector3 position = transform.position;
            Vector3 flat = new Vector3(move.x, 0f, move.z);
            if (flat.sqrMagnitude > 0f && UnityEngine.Physics.Raycast(position, flat, out RaycastHit wall, flat.magnitude + Radius,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                flat = flat.normalized * Mathf.Max(wall.distance - Radius, 0f);
            position += flat;

            RaycastHit ground = default;
            isGrounded = move.y <= 0f && ungroundTimer <= 0f && UnityEngine.Physics.Raycast(position, Vector3.down, out ground,
                HalfHeight - move.y + 0.05f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (isGrounded)
            {
                position.y = ground.point.y + HalfHeight;
                velocity.y = 0f;
            }
            else
            {
                position.y += move.y;
            }
            transform.position = position;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
        public Transform targetTransform;

        /// <summary>
        /// Turns the model to face forward, flattened.
        /// </summary>
        private void Update()
        {
            Vector3 flat = new Vector3(forward.x, 0f, forward.z);
            if (targetTransform && flat.sqrMagnitude > 1e-6f) targetTransform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;

        /// <summary>
        /// Aim starts at chest height, half a metre above the body's middle.
        /// </summary>
        public Vector3 aimOrigin => transform.position + Vector3.up * 0.5f;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;

        public TeamIndex teamIndex
        {
            get
            {
                TeamComponent team = healthComponent ? healthComponent.GetComponent<TeamComponent>() : null;
                return team ? team.teamIndex : TeamIndex.None;
            }
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public CharacterBody body;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
        public int currentSkinIndex = -1;

        /// <summary>
        /// A spawned model takes its body's skin.
        /// </summary>
        private void Start()
        {
            CharacterModel model = GetComponent<CharacterModel>();
            if (model && model.body) ApplySkin((int)model.body.skinIndex);
        }

        /// <summary>
        /// An index with no skin is left unapplied.
        /// </summary>
        public void ApplySkin(int skinIndex)
        {
            if (skins != null && skinIndex >= 0 && skinIndex < skins.Length) currentSkinIndex = skinIndex;
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor
    {
        private readonly RoR2.CharacterMotor owner;

        public KinematicCharacterMotor(RoR2.CharacterMotor owner) { this.owner = owner; }

        /// <summary>
        /// Keeps the body off the ground for time seconds, so a launch is not snapped back.
        /// </summary>
        public void ForceUnground(float time = 0.1f) => owner.ungroundTimer = time;
    }
}
