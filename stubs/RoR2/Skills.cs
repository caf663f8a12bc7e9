// Stands in for the game's own libraries (RoR2, RoR2.Skills and EntityStates), which can't be had
// or run here: skill slots, skill definitions and the state machines that run them, written from
// the calls that the mod and the host's part make.
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public InterruptPriority interruptPriority;
        public bool isCombatSkill;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation;
        public bool canceledFromSprinting;
        public bool beginSkillCooldownOnSkillEnd;
        public bool fullRestockOnAssign;
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants;

        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public Node(string name, bool isFolder, Node parent = null)
            {
            }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
    }

    /// <summary>
    /// One skill slot: its family, the variant the loadout chose (the first unless the host sets
    /// another), its stock and its recharge.
    /// </summary>
    public class GenericSkill : MonoBehaviour
    {
        [SerializeField]
        private SkillFamily _skillFamily = null;
        public string skillName;

        private SkillDef baseSkill;
        private float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;

        public SkillDef skillDef => baseSkill ? baseSkill
            : _skillFamily && _skillFamily.variants != null && _skillFamily.variants.Length > 0 ? _skillFamily.variants[0].skillDef : null;

        public int stock { get; private set; }
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;

        /// <summary>
        /// Seconds until the next stock; 0 while the slot is full.
        /// </summary>
        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;

        private void Awake()
        {
            stock = maxStock;
        }

        private void FixedUpdate()
        {
            RunRecharge(Time.fixedDeltaTime);
        }

        public void SetBaseSkill(SkillDef skill)
        {
            baseSkill = skill;
            if (skill && skill.fullRestockOnAssign)
            {
                stock = maxStock;
                rechargeStopwatch = 0f;
            }
        }

        /// <summary>
        /// Advances the recharge by seconds while the slot is short of stock: a 20 s cooldown
        /// run for 0.3 s has 19.7 s left.
        /// </summary>
        public void RunRecharge(float seconds)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += seconds;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch -= finalRechargeInterval;
            stock = Mathf.Min(stock + skillDef.rechargeStock, maxStock);
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        /// <summary>
        /// With enough stock, and when the named state machine lets the skill's priority
        /// interrupt it, queues a new activation state there and spends the stock.
        /// </summary>
        public bool ExecuteIfReady()
        {
            SkillDef skill = skillDef;
            if (!skill || stock < skill.requiredStock) return false;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, skill.activationStateMachineName);
            if (!machine || !machine.CanInterruptState(skill.interruptPriority)) return false;
            machine.SetNextState((EntityState)Activator.CreateInstance(skill.activationState.stateType));
            stock -= skill.stockToConsume;
            CharacterBody body = GetComponent<CharacterBody>();
            if (skill.cancelSprintingOnActivation && body) body.isSprinting = false;
            return true;
        }
    }

    /// <summary>
    /// Runs one state at a time. A next state takes over at the machine's next FixedUpdate, the
    /// old one's OnExit running first.
    /// </summary>
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType;

        private EntityState nextState;

        public EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (machine.customName == customName) return machine;
            return null;
        }

        private void Start()
        {
            if (state == null && nextState == null) SetNextStateToMain();
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                EntityState entering = nextState;
                nextState = null;
                SetState(entering);
            }
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        public void SetState(EntityState newState)
        {
            state?.OnExit();
            newState.outer = this;
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newState)
        {
            newState.outer = this;
            nextState = newState;
        }

        public void SetNextStateToMain() => SetNextState((EntityState)Activator.CreateInstance(mainStateType.stateType));

        /// <summary>
        /// A priority at or above what the coming (else the current) state asks for interrupts it.
        /// </summary>
        public bool CanInterruptState(InterruptPriority priority)
        {
            EntityState blocking = nextState ?? state;
            return blocking == null || blocking.GetMinimumInterruptPriority() <= priority;
        }
    }
}

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }

        public Type stateType { get; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        protected float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        protected CharacterBody characterBody => gameObject.GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => gameObject.GetComponent<HealthComponent>();
        protected CharacterMotor characterMotor => gameObject.GetComponent<CharacterMotor>();
        protected CharacterDirection characterDirection => gameObject.GetComponent<CharacterDirection>();
        protected InputBankTest inputBank => gameObject.GetComponent<InputBankTest>();
        protected bool isAuthority => !characterBody || characterBody.hasEffectiveAuthority;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        /// <summary>
        /// There are no animations here, so this does nothing.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
        }
    }

    /// <summary>
    /// Reads the body's stats once, on entry.
    /// </summary>
    public class BaseState : EntityState
    {
        protected float damageStat;
        protected float attackSpeedStat;
        protected float moveSpeedStat;
        protected float critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            moveSpeedStat = characterBody.moveSpeed;
            critStat = characterBody.crit;
        }

        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);

        protected bool RollCrit() => Util.CheckRoll(critStat);

        /// <summary>
        /// There is no camera here, so this does nothing.
        /// </summary>
        protected void StartAimMode(Ray aimRay, float duration = 3f, bool snap = false)
        {
        }
    }

    public class BaseSkillState : BaseState
    {
    }

    public class Idle : EntityState
    {
    }

    /// <summary>
    /// The body's resting state: it walks where the player moves and faces where the player aims.
    /// </summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor && inputBank) characterMotor.moveDirection = inputBank.moveVector;
            if (characterDirection && inputBank) characterDirection.forward = inputBank.aimDirection;
        }

        public override void OnExit()
        {
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }
    }
}
