using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HoneyMod
{
    /// <summary>
    /// Joins what the plug-in builds but nothing else starts: the body's two animators, the
    /// projectiles' own models and the skill icons.
    /// </summary>
    public static class HoneyAssets
    {
        // Apply: animatorleri, mermi modellerini ve ikonlari kurar.
        public static void Apply(HoneyPlugin plugin)
        {
            // ChestBeat and FourLegRush look these up on the body.
            HoneyPlugin.HoneyBody.AddComponent<HoneyChestBeatAnimator>();
            HoneyPlugin.HoneyBody.AddComponent<HoneyRushAnimator>();

            var banana = Paint("matHoneyBanana", Yellow);
            var stem = Paint("matHoneyBananaStem", new Color(0.36f, 0.24f, 0.1f));
            var wood = Paint("matHoneyBranch", Brown);
            var leaf = Paint("matHoneyLeaf", new Color(0.3f, 0.62f, 0.22f));
            Banana(HoneyPlugin.BananaProjectile, banana, stem);
            Banana(HoneyPlugin.BananaTossProjectile, banana, stem);
            Peel(HoneyPlugin.BananaPeelProjectile, banana, stem);
            Branch(HoneyPlugin.BoomerangProjectile, wood, leaf);

            DrawIcons();
        }

        static Material Paint(string name, Color color)
        {
            var material = new Material(HoneySkins.GetShader());
            material.name = name;
            material.color = color;
            return material;
        }

        // --- Mermi modelleri ---

        /// <summary>
        /// The grenade's ghost is hidden on the projectile and a model root takes its place, at
        /// the projectile's origin.
        /// </summary>
        static Transform Model(GameObject projectile, string name)
        {
            projectile.AddComponent<HoneyHideGhost>();
            var root = new GameObject(name).transform;
            root.SetParent(projectile.transform, false);
            return root;
        }

        static void Piece(Transform parent, PrimitiveType type, Vector3 pos, Vector3 euler, Vector3 size, Material material)
        {
            var go = GameObject.CreatePrimitive(type);
            var col = go.GetComponent<Collider>();
            // The collider is removed at once so the model never collides or blocks.
            if (col) UnityEngine.Object.DestroyImmediate(col);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(euler);
            go.transform.localScale = size;
            go.GetComponent<MeshRenderer>().sharedMaterial = material;
        }

        /// <summary>
        /// Three capsules bent along an arc, about 0.55 long, with dark tips; it tumbles end over
        /// end at HoneySpinner's 720 degrees a second.
        /// </summary>
        static void Banana(GameObject projectile, Material banana, Material stem)
        {
            var model = Model(projectile, "HoneyBananaModel");
            Piece(model, PrimitiveType.Capsule, Vector3.zero, new Vector3(0f, 0f, 90f), new Vector3(0.13f, 0.1f, 0.13f), banana);
            for (int side = -1; side <= 1; side += 2)
            {
                // Each end tilts up 25 degrees, so the banana curves like a smile.
                Piece(model, PrimitiveType.Capsule, new Vector3(side * 0.16f, 0.04f, 0f), new Vector3(0f, 0f, 90f + side * 25f),
                    new Vector3(0.11f, 0.09f, 0.11f), banana);
                Piece(model, PrimitiveType.Sphere, new Vector3(side * 0.27f, 0.1f, 0f), Vector3.zero, Vector3.one * 0.05f, stem);
            }
            model.gameObject.AddComponent<HoneySpinner>();
        }

        /// <summary>
        /// A flat peel: a disc 0.3 across with four flaps at 90 degrees, kept level by
        /// HoneyKeepUpright whatever the projectile's pitch.
        /// </summary>
        static void Peel(GameObject projectile, Material banana, Material stem)
        {
            var model = Model(projectile, "HoneyPeelModel");
            Piece(model, PrimitiveType.Sphere, Vector3.zero, Vector3.zero, new Vector3(0.3f, 0.05f, 0.3f), banana);
            for (int i = 0; i < 4; i++)
            {
                var yaw = 45f + i * 90f;
                var dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                Piece(model, PrimitiveType.Capsule, dir * 0.22f, new Vector3(90f, yaw, 0f), new Vector3(0.12f, 0.12f, 0.03f), banana);
            }
            Piece(model, PrimitiveType.Sphere, Vector3.up * 0.03f, Vector3.zero, Vector3.one * 0.06f, stem);
            model.gameObject.AddComponent<HoneyKeepUpright>();
        }

        /// <summary>
        /// Two arms in a flat V, 120 degrees apart, with a leaf, spinning about its up axis.
        /// </summary>
        static void Branch(GameObject projectile, Material wood, Material leaf)
        {
            var model = Model(projectile, "HoneyBranchModel");
            for (int side = -1; side <= 1; side += 2)
            {
                var yaw = side * 60f;
                var dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                Piece(model, PrimitiveType.Capsule, dir * 0.25f, new Vector3(90f, yaw, 0f), new Vector3(0.1f, 0.27f, 0.1f), wood);
            }
            Piece(model, PrimitiveType.Sphere, new Vector3(0f, 0.05f, 0.1f), Vector3.zero, new Vector3(0.14f, 0.03f, 0.22f), leaf);
            var spinner = model.gameObject.AddComponent<HoneySpinner>();
            spinner.Axis = Vector3.up;
        }

        // --- Ikonlar ---

        const int IconSize = 64;

        /// <summary>
        /// One icon: the background colour inside a rounded frame, then each layer painted over
        /// it in turn where its shape holds. Shapes read pixel centres from 0 to 1 with y up, so
        /// pixel (0, 0) is (0.0078, 0.0078) at 64 px.
        /// </summary>
        static Sprite Icon(Color background, params (Func<float, float, bool> shape, Color color)[] layers)
        {
            var texture = new Texture2D(IconSize, IconSize);
            var frame = IconShapes.RoundRect(0.03f, 0.03f, 0.97f, 0.97f, 0.16f);
            for (int y = 0; y < IconSize; y++)
                for (int x = 0; x < IconSize; x++)
                {
                    float u = (x + 0.5f) / IconSize, v = (y + 0.5f) / IconSize;
                    var color = frame(u, v) ? background : Color.clear;
                    foreach (var layer in layers)
                        if (layer.shape(u, v)) color = layer.color;
                    texture.SetPixel(x, y, color);
                }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, IconSize, IconSize), new Vector2(0.5f, 0.5f));
        }

        static readonly Color Yellow = new Color(1f, 0.84f, 0.2f);
        static readonly Color Brown = new Color(0.45f, 0.3f, 0.16f);
        static readonly Color Cream = new Color(0.96f, 0.9f, 0.72f);
        static readonly Color Dust = new Color(0.7f, 0.6f, 0.45f);
        static readonly Color Fur = new Color(0.25f, 0.22f, 0.24f);

        /// <summary>
        /// Keyed by SkillDef.skillName; every IconShapes function serves at least one icon.
        /// </summary>
        static readonly Dictionary<string, Func<Sprite>> Icons = new Dictionary<string, Func<Sprite>>
        {
            ["HoneyThrowBanana"] = () => Icon(new Color(0.2f, 0.35f, 0.55f),
                (IconShapes.Arc(0.55f, 0.62f, 0.22f, 0.34f, 200f, 330f), Yellow),
                (IconShapes.Segment(0.12f, 0.2f, 0.3f, 0.3f, 0.04f), Cream),
                (IconShapes.Segment(0.12f, 0.34f, 0.28f, 0.4f, 0.04f), Cream)),
            ["HoneyBananaPeel"] = () => Icon(new Color(0.3f, 0.45f, 0.25f),
                (IconShapes.Triangle(0.5f, 0.5f, 0.2f, 0.85f, 0.4f, 0.9f), Yellow),
                (IconShapes.Triangle(0.5f, 0.5f, 0.8f, 0.85f, 0.6f, 0.9f), Yellow),
                (IconShapes.Triangle(0.5f, 0.5f, 0.35f, 0.12f, 0.65f, 0.12f), Yellow),
                (IconShapes.Circle(0.5f, 0.5f, 0.14f), Cream)),
            ["HoneyGroundPound"] = () => Icon(new Color(0.5f, 0.25f, 0.15f),
                (IconShapes.RoundRect(0.32f, 0.45f, 0.68f, 0.82f, 0.08f), Fur),
                (IconShapes.Segment(0.1f, 0.3f, 0.9f, 0.3f, 0.06f), Dust),
                (IconShapes.Triangle(0.2f, 0.3f, 0.28f, 0.3f, 0.14f, 0.12f), Dust),
                (IconShapes.Triangle(0.72f, 0.3f, 0.8f, 0.3f, 0.86f, 0.12f), Dust)),
            ["HoneyBananaBunch"] = () => Icon(new Color(0.45f, 0.3f, 0.5f),
                (IconShapes.Arc(0.42f, 0.7f, 0.2f, 0.3f, 210f, 320f), Yellow),
                (IconShapes.Arc(0.55f, 0.62f, 0.2f, 0.3f, 210f, 320f), Yellow),
                (IconShapes.Arc(0.68f, 0.54f, 0.2f, 0.3f, 210f, 320f), Yellow),
                (IconShapes.Circle(0.3f, 0.78f, 0.06f), Brown)),
            ["HoneyGorillaLeap"] = () => Icon(new Color(0.2f, 0.45f, 0.5f),
                (IconShapes.Arc(0.5f, 0.25f, 0.3f, 0.38f, 20f, 160f), Cream),
                (IconShapes.Triangle(0.76f, 0.3f, 0.94f, 0.3f, 0.85f, 0.12f), Cream),
                (IconShapes.Segment(0.12f, 0.12f, 0.88f, 0.12f, 0.05f), Dust)),
            ["HoneyFourLegRush"] = () => Icon(new Color(0.55f, 0.35f, 0.15f),
                (IconShapes.Segment(0.12f, 0.35f, 0.5f, 0.35f, 0.06f), Cream),
                (IconShapes.Segment(0.18f, 0.5f, 0.55f, 0.5f, 0.06f), Cream),
                (IconShapes.Segment(0.12f, 0.65f, 0.5f, 0.65f, 0.06f), Cream),
                (IconShapes.Triangle(0.58f, 0.22f, 0.58f, 0.78f, 0.9f, 0.5f), Yellow)),
            ["HoneyBranchBoomerang"] = () => Icon(new Color(0.25f, 0.4f, 0.3f),
                (IconShapes.Segment(0.2f, 0.25f, 0.5f, 0.75f, 0.1f), Brown),
                (IconShapes.Segment(0.5f, 0.75f, 0.8f, 0.25f, 0.1f), Brown),
                (IconShapes.Circle(0.5f, 0.75f, 0.08f), new Color(0.3f, 0.62f, 0.22f))),
            ["HoneyChestBeat"] = () => Icon(new Color(0.6f, 0.2f, 0.2f),
                (IconShapes.Arc(0.5f, 0.5f, 0.3f, 0.36f, 30f, 150f), Cream),
                (IconShapes.Circle(0.36f, 0.42f, 0.13f), Fur),
                (IconShapes.Circle(0.64f, 0.42f, 0.13f), Fur)),
            ["HoneyBananaEnergy"] = () => Icon(new Color(0.2f, 0.2f, 0.35f),
                (IconShapes.Circle(0.5f, 0.5f, 0.34f), Yellow),
                (IconShapes.Triangle(0.55f, 0.8f, 0.35f, 0.45f, 0.52f, 0.45f), Brown),
                (IconShapes.Triangle(0.45f, 0.2f, 0.65f, 0.55f, 0.48f, 0.55f), Brown)),
            ["HoneyThickFur"] = () => Icon(new Color(0.3f, 0.3f, 0.3f),
                (IconShapes.RoundRect(0.22f, 0.15f, 0.78f, 0.85f, 0.2f), Fur),
                (IconShapes.Segment(0.35f, 0.3f, 0.4f, 0.7f, 0.05f), Dust),
                (IconShapes.Segment(0.5f, 0.28f, 0.5f, 0.72f, 0.05f), Dust),
                (IconShapes.Segment(0.65f, 0.3f, 0.6f, 0.7f, 0.05f), Dust)),
        };

        /// <summary>
        /// Reaches every def through the body's four SkillLocator slots and its passive slot, and
        /// gives each def with a drawing its own icon in place of the borrowed Commando one.
        /// </summary>
        static void DrawIcons()
        {
            var locator = HoneyPlugin.HoneyBody.GetComponent<SkillLocator>();
            var slots = new List<GenericSkill> { locator.primary, locator.secondary, locator.utility, locator.special };
            foreach (var slot in HoneyPlugin.HoneyBody.GetComponents<GenericSkill>())
                if (slot.skillName == HoneyPlugin.PassiveSlotName) slots.Add(slot);

            foreach (var slot in slots)
                foreach (var variant in slot.skillFamily.variants)
                    if (Icons.TryGetValue(variant.skillDef.skillName, out var draw))
                        variant.skillDef.icon = draw();
        }
    }
}
