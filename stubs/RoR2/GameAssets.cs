// Stands in for the game's own assets, which can't be had or run here: the prefabs and the shader
// that the mod loads by key, built in code with the parts the mod reads from them.
using System.Collections.Generic;
using EntityStates;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Builds the prefabs and the shader that callers ask for by key, making each on its first Load
    /// and caching it so later loads of that key return the same object, while an unknown key
    /// throws. The body prefab joins stats, health, team, four skill slots and the "Body" and
    /// "Weapon" state machines. Each slot's one-variant family holds a skill that enters Idle on
    /// "Weapon", and the family is set on the slot's private field by reflection. CommandoModel
    /// builds the model under a ModelBase child 1 m down, which CharacterDirection turns; the
    /// display prefab reuses CommandoModel with no body or health. The grenade's explosion effect
    /// is built inline rather than through the cache, so it is a different object from any asset
    /// Load returns.
    /// </summary>
    internal static class GameAssets
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Builds each asset once, on its first load; an unknown key throws.
        /// </summary>
        internal static Object Load(string key)
        {
            if (loaded.TryGetValue(key, out Object asset)) return asset;
            switch (key)
            {
                case "RoR2/Base/Commando/CommandoBody.prefab": asset = CommandoBody(); break;
                case "RoR2/Base/Commando/CommandoDisplay.prefab": asset = CommandoDisplay(); break;
                case "RoR2/Base/Commando/CommandoGrenadeProjectile.prefab": asset = Grenade(); break;
                case "RoR2/Base/Common/VFX/OmniImpactVFX.prefab": asset = Effect("OmniImpactVFX", false, 0.5f); break;
                case "RoR2/Base/Shaders/HGStandard.shader": asset = Shader.Find("Hopoo Games/Deferred/Standard"); break;
                default: throw new KeyNotFoundException("No asset is served under the key " + key);
            }
            loaded[key] = asset;
            return asset;
        }

        private static GameObject Prefab(string name) => new GameObject(name) { asset = true };

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            return go.transform;
        }

        /// <summary>
        /// A primitive without its collider, as the game's meshes are.
        /// </summary>
        private static Renderer Mesh(Transform parent, string name, PrimitiveType type, Vector3 localPosition, Vector3 scale)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.transform.localScale = scale;
            return go.GetComponent<Renderer>();
        }

        /// <summary>
        /// The commando's model: a 2 m humanoid, arms held out 45 degrees, with its feet at the
        /// model's origin, two meshes, a hurtbox over the whole height and an animator holding
        /// the rest pose.
        /// </summary>
        private static Transform CommandoModel(Transform parent, CharacterBody body, HealthComponent health)
        {
            Transform model = Child(parent, "mdlCommando", Vector3.zero);
            model.gameObject.AddComponent<CharacterModel>().body = body;
            model.gameObject.AddComponent<ModelSkinController>();
            Mesh(model, "CommandoMesh", PrimitiveType.Capsule, Vector3.up, new Vector3(0.8f, 1f, 0.5f));
            Mesh(model, "GunMesh", PrimitiveType.Cube, new Vector3(0.4f, 1f, 0.3f), new Vector3(0.1f, 0.15f, 0.4f));

            Transform hurt = Child(model, "HurtBox", Vector3.up);
            hurt.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurt.gameObject.AddComponent<CapsuleCollider>();
            hurt.gameObject.AddComponent<HurtBox>().healthComponent = health;

            List<Transform> bones = new List<Transform>();
            Transform Bone(Transform under, string name, float x, float y, float z)
            {
                Transform bone = Child(under, name, new Vector3(x, y, z));
                bones.Add(bone);
                return bone;
            }
            Transform pelvis = Bone(Bone(Bone(model, "ROOT", 0f, 0f, 0f), "base", 0f, 0f, 0f), "pelvis", 0f, 0.95f, 0f);
            Transform chest = Bone(Bone(pelvis, "stomach", 0f, 0.2f, 0f), "chest", 0f, 0.25f, 0f);
            Bone(chest, "head", 0f, 0.35f, 0f);
            foreach (string side in new[] { "l", "r" })
            {
                float x = side == "l" ? -1f : 1f;
                Bone(Bone(Bone(chest, "upper_arm." + side, 0.25f * x, 0.15f, 0f), "lower_arm." + side, 0.21f * x, -0.21f, 0f), "hand." + side, 0.2f * x, -0.2f, 0f);
                Bone(Bone(Bone(pelvis, "thigh." + side, 0.12f * x, -0.05f, 0f), "calf." + side, 0f, -0.42f, 0f), "foot." + side, 0f, -0.4f, 0.05f);
            }
            Animator animator = model.gameObject.AddComponent<Animator>();
            animator.bones = bones.ToArray();
            animator.pose = bones.ConvertAll(b => b.localRotation).ToArray();
            return model;
        }

        private static Sprite Icon(Color color)
        {
            Texture2D texture = new Texture2D(8, 8);
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    texture.SetPixel(x, y, color);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f));
        }

        private static GenericSkill Slot(GameObject body, string name, Color iconColor)
        {
            SkillDef skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.name = skill.skillName = name;
            skill.skillNameToken = "COMMANDO_" + name.ToUpperInvariant() + "_NAME";
            skill.icon = Icon(iconColor);
            skill.activationState = new SerializableEntityStateType(typeof(Idle));
            skill.activationStateMachineName = "Weapon";
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = name + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = skill, viewableNode = new ViewablesCatalog.Node(skill.skillNameToken, false) } };
            GenericSkill slot = body.AddComponent<GenericSkill>();
            typeof(GenericSkill).GetField("_skillFamily", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(slot, family);
            return slot;
        }

        private static GameObject CommandoBody()
        {
            GameObject root = Prefab("CommandoBody");
            CharacterBody body = root.AddComponent<CharacterBody>();
            body.baseNameToken = "COMMANDO_BODY_NAME";
            body.baseMaxHealth = 110f;
            body.levelMaxHealth = 33f;
            body.baseRegen = 1f;
            body.levelRegen = 0.2f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseMoveSpeed = 7f;
            body.baseCrit = 1f;
            body.baseJumpCount = 1;
            HealthComponent health = root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>();

            SkillLocator locator = root.AddComponent<SkillLocator>();
            locator.primary = Slot(root, "FirePistol", new Color(0.9f, 0.8f, 0.3f));
            locator.secondary = Slot(root, "FireFMJ", new Color(0.3f, 0.6f, 0.9f));
            locator.utility = Slot(root, "Roll", new Color(0.4f, 0.9f, 0.4f));
            locator.special = Slot(root, "Barrage", new Color(0.9f, 0.3f, 0.3f));
            EntityStateMachine bodyMachine = root.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            EntityStateMachine weaponMachine = root.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));

            root.AddComponent<CharacterMotor>();
            root.AddComponent<InputBankTest>();
            Transform modelBase = Child(root.transform, "ModelBase", Vector3.down * CharacterMotor.HalfHeight);
            root.AddComponent<CharacterDirection>().targetTransform = modelBase;
            root.AddComponent<ModelLocator>().modelTransform = CommandoModel(modelBase, body, health);
            return root;
        }

        private static GameObject CommandoDisplay()
        {
            GameObject root = Prefab("CommandoDisplay");
            CommandoModel(root.transform, null, null);
            return root;
        }

        private static GameObject Effect(string name, bool applyScale, float duration)
        {
            GameObject root = Prefab(name);
            root.AddComponent<EffectComponent>().applyScale = applyScale;
            root.AddComponent<DestroyOnTimer>().duration = duration;
            root.AddComponent<VFXAttributes>();
            Mesh(root.transform, "Flash", PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.5f);
            return root;
        }

        /// <summary>
        /// A 0.3 m ball thrown at 40 m/s under gravity that blasts 6 m on touching an enemy or
        /// after 1.5 s, with a ghost of a mesh and a light.
        /// </summary>
        private static GameObject Grenade()
        {
            GameObject ghost = Prefab("CommandoGrenadeGhost");
            ghost.AddComponent<ProjectileGhostController>();
            Mesh(ghost.transform, "GrenadeMesh", PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.6f);
            Child(ghost.transform, "Light", Vector3.zero).gameObject.AddComponent<Light>();

            GameObject root = Prefab("CommandoGrenadeProjectile");
            root.AddComponent<ProjectileController>().ghostPrefab = ghost;
            root.AddComponent<ProjectileSimple>().desiredForwardSpeed = 40f;
            root.AddComponent<Rigidbody>();
            root.AddComponent<SphereCollider>().radius = 0.3f;
            root.AddComponent<ProjectileDamage>();
            root.AddComponent<TeamFilter>();
            ProjectileImpactExplosion impact = root.AddComponent<ProjectileImpactExplosion>();
            impact.impactEffect = Effect("OmniExplosionVFXCommandoGrenade", true, 1f);
            impact.blastRadius = 6f;
            impact.lifetime = 1.5f;
            root.AddComponent<ProjectileNetworkTransform>();
            return root;
        }
    }
}
