/*
 * Builds and registers a playable gorilla survivor by cloning the game's Commando body and display
 * prefabs, then replacing their skill families, projectiles, buffs, language tokens and stat hooks
 * during plugin Awake. Awake runs its steps in a fixed order because later steps read static
 * fields that earlier ones fill: skills need the body's SkillLocator, and projectiles and effects
 * are cloned before any state fires them. Skill states such as ThrowBanana read these static
 * prefabs and call the shared helpers BananaEnergyRefund and DoBlast. The banana toss projectile
 * carries HoneyProximityFuse, which on the server detonates the banana early when an enemy hurtbox
 * comes within range and reproduces the projectile's own explosion.
 */
using BepInEx;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using EntityStates;
using Projectile = RoR2.Projectile;

namespace HoneyMod
{
    /// <summary>
    /// The dependency attributes make BepInEx load the listed R2API modules before this plugin, so
    /// PrefabAPI, LanguageAPI, RecalculateStatsAPI and ContentAddition are usable when Awake runs.
    /// </summary>
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.skins")]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class HoneyPlugin : BaseUnityPlugin
    {
        public const string PluginAuthor = "YourName";
        public const string PluginName = "HoneyMod";
        public const string PluginGUID = "com.YourName.honey";
        public const string PluginVersion = "0.5.1";

        /// <summary>
        /// Every language token is this prefix plus a key, so the token names built in CreateSkill
        /// and the keys passed to LanguageAPI in AddLanguage must use the same prefix to match; for
        /// example the key BANANA gives the name token Prefix + "BANANA_NAME".
        /// </summary>
        public const string Prefix = "YOURNAME_HONEY_";

        /// <summary>
        /// Name given to the extra GenericSkill that holds the passive choice; HasPassive finds
        /// that slot by comparing skillName with this value, so both sides must use this constant.
        /// </summary>
        public const string PassiveSlotName = "HoneyPassive";

        /// <summary>
        /// Blast radius of the tossed banana, used by its impact explosion and as the fallback
        /// radius in HoneyProximityFuse.Detonate; it is larger than the 1.6 proximity radius, so an
        /// enemy close enough to trigger the fuse is inside the blast.
        /// </summary>
        public const float BananaTossBlastRadius = 4f;
        public const float BananaTossProximityRadius = 1.6f;

        /// <summary>
        /// Flat armor that HookStats adds while the Thick Fur buff is active; ThickFurThreshold is
        /// a health fraction, 0.5 being the 50% named in the Thick Fur description.
        /// </summary>
        public const float ThickFurArmor = 50f;
        public const float ThickFurThreshold = 0.5f;

        /// <summary>
        /// These statics are filled once in Awake and read from skill states and components; each
        /// stays null when the step that creates it is skipped or fails.
        /// </summary>
        public static GameObject HoneyBody;
        public static GameObject HoneyDisplay;
        public static GameObject BananaProjectile;
        public static GameObject BananaTossProjectile;
        public static GameObject BoomerangProjectile;
        public static GameObject BananaPeelProjectile;
        public static GameObject ExplosionEffect;
        public static GameObject PoundBurstEffect;

        public static BuffDef ChestBeatBuff;
        public static BuffDef ThickFurBuff;

        public static SkillDef BananaEnergyPassive;
        public static SkillDef ThickFurPassive;

        /// <summary>
        /// Handle to GenericSkill's non-public _skillFamily field, which SetVariants writes to swap
        /// a slot's family; it is null when reflection cannot find the field.
        /// </summary>
        private static System.Reflection.FieldInfo skillFamilyField;

        public void Awake()
        {
            // The lookup comes first because every step that calls SetVariants depends on it.
            skillFamilyField = typeof(GenericSkill)
                .GetField("_skillFamily", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            CreateBody();
            CreateDisplay();
            // Without the field SetVariants would throw on a null FieldInfo, so skills,
            // projectiles, buffs and the components that depend on them are skipped together and
            // only an error is logged; the body then keeps the Commando skill families it was
            // cloned with.
            if (skillFamilyField != null)
            {
                CreateProjectiles();
                CreateBuffs();
                SetupSkills();
                HoneyBody.AddComponent<HoneyPassiveController>();
                HoneyAssets.Apply(this);
                HoneyGorilla.Apply();
                HoneySkins.Setup();
            }
            else
            {
                Logger.LogError("GenericSkill._skillFamily bulunamadi; yetenekler eklenmedi.");
            }
            // Language, survivor registration and the stat hook run in both branches, so the
            // survivor is still registered and HookStats has to cope with buffs that were never
            // created.
            AddLanguage();
            RegisterSurvivor();
            HookStats();

            Logger.LogInfo("Honey loaded!");
        }

        private void CreateBody()
        {
            // The Commando prefab is loaded synchronously with WaitForCompletion and cloned, so
            // its model, skill slots and state machines are inherited and only the values below
            // are overridden.
            HoneyBody = PrefabAPI.InstantiateClone(
                Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion(),
                "HoneyBody");

            CharacterBody body = HoneyBody.GetComponent<CharacterBody>();
            body.baseNameToken = Prefix + "NAME";
            body.subtitleNameToken = Prefix + "SUBTITLE";
            body.bodyColor = new Color(1f, 0.76f, 0.15f);

            // Per-level values add on top of the base: 120 health with 36 per level gives 156 at
            // level 2 and 192 at level 3 before items, and damage goes 12, 14.4, 16.8 the same
            // way.
            body.baseMaxHealth = 120f;
            body.levelMaxHealth = 36f;
            body.baseRegen = 1f;
            body.levelRegen = 0.2f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseArmor = 0f;
            body.baseMoveSpeed = 7f;
            body.baseJumpCount = 1;
        }

        private void CreateDisplay()
        {
            // The third argument false clones the display prefab without network registration;
            // this copy is only assigned as the survivor's displayPrefab.
            HoneyDisplay = PrefabAPI.InstantiateClone(
                Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoDisplay.prefab").WaitForCompletion(),
                "HoneyDisplay", false);
        }

        private void SetupSkills()
        {
            // Each state type is registered with ContentAddition so the
            // SerializableEntityStateType values created in CreateSkill can be resolved by the
            // game's entity state catalog.
            ContentAddition.AddEntityState<ThrowBanana>(out _);
            ContentAddition.AddEntityState<ThrowBananaPeel>(out _);
            ContentAddition.AddEntityState<GroundPound>(out _);
            ContentAddition.AddEntityState<BananaBunch>(out _);
            ContentAddition.AddEntityState<GorillaLeap>(out _);
            ContentAddition.AddEntityState<FourLegRush>(out _);
            ContentAddition.AddEntityState<ThrowBoomerang>(out _);
            ContentAddition.AddEntityState<ChestBeat>(out _);

            SkillLocator locator = HoneyBody.GetComponent<SkillLocator>();

            // Icons are read before any SetVariants call, while each slot still holds the Commando
            // family it was cloned with, so each new skill borrows the Commando icon of the
            // matching slot.
            Sprite primaryIcon = IconOf(locator.primary);
            Sprite secondaryIcon = IconOf(locator.secondary);
            Sprite utilityIcon = IconOf(locator.utility);
            Sprite specialIcon = IconOf(locator.special);

            // The arguments are internal name, state type, token key, cooldown in seconds,
            // interrupt priority, mustKeyPress, state machine name and icon; the primary has
            // cooldown 0 and mustKeyPress false, so holding the button keeps firing.
            SkillDef thrown = CreateSkill("HoneyThrowBanana", typeof(ThrowBanana),
                "BANANA", 0f, InterruptPriority.Any, false, "Weapon", primaryIcon);
            SetVariants(locator.primary, thrown);

            SkillDef peel = CreateSkill("HoneyBananaPeel", typeof(ThrowBananaPeel),
                "PEEL", 8f, InterruptPriority.Skill, true, "Weapon", secondaryIcon);
            // The stunning keyword token makes the tooltip show that keyword next to the
            // description.
            peel.keywordTokens = new[] { "KEYWORD_STUNNING" };
            SkillDef pound = CreateSkill("HoneyGroundPound", typeof(GroundPound),
                "POUND", 6f, InterruptPriority.Skill, true, "Weapon", secondaryIcon);
            SkillDef bunch = CreateSkill("HoneyBananaBunch", typeof(BananaBunch),
                "BUNCH", 5f, InterruptPriority.Skill, true, "Weapon", secondaryIcon);
            SetVariants(locator.secondary, peel, pound, bunch);

            // Leap and Rush run on the state machine named Body, while the other skills use the
            // one named Weapon, so they do not share a state machine with the weapon skills.
            SkillDef leap = CreateSkill("HoneyGorillaLeap", typeof(GorillaLeap),
                "LEAP", 7f, InterruptPriority.PrioritySkill, true, "Body", utilityIcon);
            SkillDef rush = CreateSkill("HoneyFourLegRush", typeof(FourLegRush),
                "RUSH", 6f, InterruptPriority.PrioritySkill, true, "Body", utilityIcon);
            SkillDef boomerang = CreateSkill("HoneyBranchBoomerang", typeof(ThrowBoomerang),
                "BOOMERANG", 5f, InterruptPriority.Skill, true, "Weapon", utilityIcon);
            SetVariants(locator.utility, leap, rush, boomerang);

            SkillDef chestBeat = CreateSkill("HoneyChestBeat", typeof(ChestBeat),
                "CHESTBEAT", 20f, InterruptPriority.PrioritySkill, true, "Weapon", specialIcon);
            SetVariants(locator.special, chestBeat);

            BananaEnergyPassive = CreatePassive("HoneyBananaEnergy", "PASSIVE_ENERGY", specialIcon);
            ThickFurPassive = CreatePassive("HoneyThickFur", "PASSIVE_FUR", utilityIcon);

            // An extra GenericSkill is added to the body as the passive slot; it receives the two
            // passive defs as variants, and HasPassive later finds it by PassiveSlotName.
            GenericSkill passive = HoneyBody.AddComponent<GenericSkill>();
            passive.skillName = PassiveSlotName;
            SetVariants(passive, BananaEnergyPassive, ThickFurPassive);
        }

        private static Sprite IconOf(GenericSkill slot)
        {
            // Unity's implicit bool checks treat missing slots and families as false, so a missing
            // slot or an empty family yields a null icon instead of an exception.
            if (slot && slot.skillFamily && slot.skillFamily.variants.Length > 0)
            {
                return slot.skillFamily.variants[0].skillDef.icon;
            }

            return null;
        }

        private SkillDef CreateSkill(string internalName, System.Type state, string tokenKey, float cooldown,
            InterruptPriority priority, bool mustKeyPress, string stateMachine, Sprite icon)
        {
            // Every skill gets one charge that recharges one at a time, and fullRestockOnAssign
            // refills it when the skill is assigned to a slot.
            SkillDef skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.name = internalName;
            skill.skillName = internalName;
            skill.skillNameToken = Prefix + tokenKey + "_NAME";
            skill.skillDescriptionToken = Prefix + tokenKey + "_DESCRIPTION";
            skill.icon = icon;

            // The state type must be registered in SetupSkills for this wrapped type to resolve
            // when the skill activates.
            skill.activationState = new SerializableEntityStateType(state);
            skill.activationStateMachineName = stateMachine;
            skill.baseRechargeInterval = cooldown;
            skill.baseMaxStock = 1;
            skill.rechargeStock = 1;
            skill.requiredStock = 1;
            skill.stockToConsume = 1;
            skill.interruptPriority = priority;
            skill.isCombatSkill = true;
            skill.mustKeyPress = mustKeyPress;
            // Activating any of these skills stops sprinting, but sprinting does not cancel a
            // running skill; the cooldown starts at activation because
            // beginSkillCooldownOnSkillEnd is false.
            skill.cancelSprintingOnActivation = true;
            skill.canceledFromSprinting = false;
            skill.beginSkillCooldownOnSkillEnd = false;
            skill.fullRestockOnAssign = true;

            ContentAddition.AddSkillDef(skill);
            return skill;
        }

        // Passives behave like toggles: the slot always runs an idle state and
        // the skill def decides what it actually does.
        private SkillDef CreatePassive(string internalName, string tokenKey, Sprite icon)
        {
            // The passive is an ordinary skill def running EntityStates.Idle on the Weapon machine
            // with no cooldown; the two overrides below keep it from counting as a combat skill or
            // ending a sprint.
            SkillDef passive = CreateSkill(internalName, typeof(EntityStates.Idle),
                tokenKey, 0f, InterruptPriority.Any, true, "Weapon", icon);
            passive.isCombatSkill = false;
            passive.cancelSprintingOnActivation = false;
            return passive;
        }

        /// <summary>
        /// defs must hold at least one entry, since the family is named after defs[0]; calling it
        /// with no defs throws IndexOutOfRangeException.
        /// </summary>
        private void SetVariants(GenericSkill slot, params SkillDef[] defs)
        {
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            // For example the secondary family built from peel, pound and bunch is named
            // HoneyBananaPeelFamily, and variants keep the order passed, so peel is the first
            // variant.
            family.name = defs[0].skillName + "Family";
            family.variants = new SkillFamily.Variant[defs.Length];

            for (int i = 0; i < defs.Length; i++)
            {
                family.variants[i] = new SkillFamily.Variant
                {
                    skillDef = defs[i],
                    viewableNode = new ViewablesCatalog.Node(defs[i].skillNameToken, false, null)
                };
            }

            // Writing the private field swaps the slot's family in place; registering the family
            // afterwards adds it to the content the game loads.
            skillFamilyField.SetValue(slot, family);
            ContentAddition.AddSkillFamily(family);
        }

        private void CreateProjectiles()
        {
            // The Commando grenade is the template for all four projectiles; it is only read here,
            // and each variant is a clone.
            GameObject grenade = Addressables.LoadAssetAsync<GameObject>(
                "RoR2/Base/Commando/CommandoGrenadeProjectile.prefab").WaitForCompletion();

            Projectile.ProjectileImpactExplosion grenadeImpact =
                grenade.GetComponent<Projectile.ProjectileImpactExplosion>();
            if (grenadeImpact)
            {
                // ExplosionEffect borrows the grenade's impact effect for DoBlast and the
                // proximity fuse; it stays null if the grenade has no impact explosion component.
                ExplosionEffect = grenadeImpact.impactEffect;
            }

            CreatePoundBurstEffect();

            // BananaProjectile is finished before BananaTossProjectile is cloned from it, so the
            // toss version inherits the speed 70, 4 s lifetime and destroy-on-hit settings and
            // only changes the radius.
            BananaProjectile = PrefabAPI.InstantiateClone(grenade, "HoneyBananaProjectile");

            Projectile.ProjectileSimple simple = BananaProjectile.GetComponent<Projectile.ProjectileSimple>();
            if (simple) simple.desiredForwardSpeed = 70f;

            Projectile.ProjectileImpactExplosion impact = BananaProjectile.GetComponent<Projectile.ProjectileImpactExplosion>();
            if (impact)
            {
                // With destroyOnEnemy and destroyOnWorld set and no post-impact timer, the banana
                // bursts on its first hit; lifetime caps how long it can fly without one.
                impact.blastRadius = 3f;
                impact.blastDamageCoefficient = 1f;
                impact.blastProcCoefficient = 1f;
                impact.destroyOnEnemy = true;
                impact.destroyOnWorld = true;
                impact.timerAfterImpact = false;
                impact.lifetimeAfterImpact = 0f;
                impact.lifetime = 4f;
            }
            ContentAddition.AddProjectile(BananaProjectile);

            BananaTossProjectile = PrefabAPI.InstantiateClone(BananaProjectile, "HoneyBananaTossProjectile");

            Projectile.ProjectileImpactExplosion tossImpact = BananaTossProjectile.GetComponent<Projectile.ProjectileImpactExplosion>();
            if (tossImpact)
            {
                tossImpact.blastRadius = BananaTossBlastRadius;
            }

            // The fuse triggers for enemies within 1.6 units, while the blast it fires reaches the
            // 4 unit radius set just above.
            BananaTossProjectile.AddComponent<HoneyProximityFuse>().Radius = BananaTossProximityRadius;
            ContentAddition.AddProjectile(BananaTossProjectile);

            BananaPeelProjectile = PrefabAPI.InstantiateClone(grenade, "HoneyBananaPeelProjectile");

            Projectile.ProjectileImpactExplosion peelImpact = BananaPeelProjectile.GetComponent<Projectile.ProjectileImpactExplosion>();
            if (peelImpact)
            {
                // The peel loses the grenade's impact explosion entirely and gets BananaPeelTrap
                // instead; DestroyImmediate removes the component at once rather than at the end
                // of the frame.
                Object.DestroyImmediate(peelImpact);
            }

            Projectile.ProjectileSimple peelSimple = BananaPeelProjectile.GetComponent<Projectile.ProjectileSimple>();
            if (peelSimple)
            {
                // A launch speed of 30 is under half the banana's 70, and the 20 s lifetime keeps
                // the peel around far longer than the banana's 4 s.
                peelSimple.desiredForwardSpeed = 30f;
                peelSimple.lifetime = 20f;
            }
            BananaPeelProjectile.AddComponent<BananaPeelTrap>();
            ContentAddition.AddProjectile(BananaPeelProjectile);

            BoomerangProjectile = PrefabAPI.InstantiateClone(grenade, "HoneyBoomerangProjectile");

            Projectile.ProjectileImpactExplosion boomerangImpact =
                BoomerangProjectile.GetComponent<Projectile.ProjectileImpactExplosion>();
            if (boomerangImpact)
            {
                Object.DestroyImmediate(boomerangImpact);
            }

            Projectile.ProjectileSimple boomerangSimple =
                BoomerangProjectile.GetComponent<Projectile.ProjectileSimple>();
            if (boomerangSimple)
            {
                Object.DestroyImmediate(boomerangSimple);
            }

            // HoneyBoomerang drives the projectile, so the grenade's
            // colliders, gravity and client prediction are left out.
            foreach (Collider collider in BoomerangProjectile.GetComponentsInChildren<Collider>(true))
            {
                Object.DestroyImmediate(collider);
            }

            // Kinematic with gravity off, the Rigidbody no longer moves the boomerang by physics.
            Rigidbody boomerangBody = BoomerangProjectile.GetComponent<Rigidbody>();
            if (boomerangBody)
            {
                boomerangBody.useGravity = false;
                boomerangBody.isKinematic = true;
            }

            Projectile.ProjectileController boomerangController =
                BoomerangProjectile.GetComponent<Projectile.ProjectileController>();
            if (boomerangController)
            {
                boomerangController.allowPrediction = false;
            }

            // With prediction off, the server's instance is synced to clients through
            // ProjectileNetworkTransform, which is added only when the grenade lacks one so the
            // component is not duplicated.
            if (!BoomerangProjectile.GetComponent<Projectile.ProjectileNetworkTransform>())
            {
                BoomerangProjectile.AddComponent<Projectile.ProjectileNetworkTransform>();
            }

            BoomerangProjectile.AddComponent<HoneyBoomerang>();
            ContentAddition.AddProjectile(BoomerangProjectile);
        }

        private void CreatePoundBurstEffect()
        {
            // A blank GameObject serves as the template; the clone is made without network
            // registration and the template is destroyed because only the prefab copy is kept.
            GameObject template = new GameObject("HoneyPoundBurst");
            PoundBurstEffect = PrefabAPI.InstantiateClone(template, "HoneyPoundBurstEffect", false);
            Object.Destroy(template);

            PoundBurstEffect.AddComponent<EffectComponent>().applyScale = false;

            VFXAttributes attributes = PoundBurstEffect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Medium;

            // The effect object is destroyed 0.3 s after HoneyPoundBurst.Duration elapses.
            PoundBurstEffect.AddComponent<DestroyOnTimer>().duration = HoneyPoundBurst.Duration + 0.3f;
            PoundBurstEffect.AddComponent<HoneyPoundBurst>();
            HoneyPoundBurst.EnsureMaterials();
            // AddEffect returns false on failure; the field is then cleared so it does not hold an
            // effect the game has not registered, and a warning is logged.
            if (!ContentAddition.AddEffect(PoundBurstEffect))
            {
                Logger.LogWarning("Ground Pound efekti eklenemedi, eski patlama kullanilacak.");
                PoundBurstEffect = null;
            }
        }

        private void CreateBuffs()
        {
            // HookStats checks both buffs for null because this call is skipped when the
            // reflection lookup fails.
            ChestBeatBuff = CreateBuff("HoneyChestBeatBuff", new Color(1f, 0.55f, 0.1f));
            ThickFurBuff = CreateBuff("HoneyThickFurBuff", new Color(0.55f, 0.35f, 0.2f));
        }

        private BuffDef CreateBuff(string name, Color color)
        {
            BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = name;
            buff.buffColor = color;
            // Non-stacking, so a body holds at most one stack of each buff.
            buff.canStack = false;
            buff.isDebuff = false;
            buff.iconSprite = null;
            ContentAddition.AddBuffDef(buff);
            return buff;
        }

        private void HookStats()
        {
            // The handler runs for every body whenever its stats are recalculated, so both checks
            // depend only on the buffs, not on which survivor the body is.
            RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
            {
                if (!sender)
                {
                    return;
                }

                if (ChestBeatBuff && sender.HasBuff(ChestBeatBuff))
                {
                    // These are added to multiplier sums, so they combine additively with other
                    // percentage bonuses: a bonus of 0.3 alongside another source's 0.2 yields 1 +
                    // 0.5 times base, not 1.3 times 1.2.
                    args.moveSpeedMultAdd += ChestBeat.MoveSpeedBonus;
                    args.healthMultAdd += ChestBeat.HealthBonus;
                    args.damageMultAdd += ChestBeat.DamageBonus;
                }

                if (ThickFurBuff && sender.HasBuff(ThickFurBuff))
                {
                    // Armor is a flat addition: on the Honey body's base armor of 0, the buff
                    // gives 50 armor while it lasts.
                    args.armorAdd += ThickFurArmor;
                }
            };
        }

        public static bool HasPassive(CharacterBody body, SkillDef passive)
        {
            if (!body || !passive)
            {
                return false;
            }

            foreach (GenericSkill skill in body.GetComponents<GenericSkill>())
            {
                // Only the first GenericSkill named PassiveSlotName is checked, and its comparison
                // is returned at once; a body without such a slot falls through to false.
                if (skill.skillName == PassiveSlotName)
                {
                    return skill.skillDef == passive;
                }
            }

            return false;
        }

        public static void BananaEnergyRefund(CharacterBody body, float seconds)
        {
            // The refund runs only on the instance with effective authority and stops when the
            // body has no special slot.
            if (!body || !body.hasEffectiveAuthority || !body.skillLocator || !body.skillLocator.special)
            {
                return;
            }

            if (HasPassive(body, BananaEnergyPassive))
            {
                // RunRecharge advances the special's recharge by that many seconds; with
                // ThrowBanana's 0.3 s refund against Chest Beat's 20 s base cooldown, 67 tosses
                // alone make up one full recharge.
                body.skillLocator.special.RunRecharge(seconds);
            }
        }

        /// <summary>
        /// Callers must pass a body with a team component, since attacker, team and damage are all
        /// read from it without checks.
        /// </summary>
        public static void DoBlast(CharacterBody body, Vector3 position, float radius,
            float damageCoefficient, float force, Vector3 bonusForce, DamageType damageType, bool showEffect)
        {
            // Damage is body.damage times the coefficient with no falloff, and one crit roll
            // covers every target: a body with damage 12 and coefficient 3 deals 36 to each target
            // in the radius.
            new BlastAttack
            {
                attacker = body.gameObject,
                inflictor = body.gameObject,
                teamIndex = body.teamComponent.teamIndex,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = body.damage * damageCoefficient,
                baseForce = force,
                bonusForce = bonusForce,
                crit = body.RollCrit(),
                damageType = damageType,
                procCoefficient = 1f,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            // The effect is scaled to the blast radius and sent to all clients; it is skipped when
            // no grenade explosion effect was found.
            if (showEffect && ExplosionEffect)
            {
                EffectManager.SpawnEffect(ExplosionEffect, new EffectData
                {
                    origin = position,
                    scale = radius
                }, true);
            }
        }

        private void AddLanguage()
        {
            // These strings are fixed text: percentages and durations are not computed from the
            // skill constants, so changing ThrowBanana.DamageCoefficient from 3.2 means editing
            // the 320% here as well.
            LanguageAPI.Add(Prefix + "NAME", "Honey");
            LanguageAPI.Add(Prefix + "SUBTITLE", "The Banana Brawler");
            LanguageAPI.Add(Prefix + "DESCRIPTION",
                "Honey is a gorilla who fights with bananas and raw strength." +
                "<color=#CCD3E0>\n\n" +
                "< ! > Banana Toss arcs, so aim a little above distant enemies.\n\n" +
                "< ! > Use Chest Beat before big fights, then leap into the crowd.\n\n" +
                "< ! > Banana Peels are great for guarding a teleporter.\n\n" +
                "< ! > Branch Boomerang curves toward flying enemies. Aim it up at Wisps and Jellyfish.</color>");
            LanguageAPI.Add(Prefix + "OUTRO_FLAVOR", "..and so she left, the jungle calling her home.");
            LanguageAPI.Add(Prefix + "OUTRO_FAILURE", "..and so she vanished, her roar never heard again.");

            // Keys must equal the tokenKey arguments in SetupSkills plus _NAME or _DESCRIPTION,
            // exactly as CreateSkill builds them.
            LanguageAPI.Add(Prefix + "BANANA_NAME", "Banana Toss");
            LanguageAPI.Add(Prefix + "BANANA_DESCRIPTION",
                "Throw a banana that bursts on impact for <style=cIsDamage>320% damage</style> in an area. It also bursts when it flies close to an enemy.");

            LanguageAPI.Add(Prefix + "PEEL_NAME", "Banana Peel");
            LanguageAPI.Add(Prefix + "PEEL_DESCRIPTION",
                "<style=cIsDamage>Stunning</style>. Toss <style=cIsDamage>3 banana peel traps</style> that last <style=cIsUtility>15 seconds</style>. Enemies who step near one slip for <style=cIsDamage>100% damage</style>.");

            LanguageAPI.Add(Prefix + "POUND_NAME", "Ground Pound");
            LanguageAPI.Add(Prefix + "POUND_DESCRIPTION",
                "Slam the ground with both fists for <style=cIsDamage>400% damage</style>, launching nearby enemies into the air.");

            LanguageAPI.Add(Prefix + "BUNCH_NAME", "Banana Bunch");
            LanguageAPI.Add(Prefix + "BUNCH_DESCRIPTION",
                "Throw <style=cIsDamage>5 bananas</style> in a spread, each dealing <style=cIsDamage>150% damage</style>.");

            LanguageAPI.Add(Prefix + "LEAP_NAME", "Gorilla Leap");
            LanguageAPI.Add(Prefix + "LEAP_DESCRIPTION",
                "<style=cIsUtility>Leap</style> forward. On landing, deal <style=cIsDamage>300% damage</style> around you.");

            LanguageAPI.Add(Prefix + "RUSH_NAME", "Four-Leg Rush");
            LanguageAPI.Add(Prefix + "RUSH_DESCRIPTION",
                "<style=cIsUtility>Charge</style> on all fours, steering as you go. Ram through enemies for <style=cIsDamage>100% damage</style> repeatedly, launching them into the air.");

            LanguageAPI.Add(Prefix + "BOOMERANG_NAME", "Branch Boomerang");
            LanguageAPI.Add(Prefix + "BOOMERANG_DESCRIPTION",
                "Throw a branch that <style=cIsUtility>curves toward enemies</style>, favoring <style=cIsUtility>flying</style> ones, then returns to you. Deals <style=cIsDamage>250% damage</style> on the way out and again on the way back.");

            LanguageAPI.Add(Prefix + "CHESTBEAT_NAME", "Chest Beat");
            LanguageAPI.Add(Prefix + "CHESTBEAT_DESCRIPTION",
                "Beat your chest and <style=cIsHealing>heal 15%</style>. For <style=cIsUtility>8 seconds</style>, gain <style=cIsUtility>+30% movement speed</style>, <style=cIsHealing>+30% max health</style> and <style=cIsDamage>+40% damage</style>.");

            LanguageAPI.Add(Prefix + "PASSIVE_ENERGY_NAME", "Banana Energy");
            LanguageAPI.Add(Prefix + "PASSIVE_ENERGY_DESCRIPTION",
                "Each Banana Toss reduces Chest Beat's cooldown by <style=cIsUtility>0.3s</style>. Banana Bunch reduces it by <style=cIsUtility>1s</style>.");

            LanguageAPI.Add(Prefix + "PASSIVE_FUR_NAME", "Thick Fur");
            LanguageAPI.Add(Prefix + "PASSIVE_FUR_DESCRIPTION",
                "While below <style=cIsHealth>50% health</style>, gain <style=cIsHealing>+50 armor</style>.");
        }

        private void RegisterSurvivor()
        {
            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.name = "Honey";
            survivor.cachedName = "Honey";
            // The survivor links the body and display clones, so this must run after CreateBody
            // and CreateDisplay; the body is registered separately through AddBody.
            survivor.bodyPrefab = HoneyBody;
            survivor.displayPrefab = HoneyDisplay;
            survivor.displayNameToken = Prefix + "NAME";
            survivor.descriptionToken = Prefix + "DESCRIPTION";
            survivor.outroFlavorToken = Prefix + "OUTRO_FLAVOR";
            survivor.mainEndingEscapeFailureFlavorToken = Prefix + "OUTRO_FAILURE";
            survivor.primaryColor = new Color(1f, 0.76f, 0.15f);
            // desiredSortPosition sets where the survivor is placed in the selection list relative
            // to others.
            survivor.desiredSortPosition = 100f;

            ContentAddition.AddBody(HoneyBody);
            ContentAddition.AddSurvivorDef(survivor);
        }
    }

    /// <summary>
    /// Primary state: fires one proximity-fused banana on entry and ends after a duration scaled by
    /// attack speed.
    /// </summary>
    public class ThrowBanana : BaseSkillState
    {
        public static float DamageCoefficient = 3.2f;
        public static float BaseDuration = 0.5f;
        public static float EnergyRefund = 0.3f;

        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // Duration shrinks with attack speed: with BaseDuration 0.5, attackSpeedStat 1.25
            // gives 0.4 s and 2.0 gives 0.25 s.
            duration = BaseDuration / attackSpeedStat;

            Ray aimRay = base.GetAimRay();
            base.StartAimMode(aimRay, 2f, false);
            base.PlayAnimation("Gesture, Additive", "FireFMJ", "FireFMJ.playbackRate", duration, 0f);

            // Only the authoritative instance fires and refunds, so the projectile is spawned once
            // while the animation plays on every instance.
            if (base.isAuthority)
            {
                // Damage is 3.2 times damageStat, 38.4 at damage 12, with force 100; the crit roll
                // made here travels with the projectile.
                ProjectileManager.instance.FireProjectile(
                    HoneyPlugin.BananaTossProjectile,
                    aimRay.origin,
                    Util.QuaternionSafeLookRotation(aimRay.direction),
                    base.gameObject,
                    DamageCoefficient * damageStat,
                    100f,
                    base.RollCrit(),
                    DamageColorIndex.Default, null, -1f);

                HoneyPlugin.BananaEnergyRefund(base.characterBody, EnergyRefund);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only authority ends the state, returning to the main state once fixedAge reaches the
            // scaled duration.
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// While this state runs, only skills with priority Skill or higher can interrupt it.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }

    // Adds an extra detonation trigger to a banana: it bursts as soon as an
    // enemy is within Radius.
    public class HoneyProximityFuse : MonoBehaviour
    {
        /// <summary>
        /// Defaults to the plugin constant, which CreateProjectiles also assigns explicitly.
        /// </summary>
        public float Radius = HoneyPlugin.BananaTossProximityRadius;

        private Projectile.ProjectileController controller;
        private Projectile.ProjectileDamage projectileDamage;
        private Projectile.ProjectileImpactExplosion impact;
        private TeamFilter teamFilter;
        private bool detonated;

        /// <summary>
        /// Components are cached once; any may be null, and Detonate falls back to a default for
        /// each missing one.
        /// </summary>
        private void Awake()
        {
            controller = GetComponent<Projectile.ProjectileController>();
            projectileDamage = GetComponent<Projectile.ProjectileDamage>();
            impact = GetComponent<Projectile.ProjectileImpactExplosion>();
            teamFilter = GetComponent<TeamFilter>();
        }

        private void FixedUpdate()
        {
            // Only the server runs the check; without a TeamFilter enemies cannot be told from
            // allies, so nothing happens, and after detonation the check stops.
            if (detonated || !NetworkServer.active || !teamFilter)
            {
                return;
            }

            // The entityPrecise mask returns hurtbox colliders, so the check is against bodies
            // rather than world geometry.
            Collider[] colliders = Physics.OverlapSphere(
                transform.position,
                Radius,
                LayerIndex.entityPrecise.mask);

            foreach (Collider collider in colliders)
            {
                HurtBox hurtBox = collider.GetComponent<HurtBox>();
                HealthComponent health = hurtBox ? hurtBox.healthComponent : null;
                // Colliders without a HurtBox, dead targets and anything on the projectile's own
                // team are skipped; the first living enemy triggers the detonation and ends the
                // scan.
                if (!health || !health.alive || hurtBox.teamIndex == teamFilter.teamIndex)
                {
                    continue;
                }

                Detonate();
                return;
            }
        }

        private void Detonate()
        {
            // Disabling the impact explosion first keeps it from firing a second blast before the
            // object is destroyed at the end.
            detonated = true;
            if (impact)
            {
                impact.enabled = false;
            }

            // Values come from the projectile's own components when present, so the early blast
            // matches the impact blast: a toss fired with 38.4 damage and coefficient 1 deals 38.4
            // in a 4 unit radius, and without ProjectileDamage it deals 0.
            float blastRadius = impact ? impact.blastRadius : HoneyPlugin.BananaTossBlastRadius;
            BlastAttack blast = new BlastAttack
            {
                attacker = controller ? controller.owner : null,
                inflictor = gameObject,
                teamIndex = teamFilter.teamIndex,
                position = transform.position,
                radius = blastRadius,
                falloffModel = impact ? impact.falloffModel : BlastAttack.FalloffModel.None,
                baseDamage = projectileDamage
                    ? projectileDamage.damage * (impact ? impact.blastDamageCoefficient : 1f)
                    : 0f,
                baseForce = projectileDamage ? projectileDamage.force : 0f,
                crit = projectileDamage && projectileDamage.crit,
                procCoefficient = impact ? impact.blastProcCoefficient : 1f,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            if (projectileDamage)
            {
                blast.damageType = projectileDamage.damageType;
            }

            blast.Fire();

            // The projectile's own impact effect is preferred, falling back to the shared grenade
            // explosion.
            GameObject effect = impact && impact.impactEffect
                ? impact.impactEffect
                : HoneyPlugin.ExplosionEffect;
            if (effect)
            {
                EffectManager.SpawnEffect(effect, new EffectData
                {
                    origin = transform.position,
                    scale = blastRadius
                }, true);
            }

            // Destroying the object ends the projectile right after its blast.
            Destroy(gameObject);
        }
    }
}
