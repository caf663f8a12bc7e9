/*
 * Holds two independent pieces. The first is a server-side component that, every fixed step, keeps
 * the Thick Fur buff on a body while the passive is equipped, the body is alive and its combined
 * health fraction is under the threshold. The second is a plain data class of named skin colours
 * that is looked up by body role.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HoneyMod
{
    // ---------------------------------------------------------------------------------------------
    // Passive: Thick Fur - below half health the body carries the Thick Fur buff. The buff is
    // added and removed on the server only; NetworkServer.active guards inside.
    // ---------------------------------------------------------------------------------------------
    public class HoneyPassiveController : MonoBehaviour
    {
        private CharacterBody body;

        void Awake()
        {
            this.body = base.GetComponent<CharacterBody>();
        }

        void FixedUpdate()
        {
            // Skips clients and bodies whose CharacterBody or HealthComponent is missing, so only
            // the server changes the buff.
            if (!NetworkServer.active || !this.body || !this.body.healthComponent)
                return;

            // The comparison is strict, so a body sitting exactly at the threshold does not get
            // the buff; a dead body loses it.
            bool wantBuff = HoneyPlugin.HasPassive(this.body, HoneyPlugin.ThickFurPassive) && this.body.healthComponent.alive
                            && this.body.healthComponent.combinedHealthFraction < HoneyPlugin.ThickFurThreshold;
            bool hasBuff = this.body.HasBuff(HoneyPlugin.ThickFurBuff);

            // Adding or removing only when the wanted and current states differ keeps the buff at
            // one stack, instead of adding a stack every fixed step.
            if (wantBuff && !hasBuff)
                this.body.AddBuff(HoneyPlugin.ThickFurBuff);
            else if (!wantBuff && hasBuff)
                this.body.RemoveBuff(HoneyPlugin.ThickFurBuff);
        }
    }

    // ---------------------------------------------------------------------------------------------
    // One clothing option: a named colour palette with one colour per body role.
    // ---------------------------------------------------------------------------------------------
    public class HoneySkinPalette
    {
        public string Name;
        public string TokenKey;
        public string DisplayName;
        public Color Fur;
        public Color Silver;
        public Color Skin;
        public Color Brow;
        public Color Eye;
        public Color Armor;
        public Color ArmorDark;
        public Color Accent;
        public Color Glow;
        public Color Cape;
        public bool EyeGlow;
        public HoneyGroup Groups;

        // Skin icon colours, N/E/S/W
        public Color IconTop, IconRight, IconBottom, IconLeft;

        /// <summary>
        /// Any role not matched above, including Cape itself, falls through to the Cape colour.
        /// </summary>
        public Color Get(HoneyRole role)
        {
            switch (role)
            {
                case HoneyRole.Fur: return Fur;
                case HoneyRole.Silver: return Silver;
                case HoneyRole.Skin: return Skin;
                case HoneyRole.Brow: return Brow;
                case HoneyRole.Eye: return Eye;
                case HoneyRole.Armor: return Armor;
                case HoneyRole.ArmorDark: return ArmorDark;
                case HoneyRole.Accent: return Accent;
                case HoneyRole.Glow: return Glow;
                default: return Cape;
            }
        }
    }
}
