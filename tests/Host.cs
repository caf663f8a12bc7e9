using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HoneyMod.Tests
{
    /// <summary>
    /// Each test starts on an empty stage with the plug-in loaded once, as the host loads it,
    /// rolls repeatable, and every hit recorded.
    /// </summary>
    public abstract class Host : IDisposable
    {
        protected static readonly string LoadLog;
        protected readonly Game game;
        protected readonly List<DamageReport> hits = new List<DamageReport>();

        static Host()
        {
            LoadLog = Capture(() => Game.Load());
        }

        protected Host()
        {
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
                if (!t.parent) UnityEngine.Object.DestroyImmediate(t.gameObject);
            Util.rng = new System.Random(0);
            game = new Game();
            GlobalEventManager.onServerDamageDealt += hits.Add;
        }

        public void Dispose() => GlobalEventManager.onServerDamageDealt -= hits.Add;

        protected static string Capture(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>
        /// Honey at the origin facing +z, with the named variants chosen and crits off, so the
        /// numbers are those of JOBS.md.
        /// </summary>
        protected CharacterBody Spawn(params string[] variants)
        {
            foreach (string name in variants)
                foreach (string slot in Game.SlotNames)
                {
                    int index = Array.FindIndex(Game.Slot(HoneyPlugin.HoneyBody, slot).skillFamily.variants, v => Game.SkillName(v.skillDef) == name);
                    if (index >= 0) game.Loadout[slot] = index;
                }
            CharacterBody honey = game.SpawnHoney(Vector3.zero);
            honey.baseCrit = 0f;
            honey.RecalculateStats();
            return honey;
        }

        protected CharacterBody Enemy(float x, float z, float health = 1000f, bool flying = false, float y = 0f) =>
            game.SpawnEnemy(new Vector3(x, y, z), health, flying);

        protected static void Seconds(float seconds) => Game.Step(Mathf.FloorToInt(seconds / Time.fixedDeltaTime + 0.5f));

        protected static float Lost(CharacterBody body) => body.maxHealth - body.healthComponent.health;

        protected static readonly IEqualityComparer<float> Near = EqualityComparer<float>.Create((a, b) => Mathf.Abs(a - b) < 1e-3f, a => 0);

        protected static T[] Live<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>();

        /// <summary>
        /// The yaw of a point seen from the origin, in degrees; +z is 0 and +x is 90.
        /// </summary>
        protected static float Yaw(Vector3 p) => Mathf.Atan2(p.x, p.z) * Mathf.Rad2Deg;
    }
}
