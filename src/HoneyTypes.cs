using System;

namespace HoneyMod
{
    /// <summary>
    /// What a figure part is made of, one colour each in every palette. The values run from 0 to
    /// 9, the columns of HoneySkins' material table: Glow is column 8.
    /// </summary>
    public enum HoneyRole
    {
        Fur,
        Silver,
        Skin,
        Brow,
        Eye,
        Armor,
        ArmorDark,
        Accent,
        Glow,
        Cape
    }

    /// <summary>
    /// The optional sets of parts a skin shows. Base is no bit, so a Base part always shows;
    /// Armor | Visor | Packs is 131.
    /// </summary>
    [Flags]
    public enum HoneyGroup
    {
        Base = 0,
        Armor = 1,
        Visor = 2,
        Crown = 4,
        Cape = 8,
        Horns = 16,
        Cracks = 32,
        Ice = 64,
        Packs = 128
    }

    /// <summary>
    /// Skin indexes by name: Normal is index 0, the Default palette.
    /// </summary>
    public static class SkinType
    {
        public const int Normal = 0;
    }
}
