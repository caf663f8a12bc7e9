/*
 * Loads the plug-in, prints everything it added to R2API's ContentAddition lists, then plays
 * commands from standard input against one Game held in a static field. Main subscribes to
 * onServerDamageDealt once, so every hit dealt during later steps is printed as it happens. Run
 * sends each command on: setup commands (loadout, skin, spawn, enemy, wall, step) work at any
 * time, while commands that drive Honey are refused until it is spawned. Arg and Number parse
 * arguments and throw FormatException, which Main catches per line, so a bad line prints its
 * message and the next line still runs. Show and ShowFigure print a snapshot of Honey, enemies,
 * projectiles and effects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace HoneyMod
{
    /// <summary>
    /// Loads the plug-in, prints what it registered, then plays the commands read from standard
    /// input, one a line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Created in Main only after PrintRegistered has run; every command in Run reads it.
        /// </summary>
        private static Game game;

        public static void Main()
        {
            // PrintRegistered takes the last SurvivorDef in ContentAddition, so it runs straight
            // after loading and before any Game exists.
            BaseUnityPlugin plugin = Game.Load();
            PrintRegistered(plugin);
            game = new Game();
            // Each report prints the victim, the damage rounded by F, a crit mark, the damage type
            // and the victim's health.
            GlobalEventManager.onServerDamageDealt += report => Console.WriteLine(
                $"  hit {report.victim.name}: {F(report.damageDealt)}{(report.damageInfo.crit ? " crit" : "")} ({report.damageInfo.damageType})," +
                $" health {F(report.victim.health)}/{F(report.victim.fullHealth)}");

            string line;
            // ReadLine gives null at end of input, which ends the loop and the program.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without being echoed.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                // The trimmed line is non-empty and starts with a non-space character, so
                // RemoveEmptyEntries always leaves at least one word and runs of spaces never give
                // empty words.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // Only the command word is lower-cased here; Arg lower-cases the arguments it
                    // reads, and Number parses its own.
                    Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
                }
                catch (FormatException e)
                {
                    // Only FormatException is caught: missing or bad numbers and unknown slots or
                    // variants print their message and the loop goes on, while any other exception
                    // ends the program.
                    Console.WriteLine(e.Message);
                }
            }
        }

        private static void Run(string command, string[] args)
        {
            // Commands that need no spawned Honey are handled here and return.
            switch (command)
            {
                case "loadout":
                    // A variant name may hold spaces, so every word after the slot is joined back
                    // with single spaces; ChooseVariant matches it by name or by 1-based number.
                    ChooseVariant(Arg(args, 0, "slot"), string.Join(" ", args.Skip(1)));
                    return;
                case "skin":
                    // The float is cast to uint, which drops the fraction: "skin 1.9" sets 1.
                    game.Skin = (uint)Number(args, 0);
                    Console.WriteLine("skin " + game.Skin);
                    return;
                case "spawn":
                    // Either coordinate defaults to 0 when left out; y is always 0.
                    game.SpawnHoney(new Vector3(Number(args, 0, 0f), 0f, Number(args, 1, 0f)));
                    Console.WriteLine("Honey spawned at " + V(game.Honey.footPosition));
                    return;
                case "enemy":
                    // Needs x, y, z and a health; a fifth word "flying", in any case, sets the
                    // flag, and any other word or none leaves it false.
                    CharacterBody enemy = game.SpawnEnemy(new Vector3(Number(args, 0), Number(args, 1), Number(args, 2)), Number(args, 3),
                        args.Length > 4 && args[4].ToLowerInvariant() == "flying");
                    // A body without a CharacterMotor is reported as flying.
                    Console.WriteLine($"{enemy.name} spawned at {V(enemy.footPosition)} with {F(enemy.maxHealth)} health{(enemy.characterMotor ? "" : ", flying")}");
                    return;
                case "wall":
                    game.Wall(new Vector3(Number(args, 0), Number(args, 1), Number(args, 2)), new Vector3(Number(args, 3), Number(args, 4), Number(args, 5)));
                    Console.WriteLine("wall placed");
                    return;
                case "step":
                    // The cast drops the fraction: "step 2.7" passes 2.
                    Game.Step((int)Number(args, 0));
                    return;
            }

            // Commands that drive Honey stop here until it is spawned; "show" and unknown words go
            // on regardless, and Show copes with no Honey.
            if (!game.Honey && (command == "aim" || command == "move" || command == "press" || command == "damage" || command == "heal"))
            {
                Console.WriteLine("Honey is not spawned; spawn first");
                return;
            }
            switch (command)
            {
                case "aim":
                    // Normalizing makes the typed length irrelevant; all zeros gives a zero
                    // direction.
                    game.Honey.inputBank.aimDirection = new Vector3(Number(args, 0), Number(args, 1), Number(args, 2)).normalized;
                    return;
                case "move":
                    // The two numbers become x and z, so the move vector is always horizontal.
                    game.Honey.inputBank.moveVector = new Vector3(Number(args, 0), 0f, Number(args, 1));
                    return;
                case "press":
                    string slot = Arg(args, 0, "slot");
                    // Only the first four names in SlotNames can be pressed, while loadout accepts
                    // any name in the list.
                    if (!Game.SlotNames.Take(4).Contains(slot)) throw new FormatException("unknown slot: " + slot);
                    GenericSkill skill = Game.Slot(game.Honey.gameObject, slot);
                    // The skill is looked up before Press and read after it, so the name and
                    // cooldown printed are those after the attempt.
                    Console.WriteLine(game.Press(slot)
                        ? $"{slot}: {Game.SkillName(skill.skillDef)}"
                        : $"{slot}: {Game.SkillName(skill.skillDef)} is not ready (cooldown {F(skill.cooldownRemaining)} s)");
                    return;
                case "damage":
                    game.Damage(Number(args, 0));
                    return;
                case "heal":
                    game.Heal(Number(args, 0));
                    // Only heal prints Honey's health afterwards.
                    Console.WriteLine($"Honey health {F(game.Honey.healthComponent.health)}/{F(game.Honey.maxHealth)}");
                    return;
                case "show":
                    Show();
                    return;
                default:
                    Console.WriteLine("unknown command: " + command);
                    return;
            }
        }

        private static void ChooseVariant(string slot, string variant)
        {
            if (!Game.SlotNames.Contains(slot)) throw new FormatException("unknown slot: " + slot);
            // Variants come from the plug-in's body prefab, not from a spawned Honey, so a loadout
            // can be chosen before spawning.
            SkillFamily.Variant[] variants = Game.Slot(HoneyPlugin.HoneyBody, slot).skillFamily.variants;
            // A name match comes first, ignoring case, against Game.SkillName.
            int index = Array.FindIndex(variants, v => string.Equals(Game.SkillName(v.skillDef), variant, StringComparison.OrdinalIgnoreCase));
            // Failing a name, a number from 1 to the variant count picks by position: "2" gives
            // index 1. A variant whose name matches wins even if the text is numeric.
            if (index < 0 && int.TryParse(variant, out int number) && number >= 1 && number <= variants.Length) index = number - 1;
            if (index < 0) throw new FormatException($"unknown {slot} variant: {variant}");
            // The 0-based index is stored under the lower-cased slot name.
            game.Loadout[slot] = index;
            Console.WriteLine($"loadout {slot}: {Game.SkillName(variants[index].skillDef)}");
        }

        private static string Arg(string[] args, int index, string what)
        {
            if (index >= args.Length) throw new FormatException("missing " + what);
            // Lower-cased so that slot names match whatever case was typed.
            return args[index].ToLowerInvariant();
        }

        private static float Number(string[] args, int index, float? fallback = null)
        {
            // A missing argument takes the fallback when one is given; without one it is a
            // FormatException like a bad number.
            if (index >= args.Length && fallback.HasValue) return fallback.Value;
            if (index >= args.Length) throw new FormatException("missing number");
            // Invariant culture makes "." the decimal point whatever the machine's settings;
            // NumberStyles.Float also accepts a sign and exponents such as 1e3.
            if (!float.TryParse(args[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                throw new FormatException("not a number: " + args[index]);
            return value;
        }

        /// <summary>
        /// Rounds to two places and drops trailing zeros: 3.456 gives "3.46", 2.5 gives "2.5".
        /// Adding 0.0 turns a negative zero into positive, so -0.001 prints "0", not "-0".
        /// </summary>
        private static string F(float value) => (Math.Round(value, 2) + 0.0).ToString("0.##", CultureInfo.InvariantCulture);
        private static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";

        /// <summary>
        /// A short fingerprint of an icon's pixels, so two icons can be told apart.
        /// </summary>
        private static string IconPrint(Sprite icon)
        {
            // A null or destroyed icon prints "no icon".
            if (!icon) return "no icon";
            // Pixels are read row by row from y = 0; each colour is folded into one uint and mixed
            // in by xor and a wrapping uint multiply. Equal textures give equal prints, shown as 8
            // hex digits.
            uint hash = 2166136261;
            for (int y = 0; y < icon.texture.height; y++)
                for (int x = 0; x < icon.texture.width; x++)
                {
                    Color c = icon.texture.GetPixel(x, y);
                    hash = (hash ^ (uint)(c.r * 255 + c.g * 65025 + c.b * 16581375 + c.a * 7)) * 16777619;
                }
            return $"icon {icon.texture.width}x{icon.texture.height} {hash:x8}";
        }

        private static void PrintRegistered(BaseUnityPlugin plugin)
        {
            // The mod's survivor is taken to be the last SurvivorDef that ContentAddition holds.
            SurvivorDef survivor = ContentAddition.SurvivorDefs.Last();
            CharacterBody body = survivor.bodyPrefab.GetComponent<CharacterBody>();
            Console.WriteLine($"survivor {Language.GetString(survivor.displayNameToken)}, \"{Language.GetString(body.subtitleNameToken)}\":" +
                $" body {survivor.bodyPrefab.name}, display {survivor.displayPrefab.name}");
            Console.WriteLine($"  max health {F(body.baseMaxHealth)} +{F(body.levelMaxHealth)} a level, regen {F(body.baseRegen)} +{F(body.levelRegen)}," +
                $" damage {F(body.baseDamage)} +{F(body.levelDamage)}, armor {F(body.baseArmor)}, move speed {F(body.baseMoveSpeed)}, jumps {body.baseJumpCount}");
            foreach (string slot in Game.SlotNames)
            {
                GenericSkill skill = Game.Slot(survivor.bodyPrefab, slot);
                // Each variant is listed with its base recharge interval and icon print.
                Console.WriteLine($"  {slot}: " + string.Join(", ", skill.skillFamily.variants.Select(v =>
                    $"{Game.SkillName(v.skillDef)} ({F(v.skillDef.baseRechargeInterval)} s, {IconPrint(v.skillDef.icon)})")));
            }
            Console.WriteLine("  buffs: " + string.Join(", ", ContentAddition.BuffDefs.Select(b => b.name)));
            foreach (GameObject projectile in ContentAddition.Projectiles)
            {
                // Starts with the projectile's own components from the HoneyMod namespace, by type
                // name.
                List<string> parts = projectile.GetComponents<MonoBehaviour>().Where(c => c.GetType().Namespace == "HoneyMod")
                    .Select(c => c.GetType().Name).ToList();
                ProjectileSimple simple = projectile.GetComponent<ProjectileSimple>();
                ProjectileImpactExplosion impact = projectile.GetComponent<ProjectileImpactExplosion>();
                // Speed goes first and the blast text goes in at index 1, so when both are present
                // the list reads speed, blast, then the mod's components and the fuse.
                if (simple) parts.Insert(0, $"{F(simple.desiredForwardSpeed)} m/s");
                if (impact) parts.Insert(1, $"{F(impact.blastRadius)} m blast, {F(impact.lifetime)} s");
                HoneyProximityFuse fuse = projectile.GetComponent<HoneyProximityFuse>();
                if (fuse) parts.Add($"fuse {F(fuse.Radius)} m");
                Console.WriteLine($"  projectile {projectile.name}: {string.Join(", ", parts)}");
            }
            Console.WriteLine("  effects: " + string.Join(", ", ContentAddition.Effects.Select(e => e.name)));
            Console.WriteLine("  entity states: " + string.Join(", ", ContentAddition.EntityStates.Select(t => t.Name)));
            // The ModelSkinController is read from the model under the ModelLocator, not from the
            // body root.
            ModelSkinController skins = survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
            Console.WriteLine("  skins: " + string.Join(", ", skins.skins.Select(s => $"{Language.GetString(s.nameToken)} ({IconPrint(s.icon)})")));
            Console.WriteLine($"  figure: body {Figure(survivor.bodyPrefab)} parts, display {Figure(survivor.displayPrefab)} parts");
        }

        private static int Figure(GameObject prefab)
        {
            // Includes inactive children; a prefab without an applier counts as 0 parts.
            HoneySkinApplier applier = prefab.GetComponentInChildren<HoneySkinApplier>(true);
            return applier ? applier.Parts.Length : 0;
        }

        private static void Show()
        {
            CharacterBody honey = game.Honey;
            // With no Honey, only enemies, projectiles and effects are listed.
            if (honey)
            {
                HoneyRushAnimator rush = honey.GetComponent<HoneyRushAnimator>();
                Console.WriteLine($"Honey at {V(honey.footPosition)}: health {F(honey.healthComponent.health)}/{F(honey.maxHealth)}, damage {F(honey.damage)}," +
                    $" move speed {F(honey.moveSpeed)}, armor {F(honey.armor)}, sprinting {(honey.isSprinting ? "yes" : "no")}," +
                    $" rushing {(rush && rush.IsRushing ? "yes" : "no")}");
                IEnumerable<BuffDef> buffs = ContentAddition.BuffDefs.Where(honey.HasBuff);
                Console.WriteLine("  buffs: " + (buffs.Any() ? string.Join(", ", buffs.Select(b => b.name)) : "none"));
                // A machine whose state is still null shows "starting".
                Console.WriteLine("  states: " + string.Join(", ", honey.GetComponents<EntityStateMachine>().Select(m => $"{m.customName} {m.state?.GetType().Name ?? "starting"}")));
                Console.WriteLine("  skills: " + string.Join(", ", Game.SlotNames.Select(s =>
                {
                    GenericSkill skill = Game.Slot(honey.gameObject, s);
                    // A cooldown above 0 prints the seconds left; otherwise the skill shows as
                    // ready.
                    return $"{s} {Game.SkillName(skill.skillDef)} " + (skill.cooldownRemaining > 0f ? $"{F(skill.cooldownRemaining)} s" : "ready");
                })));
                Transform model = honey.GetComponent<ModelLocator>().modelTransform;
                // Finds bones by name with First, so the model must hold bones named chest, hand.l
                // and hand.r.
                Transform Bone(string name) => model.GetComponentsInChildren<Transform>().First(t => t.name == name);
                // The chest shows its y scale; the hands are given relative to Honey's feet.
                Console.WriteLine($"  pose: chest x{F(Bone("chest").localScale.y)}, left hand {V(Bone("hand.l").position - honey.footPosition)}," +
                    $" right hand {V(Bone("hand.r").position - honey.footPosition)}");
                ShowFigure(model);
            }
            // Enemies that have been destroyed fail Unity's bool test and are skipped.
            foreach (CharacterBody enemy in game.Enemies.Where(e => e))
                Console.WriteLine($"{enemy.name} at {V(enemy.footPosition)}: health {F(enemy.healthComponent.health)}/{F(enemy.maxHealth)}" +
                    (enemy.characterMotor && !enemy.characterMotor.isGrounded ? ", in the air" : ""));
            foreach (ProjectileController projectile in UnityEngine.Object.FindObjectsOfType<ProjectileController>())
            {
                // The ghost counts as shown if any renderer under it is enabled.
                bool ghostShown = projectile.ghost && projectile.ghost.GetComponentsInChildren<Renderer>().Any(r => r.enabled);
                // The first child, if any, is taken as the model, and its world rotation is
                // printed.
                Transform model = projectile.transform.childCount > 0 ? projectile.transform.GetChild(0) : null;
                Console.WriteLine($"projectile {projectile.name} at {V(projectile.transform.position)}: ghost {(ghostShown ? "shown" : "hidden")}" +
                    (model ? $", {model.name} turned {V(model.eulerAngles)}" : ""));
            }
            foreach (EffectComponent effect in UnityEngine.Object.FindObjectsOfType<EffectComponent>())
            {
                // Reach is the largest half x-scale of any renderer under the effect: a sphere
                // scaled 0.5 reaches 0.25 m. No renderers gives 0.
                float reach = effect.GetComponentsInChildren<Renderer>().Select(r => r.transform.lossyScale.x / 2f).DefaultIfEmpty(0f).Max();
                // An effect without effectData prints scale 1.
                Console.WriteLine($"effect {effect.name} at {V(effect.transform.position)}: scale {F(effect.effectData?.scale ?? 1f)}, reaches {F(reach)} m");
            }
        }

        /// <summary>
        /// The figure's visible parts by role, with their colour, and the groups they show.
        /// </summary>
        private static void ShowFigure(Transform model)
        {
            // A null model yields no applier, and the figure is reported as none.
            HoneySkinApplier applier = model ? model.GetComponent<HoneySkinApplier>() : null;
            if (!applier)
            {
                Console.WriteLine("  figure: none");
                return;
            }
            // A part is shown only if it exists, its renderer is enabled and its object is active
            // in the hierarchy. Indices are kept rather than renderers so that Roles and Groups
            // can be read at the same positions.
            List<int> shown = Enumerable.Range(0, applier.Parts.Length)
                .Where(i => applier.Parts[i] && applier.Parts[i].enabled && applier.Parts[i].gameObject.activeInHierarchy).ToList();
            HoneyModelHider hider = model.GetComponent<HoneyModelHider>();
            // Counts the original model meshes whose rendering is forced off.
            int hidden = hider ? hider.Originals.Count(r => r.forceRenderingOff) : 0;
            Console.WriteLine($"  figure: {shown.Count} of {applier.Parts.Length} parts shown, model meshes hidden {hidden}/{(hider ? hider.Originals.Length : 0)}");
            // Shown parts are grouped by role, and each role's colour is read from the material of
            // its first part only.
            foreach (IGrouping<int, int> role in shown.GroupBy(i => applier.Roles[i]))
            {
                Material material = applier.Parts[role.First()].sharedMaterial;
                // The role is marked glowing when the material has the _EMISSION keyword on.
                Console.WriteLine($"    {(HoneyRole)role.Key} x{role.Count()} #{ColorUtility.ToHtmlStringRGB(material.color)}" +
                    (material.IsKeywordEnabled("_EMISSION") ? " glowing" : ""));
            }
            // The shown parts' groups are OR-ed onto HoneyGroup.Base, so Base is always part of
            // the result.
            HoneyGroup groups = shown.Aggregate(HoneyGroup.Base, (g, i) => g | (HoneyGroup)applier.Groups[i]);
            Console.WriteLine("    groups: " + groups);
        }
    }
}
