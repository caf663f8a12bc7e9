// Stands in for R2API, the mod library, which can't be had or run here: prefab clones, content
// and language registration, the stat hook and skin building, written from the calls that the mod
// and the host's part make.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>
        /// A prefab copy of the object: it runs no frames until the host instantiates it. There
        /// is no network here, so registerNetwork changes nothing.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true) =>
            World.Copy(g, nameToSet, true, new Dictionary<UnityEngine.Object, UnityEngine.Object>());
    }

    /// <summary>
    /// Keeps everything added, in order, where the host can list it; skill defs and families are
    /// kept only so that a second add of one is refused.
    /// </summary>
    public static class ContentAddition
    {
        public static readonly List<Type> EntityStates = new List<Type>();
        private static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        private static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<GameObject> Projectiles = new List<GameObject>();
        public static readonly List<GameObject> Effects = new List<GameObject>();
        public static readonly List<BuffDef> BuffDefs = new List<BuffDef>();
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<SurvivorDef> SurvivorDefs = new List<SurvivorDef>();

        public static void AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !EntityStates.Contains(typeof(T));
            if (wasAdded) EntityStates.Add(typeof(T));
        }

        public static bool AddSkillDef(SkillDef skillDef) => Add(SkillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(SkillFamilies, skillFamily);
        public static bool AddProjectile(GameObject projectilePrefab) => Add(Projectiles, projectilePrefab);
        public static bool AddBuffDef(BuffDef buffDef) => Add(BuffDefs, buffDef);
        public static bool AddBody(GameObject bodyPrefab) => Add(Bodies, bodyPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(SurvivorDefs, survivorDef);

        /// <summary>
        /// An effect must carry an EffectComponent; without one it is refused.
        /// </summary>
        public static bool AddEffect(GameObject effect) => effect && effect.GetComponent<EffectComponent>() && Add(Effects, effect);

        private static bool Add<T>(List<T> list, T item) where T : UnityEngine.Object
        {
            if (!item || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.Strings[key] = value;
    }

    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            public float moveSpeedMultAdd;
            public float healthMultAdd;
            public float damageMultAdd;
            public float armorAdd;
        }

        /// <summary>
        /// Asks every handler for its bonuses to the body's stats.
        /// </summary>
        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            StatHookEventArgs args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }

    public struct SkinDefParamsInfo
    {
        public string Name;
        public string NameToken;
        public Sprite Icon;
        public GameObject RootObject;
        public UnlockableDef UnlockableDef;
    }

    public static class Skins
    {
        public static SkinDef CreateNewSkinDef(SkinDefParamsInfo skin)
        {
            SkinDef def = ScriptableObject.CreateInstance<SkinDef>();
            def.name = skin.Name;
            def.nameToken = skin.NameToken;
            def.icon = skin.Icon;
            return def;
        }

        /// <summary>
        /// A 128 px square cut along its diagonals into four triangles, one colour each.
        /// </summary>
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            Texture2D texture = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    bool aboveRising = y >= x, aboveFalling = y >= size - 1 - x;
                    texture.SetPixel(x, y, aboveRising ? (aboveFalling ? top : left) : (aboveFalling ? right : bottom));
                }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
