using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HoneyMod
{
    /// <summary>
    /// The host's part: loads the plug-in as BepInEx does and plays the game's part around Honey,
    /// a floor with walls and enemies.
    /// </summary>
    public class Game
    {
        public static readonly string[] SlotNames = { "primary", "secondary", "utility", "special", "passive" };

        /// <summary>
        /// The variant each slot gets at the next spawn, 0 (the first) unless chosen.
        /// </summary>
        public readonly Dictionary<string, int> Loadout = SlotNames.ToDictionary(s => s, s => 0);
        public readonly List<CharacterBody> Enemies = new List<CharacterBody>();
        public uint Skin;
        public CharacterBody Honey;

        /// <summary>
        /// Finds the [BepInPlugin] class in the HoneyMod assembly and creates it on a new object,
        /// so its Awake registers everything.
        /// </summary>
        public static BaseUnityPlugin Load()
        {
            Type type = typeof(HoneyPlugin).Assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            return (BaseUnityPlugin)new GameObject(type.GetCustomAttribute<BepInPlugin>().GUID).AddComponent(type);
        }

        /// <summary>
        /// A new stage: a floor whose top is at height 0, on the world layer.
        /// </summary>
        public Game()
        {
            Wall(new Vector3(0f, -0.5f, 0f), new Vector3(1000f, 1f, 1000f)).name = "Floor";
        }

        public GameObject Wall(Vector3 center, Vector3 size)
        {
            GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.name = "Wall";
            wall.layer = LayerIndex.world.intVal;
            wall.transform.position = center;
            wall.transform.localScale = size;
            return wall;
        }

        /// <summary>
        /// The slot's skill family: the SkillLocator's four, or the passive slot by its name.
        /// </summary>
        public static GenericSkill Slot(GameObject body, string slot)
        {
            SkillLocator locator = body.GetComponent<SkillLocator>();
            switch (slot)
            {
                case "primary": return locator.primary;
                case "secondary": return locator.secondary;
                case "utility": return locator.utility;
                case "special": return locator.special;
                case "passive": return body.GetComponents<GenericSkill>().FirstOrDefault(s => s.skillName == HoneyPlugin.PassiveSlotName);
                default: return null;
            }
        }

        /// <summary>
        /// A live copy of HoneyBody standing with its feet at the position, on the player's team,
        /// with the chosen loadout and skin. A Honey already there is removed first.
        /// </summary>
        public CharacterBody SpawnHoney(Vector3 feet)
        {
            if (Honey) UnityEngine.Object.DestroyImmediate(Honey.gameObject);
            Honey = UnityEngine.Object.Instantiate(HoneyPlugin.HoneyBody, feet + Vector3.up, Quaternion.identity).GetComponent<CharacterBody>();
            Honey.name = "Honey";
            Honey.teamComponent.teamIndex = TeamIndex.Player;
            foreach (string slot in SlotNames)
            {
                GenericSkill skill = Slot(Honey.gameObject, slot);
                skill.SetBaseSkill(skill.skillFamily.variants[Loadout[slot]].skillDef);
            }
            Honey.skinIndex = Skin;
            return Honey;
        }

        /// <summary>
        /// An enemy 2 m tall with its feet at the position and the given health: a standing one
        /// walks the ground under gravity, a flying one has no motor and hovers.
        /// </summary>
        public CharacterBody SpawnEnemy(Vector3 feet, float health, bool flying)
        {
            GameObject enemy = new GameObject("Enemy" + (Enemies.Count + 1));
            enemy.SetActive(false);
            enemy.transform.position = feet + Vector3.up;
            CharacterBody body = enemy.AddComponent<CharacterBody>();
            body.baseMaxHealth = health;
            HurtBox hurtBox = new GameObject("HurtBox").AddComponent<HurtBox>();
            hurtBox.transform.SetParent(enemy.transform, false);
            hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBox.gameObject.AddComponent<CapsuleCollider>();
            hurtBox.healthComponent = enemy.AddComponent<HealthComponent>();
            enemy.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            if (!flying) enemy.AddComponent<CharacterMotor>();
            enemy.SetActive(true);
            Enemies.Add(body);
            return body;
        }

        /// <summary>
        /// Presses the slot's skill once; false when it is not ready or its state can't start.
        /// </summary>
        public bool Press(string slot) => Slot(Honey.gameObject, slot).ExecuteIfReady();

        public void Damage(float amount) =>
            Honey.healthComponent.TakeDamage(new DamageInfo { damage = amount, position = Honey.corePosition });

        public void Heal(float amount) => Honey.healthComponent.Heal(amount, default(ProcChainMask));

        public static void Step(int frames) => World.Step(frames);

        /// <summary>
        /// The slot's chosen variant, by its name token's text.
        /// </summary>
        public static string SkillName(SkillDef skill) => Language.GetString(skill.skillNameToken);
    }
}
