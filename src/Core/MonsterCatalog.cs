using System;
using System.Collections.Generic;

namespace ZalleZa.Core;

// Size groups of the remains boxes. Other is the one entry for monsters of other mods.
public enum MonsterTier
{
    Small,
    Medium,
    Large,
    Other,
}

// What a tier's box is like: weight in pounds, whether it needs both hands, and its side in units.
public sealed class TierSpec
{
    public TierSpec(int weightLb, bool twoHanded, float boxSize)
    {
        WeightLb = weightLb;
        TwoHanded = twoHanded;
        BoxSize = boxSize;
    }

    public int WeightLb { get; }
    public bool TwoHanded { get; }
    public float BoxSize { get; }
}

// One kind of monster whose kill leaves remains. Key is the game's enemy class name.
public sealed class MonsterEntry
{
    public MonsterEntry(string key, string displayName, string portugueseName, MonsterTier tier, int minValue, int maxValue)
    {
        Key = key;
        DisplayName = displayName;
        PortugueseName = portugueseName;
        Tier = tier;
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public string Key { get; }
    // The game's own (English) name; the game is not translated, so Portuguese texts use it too.
    public string DisplayName { get; }
    // Differs from DisplayName only where the mod names the monster itself (the Other entry).
    internal string PortugueseName { get; }
    public MonsterTier Tier { get; }
    public int MinValue { get; }
    public int MaxValue { get; }

    public string ItemNameIn(Language language) => language == Language.English
        ? DisplayName + " remains"
        : "Restos de " + (Tier == MonsterTier.Other ? PortugueseName.ToLowerInvariant() : PortugueseName);
}

public static class MonsterCatalog
{
    private const string OtherKey = "Other";

    /// <summary>
    /// Item ids are 41000 + index (RemainsItems), so new monsters go at the end of their block
    /// only when no release shipped the order yet; Other stays last.
    /// </summary>
    public static IReadOnlyList<MonsterEntry> Entries { get; } = new[]
    {
        Monster("HoarderBugAI", "Hoarding bug", MonsterTier.Small, 20, 40),
        Monster("CentipedeAI", "Snare flea", MonsterTier.Small, 25, 45),
        Monster("DoublewingAI", "Manticoil", MonsterTier.Small, 15, 30),
        Monster("FlowerSnakeEnemy", "Tulip snake", MonsterTier.Small, 15, 30),
        Monster("PufferAI", "Spore lizard", MonsterTier.Medium, 30, 55),
        Monster("CrawlerAI", "Thumper", MonsterTier.Medium, 45, 80),
        Monster("SandSpiderAI", "Bunker spider", MonsterTier.Medium, 50, 85),
        Monster("FlowermanAI", "Bracken", MonsterTier.Medium, 60, 100),
        Monster("BaboonBirdAI", "Baboon hawk", MonsterTier.Medium, 40, 70),
        Monster("NutcrackerEnemyAI", "Nutcracker", MonsterTier.Medium, 60, 95),
        Monster("MaskedPlayerEnemy", "Masked", MonsterTier.Medium, 55, 90),
        Monster("ButlerEnemyAI", "Butler", MonsterTier.Medium, 60, 100),
        Monster("BushWolfEnemy", "Kidnapper fox", MonsterTier.Medium, 55, 90),
        Monster("CaveDwellerAI", "Maneater", MonsterTier.Medium, 70, 110),
        Monster("MouthDogAI", "Eyeless dog", MonsterTier.Large, 90, 140),
        Monster("ForestGiantAI", "Forest Keeper", MonsterTier.Large, 120, 180),
        Monster("GiantKiwiAI", "Giant sapsucker", MonsterTier.Large, 110, 170),
        new MonsterEntry(OtherKey, "Monster", "Monstro", MonsterTier.Other, 30, 80),
    };

    public static IReadOnlyDictionary<MonsterTier, TierSpec> Tiers { get; } = new Dictionary<MonsterTier, TierSpec>
    {
        [MonsterTier.Small] = new TierSpec(10, false, 0.5f),
        [MonsterTier.Medium] = new TierSpec(25, true, 0.8f),
        [MonsterTier.Large] = new TierSpec(45, true, 1.1f),
        [MonsterTier.Other] = new TierSpec(20, true, 0.7f),
    };

    private static readonly Dictionary<string, MonsterEntry> ByKey = BuildIndex();

    private static MonsterEntry Other => ByKey[OtherKey];

    /// <summary>
    /// Class names come most derived first, so a mod's subclass of a base-game enemy gets that
    /// enemy's entry and an exact match wins over its base. Nothing known gives Other.
    /// </summary>
    public static MonsterEntry Resolve(IEnumerable<string> classNames)
    {
        if (classNames != null)
            foreach (string name in classNames)
                if (name != null && ByKey.TryGetValue(name, out MonsterEntry entry))
                    return entry;
        return Other;
    }

    /// <summary>
    /// Current key names. The game's names are kept as they are; renaming one here orphans the
    /// values saved under it (ConfigKeys.MonsterMin).
    /// </summary>
    public static string EnglishConfigName(MonsterEntry entry) =>
        entry.Tier == MonsterTier.Other ? "Other monsters" : entry.DisplayName;

    /// <summary>
    /// The names the Portuguese releases wrote before " - valor minimo": the game's names, and a
    /// group name for Other, without accents like every old key. Fixed forever: old files hold them.
    /// </summary>
    public static string ConfigName(MonsterEntry entry) =>
        entry.Tier == MonsterTier.Other ? "Outros monstros" : entry.DisplayName;

    /// <summary>
    /// The oldest releases priced remains per tier, as "<prefix> - valor minimo"; these keys are
    /// only dropped now (ConfigKeys.BuildObsolete), so they must not equal any ConfigName.
    /// </summary>
    public static string ConfigPrefix(MonsterTier tier) => tier switch
    {
        MonsterTier.Small => "Pequenos",
        MonsterTier.Medium => "Medios",
        MonsterTier.Large => "Grandes",
        MonsterTier.Other => "Outros",
        _ => throw new ArgumentOutOfRangeException(nameof(tier)),
    };

    private static MonsterEntry Monster(string key, string name, MonsterTier tier, int min, int max) =>
        new(key, name, name, tier, min, max);

    private static Dictionary<string, MonsterEntry> BuildIndex()
    {
        var index = new Dictionary<string, MonsterEntry>(StringComparer.Ordinal);
        foreach (MonsterEntry entry in Entries)
            index.Add(entry.Key, entry);
        return index;
    }
}

// The colour of each tier's box, so size shows at a glance.
public static class TierColors
{
    public static (float red, float green, float blue) For(MonsterTier tier) => tier switch
    {
        MonsterTier.Small => (0.35f, 0.7f, 0.3f),
        MonsterTier.Medium => (0.85f, 0.65f, 0.2f),
        MonsterTier.Large => (0.75f, 0.2f, 0.2f),
        _ => (0.5f, 0.45f, 0.6f),
    };
}
