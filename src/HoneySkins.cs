/*
 * Defines the skin palettes and turns them into game skins and materials. Setup registers a name
 * token and a SkinDef with a generated icon for each palette on the body model. It installs that
 * array on the model's ModelSkinController, adding one if absent, and copies it to every
 * controller under the display prefab. GetMaterial builds one material per palette and role on
 * first request and caches it for HoneySkinApplier to assign. Setup reads HoneyPlugin.HoneyBody,
 * so that must be set first.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace HoneyMod
{
    public static class HoneySkins
    {
        /// <summary>
        /// Second dimension of the cache, so every HoneyRole cast to int must be below it.
        /// </summary>
        private const int RoleCount = 10;
        /// <summary>
        /// Indexed [palette, role] and created on the first GetMaterial call.
        /// </summary>
        private static Material[,] materials;
        private static Shader shader;

        /// <summary>
        /// Array order is the skin index shared by the SkinDefs, the skin controller and the
        /// material cache.
        /// </summary>
        public static readonly HoneySkinPalette[] Palettes = new HoneySkinPalette[]
        {
            new HoneySkinPalette {
                // Groups picks which grouped parts HoneySkinApplier shows for this skin, and the
                // four Icon colours fill the icon's sides.
                Name = "Default", TokenKey = "DEFAULT", DisplayName = "Default",
                Fur = H("#2C2B30"), Silver = H("#9A9DA6"), Skin = H("#4E3F3A"),
                Brow = H("#1C1B1F"), Eye = H("#141414"),
                Armor = H("#46525E"), ArmorDark = H("#2A323A"), Accent = H("#E3A72F"),
                Glow = H("#5FD8EA"), Cape = H("#000000"),
                Groups = HoneyGroup.Armor | HoneyGroup.Visor | HoneyGroup.Packs,
                IconTop = H("#E3A72F"), IconRight = H("#5FD8EA"), IconBottom = H("#46525E"), IconLeft = H("#2C2B30"),
            },
            new HoneySkinPalette {
                Name = "Monarch", TokenKey = "MONARCH", DisplayName = "Silverback Monarch",
                Fur = H("#E6E1D6"), Silver = H("#FFFFFF"), Skin = H("#5A4A44"),
                Brow = H("#C9C2B4"), Eye = H("#1A1A1A"),
                Armor = H("#C9A24A"), ArmorDark = H("#8A6B2A"), Accent = H("#8E1F2B"),
                Glow = H("#FFD27A"), Cape = H("#7A1B26"),
                Groups = HoneyGroup.Armor | HoneyGroup.Crown | HoneyGroup.Cape,
                IconTop = H("#E6E1D6"), IconRight = H("#C9A24A"), IconBottom = H("#7A1B26"), IconLeft = H("#8E1F2B"),
            },
            new HoneySkinPalette {
                Name = "Magma", TokenKey = "MAGMA", DisplayName = "Magma Brute",
                Fur = H("#1C1718"), Silver = H("#3A3133"), Skin = H("#2E2524"),
                Brow = H("#120E0F"), Eye = H("#FFB347"), EyeGlow = true,
                Armor = H("#322A2B"), ArmorDark = H("#1E1919"), Accent = H("#FF7A1F"),
                Glow = H("#FF5A12"), Cape = H("#000000"),
                Groups = HoneyGroup.Armor | HoneyGroup.Horns | HoneyGroup.Cracks | HoneyGroup.Packs,
                IconTop = H("#FF5A12"), IconRight = H("#FF7A1F"), IconBottom = H("#322A2B"), IconLeft = H("#1C1718"),
            },
            new HoneySkinPalette {
                Name = "Glacier", TokenKey = "GLACIER", DisplayName = "Glacier Warden",
                Fur = H("#B9D3E0"), Silver = H("#EEF6FA"), Skin = H("#5D6E7A"),
                Brow = H("#9FB9C7"), Eye = H("#12324A"),
                Armor = H("#F2F6F8"), ArmorDark = H("#9DB3C2"), Accent = H("#2E6E9E"),
                Glow = H("#8FE6FF"), Cape = H("#000000"),
                Groups = HoneyGroup.Armor | HoneyGroup.Visor | HoneyGroup.Ice | HoneyGroup.Packs,
                IconTop = H("#EEF6FA"), IconRight = H("#8FE6FF"), IconBottom = H("#2E6E9E"), IconLeft = H("#B9D3E0"),
            },
        };

        /// <summary>
        /// Read only when a material is first built, so later changes affect only materials not yet
        /// cached.
        /// </summary>
        public static float GlowPower = 2.5f;
        public static float ArmorSmoothness = 0.55f;

        private static Color H(string hex)
        {
            // An unparsable string yields magenta, so a bad colour shows up visibly instead of
            // throwing.
            return ColorUtility.TryParseHtmlString(hex, out Color color) ? color : Color.magenta;
        }

        public static void Setup()
        {
            ModelLocator locator = HoneyPlugin.HoneyBody ? HoneyPlugin.HoneyBody.GetComponent<ModelLocator>() : null;
            GameObject root = locator && locator.modelTransform ? locator.modelTransform.gameObject : null;
            // Without the body model nothing is registered and no skin controller is touched.
            if (!root)
            {
                Debug.LogWarning("[HoneyMod] Skinler eklenemedi: model bulunamadi.");
                return;
            }

            SkinDef[] skinDefs = new SkinDef[Palettes.Length];
            for (int i = 0; i < Palettes.Length; i++)
            {
                HoneySkinPalette palette = Palettes[i];
                // Example: with Prefix "P" the Magma token is "PSKIN_MAGMA_NAME".
                string token = HoneyPlugin.Prefix + "SKIN_" + palette.TokenKey + "_NAME";
                LanguageAPI.Add(token, palette.DisplayName);
                skinDefs[i] = Skins.CreateNewSkinDef(new SkinDefParamsInfo
                {
                    Name = "skinHoney" + palette.Name,
                    NameToken = token,
                    Icon = Skins.CreateSkinIcon(palette.IconTop, palette.IconRight, palette.IconBottom, palette.IconLeft),
                    RootObject = root,
                    UnlockableDef = null,
                });
            }

            ModelSkinController controller = root.GetComponent<ModelSkinController>();
            if (!controller) controller = root.AddComponent<ModelSkinController>();
            // Replaces any skins the controller already had.
            controller.skins = skinDefs;

            // Display controllers get the same array, so they list the same skins in the same
            // order.
            if (HoneyPlugin.HoneyDisplay)
            {
                ModelSkinController[] others = HoneyPlugin.HoneyDisplay.GetComponentsInChildren<ModelSkinController>(true);
                foreach (ModelSkinController other in others) other.skins = skinDefs;
            }
        }

        public static Material GetMaterial(int skin, HoneyRole role)
        {
            if (materials == null) materials = new Material[Palettes.Length, RoleCount];
            // Out-of-range skin indices are clamped to the nearest palette instead of rejected;
            // the role is not checked.
            skin = Mathf.Clamp(skin, 0, Palettes.Length - 1);
            Material material = materials[skin, (int)role];
            // Unity's null test also catches destroyed materials, which are then rebuilt.
            if (!material)
            {
                material = CreateMaterial(Palettes[skin], role);
                materials[skin, (int)role] = material;
            }
            return material;
        }

        private static Material CreateMaterial(HoneySkinPalette p, HoneyRole role)
        {
            Material material = new Material(GetShader());
            material.name = "matHoney" + p.Name + role.ToString();

            Color color = p.Get(role);
            material.color = color;
            // Glow always emits, while Eye emits only on palettes with EyeGlow. Both the
            // _EmColor/_EmPower pair and the _EmissionColor keyword are set, so either shader
            // family can show it.
            if (role == HoneyRole.Glow || (role == HoneyRole.Eye && p.EyeGlow))
            {
                material.SetColor("_EmColor", color);
                material.SetFloat("_EmPower", GlowPower);
                material.SetColor("_EmissionColor", color * GlowPower);
                material.EnableKeyword("_EMISSION");
            }
            // Only the three armour roles get a custom smoothness; others keep the shader default.
            if (role == HoneyRole.Armor || role == HoneyRole.ArmorDark || role == HoneyRole.Accent)
            {
                material.SetFloat("_Smoothness", ArmorSmoothness);
            }
            return material;
        }

        /// <summary>
        /// Tries the game's standard shader by its addressable key, then by name, then Unity's
        /// Standard, then Sprites/Default. WaitForCompletion blocks until the load finishes, and
        /// the first shader found is cached for all later materials.
        /// </summary>
        internal static Shader GetShader()
        {
            if (!shader)
            {
                try { shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion(); }
                catch { shader = null; }
                if (!shader) shader = Shader.Find("Hopoo Games/Deferred/Standard");
                if (!shader) shader = Shader.Find("Standard");
                if (!shader) shader = Shader.Find("Sprites/Default");
            }
            return shader;
        }
    }
}
