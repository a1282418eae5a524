/*
 * Names every config section and key, both the current English ones and the Portuguese ones of
 * earlier releases. From them it builds the lists a loader walks: All current keys, Renames and
 * EnglishRenames, which pair an old key with the current key that inherits its value, and Obsolete
 * keys with no successor. Monster keys are generated, two per MonsterCatalog entry, so All and
 * Renames grow with the catalog.
 */
using System.Collections.Generic;

namespace ZalleZa.Core;

// One place for every key and section name, instead of the same literal written twice.
public static class ConfigKeys
{
    /// <summary>
    /// The number prefix is part of the section name itself, so renumbering a section yields a
    /// different name.
    /// </summary>
    public const string General = "0. General";
    public const string Keys = "1. Keys";
    public const string Healing = "2. Healing";
    public const string Ship = "3. Ship";
    public const string Monsters = "4. Monsters";
    public const string Group = "5. Group";
    public const string BeltBag = "6. Belt bag";
    public const string Day = "7. Day";
    public const string Cosmetics = "8. Cosmetics";

    // Section names of earlier releases, in Portuguese, kept so the migration can find them.
    private const string OldKeys = "1. Teclas";
    private const string OldHealing = "2. Cura";
    private const string OldShip = "3. Nave";
    private const string OldMonsters = "4. Monstros";
    private const string OldGroup = "5. Grupo";
    private const string OldBeltBag = "6. Pochete";
    private const string OldDay = "7. Dia";

    /// <summary>
    /// There are nine current sections; General and Cosmetics have no Portuguese predecessor, which
    /// is why OldSections holds only seven.
    /// </summary>
    public static IReadOnlyList<string> Sections { get; } = new[]
    {
        General, Keys, Healing, Ship, Monsters, Group, BeltBag, Day, Cosmetics,
    };

    public static IReadOnlyList<string> OldSections { get; } = new[]
    {
        OldKeys, OldHealing, OldShip, OldMonsters, OldGroup, OldBeltBag, OldDay,
    };

    /// <summary>
    /// Each key pairs one of the section constants above with its own name inside that section.
    /// </summary>
    public static readonly ConfigKey Language = new(General, "Language");

    /// <summary>
    /// Besides key bindings, this section also holds display options such as the crosshair, slot
    /// values and the weight unit.
    /// </summary>
    public static readonly ConfigKey SlotHotkeys = new(Keys, "Number keys select slots");
    public static readonly ConfigKey SlotSwitchInterval = new(Keys, "Slot switch interval (s)");
    public static readonly ConfigKey ShowSlotNumbers = new(Keys, "Show slot numbers");
    public static readonly ConfigKey SellAllAtCounter = new(Keys, "Sell all at the counter");
    public static readonly ConfigKey DropScrap = new(Keys, "Drop scrap key");
    public static readonly ConfigKey MoveEmotes = new(Keys, "Move emotes to 5 and 6");
    public static readonly ConfigKey ShowSlotValues = new(Keys, "Show slot values");
    public static readonly ConfigKey WeightInKilograms = new(Keys, "Weight in kg");
    public static readonly ConfigKey ShowReais = new(Keys, "Show values in reais (R$)");
    public static readonly ConfigKey ShowInventoryTotal = new(Keys, "Show inventory total");
    public static readonly ConfigKey ShowCrosshair = new(Keys, "Show crosshair");
    public static readonly ConfigKey KeyPrompts = new(Keys, "Prompts show your keys");

    public static readonly ConfigKey Regen = new(Healing, "Gradual healing");
    public static readonly ConfigKey RegenDelay = new(Healing, "Delay before healing (s)");
    public static readonly ConfigKey RegenSecondsPerPoint = new(Healing, "Seconds per health point");
    public static readonly ConfigKey ShowHealthNumbers = new(Healing, "Show health numbers");

    public static readonly ConfigKey ShipHeal = new(Ship, "Heal when entering the ship");
    public static readonly ConfigKey ShipRecharge = new(Ship, "Recharge batteries in the ship");
    public static readonly ConfigKey ShipRechargeSeconds = new(Ship, "Seconds to full charge");

    public static readonly ConfigKey Remains = new(Monsters, "Sellable monster remains");
    public static readonly ConfigKey ShowKiller = new(Monsters, "Show who killed it");
    public static readonly ConfigKey ShowRemainsNames = new(Monsters, "Show names on boxes");

    public static readonly ConfigKey DeathNotices = new(Group, "Death notices");

    public static readonly ConfigKey DailyScoreboard = new(Group, "Daily scoreboard");

    public static readonly ConfigKey BeltBagScrap = new(BeltBag, "Scrap in belt bag");
    public static readonly ConfigKey BeltBagScrapLimit = new(BeltBag, "Belt bag scrap limit");
    public static readonly ConfigKey BeltBagScrapWeight = new(BeltBag, "Belt bag scrap weight (%)");

    public static readonly ConfigKey DayLengthMinutes = new(Day, "Day length (minutes)");

    public static readonly ConfigKey CosmeticPoints = new(Cosmetics, "Cosmetic points");
    public static readonly ConfigKey PointsFromSales = new(Cosmetics, "Points from sales (%)");

    // Older healing keys, still readable by the migration.

    public static readonly ConfigKey LegacyRegenDelay = new(OldHealing, "Espera apos dano (s)");

    /// <summary>
    /// Neither legacy key is in All or Renames; their old names differ from the ones Renames maps
    /// onto RegenDelay and RegenSecondsPerPoint.
    /// </summary>
    public static readonly ConfigKey LegacyRegenSecondsPerPoint = new(OldHealing, "Segundos por ponto de vida");

    /// <summary>
    /// Static initialisers run in declaration order, so this property and the lists after it must
    /// stay below the key fields they read. If they were placed above those fields, they would
    /// capture fields that are not yet assigned.
    /// </summary>
    public static IReadOnlyList<ConfigKey> All { get; } = BuildAll();

    // Old name -> new name.
    public static IReadOnlyList<KeyRename> Renames { get; } = BuildRenames();

    // Value is kept, the name is not.
    public static IReadOnlyList<KeyRename> EnglishRenames { get; } = new[]
    {
        new KeyRename(new ConfigKey(Keys, "Drop all key"), DropScrap),
    };

    // Keys no longer bound by any release.
    public static IReadOnlyList<ConfigKey> Obsolete { get; } = BuildObsolete();

    /// <summary>
    /// With N catalog entries, the result holds the 31 fixed keys in section order, then 2N monster
    /// keys in catalog order, min before max.
    /// </summary>
    private static List<ConfigKey> BuildAll()
    {
        var all = new List<ConfigKey>
        {
            Language, SlotHotkeys, SlotSwitchInterval, ShowSlotNumbers,
            SellAllAtCounter, DropScrap, MoveEmotes, ShowSlotValues, WeightInKilograms,
            ShowReais, ShowInventoryTotal, ShowCrosshair, KeyPrompts,
            Regen, RegenDelay, RegenSecondsPerPoint, ShowHealthNumbers,
            ShipHeal, ShipRecharge, ShipRechargeSeconds,
            Remains, ShowKiller, ShowRemainsNames,
            DeathNotices,
            DailyScoreboard,
            BeltBagScrap, BeltBagScrapLimit, BeltBagScrapWeight,
            DayLengthMinutes,
            CosmeticPoints, PointsFromSales,
        };
        foreach (var entry in MonsterCatalog.Entries)
        {
            all.Add(MonsterMin(entry));
            all.Add(MonsterMax(entry));
        }
        return all;
    }

    /// <summary>
    /// There are 28 fixed Portuguese-to-English pairs, then two per monster entry. Language,
    /// CosmeticPoints and PointsFromSales have none because their sections had no earlier name.
    /// </summary>
    private static List<KeyRename> BuildRenames()
    {
        var renames = new List<KeyRename>
        {
            Rename(OldKeys, "Trocar slot com numeros", SlotHotkeys),
            Rename(OldKeys, "Intervalo entre trocas (s)", SlotSwitchInterval),
            Rename(OldKeys, "Mostrar numeros nos slots", ShowSlotNumbers),
            Rename(OldKeys, "Largar tudo", DropScrap),
            Rename(OldKeys, "Vender tudo no balcao", SellAllAtCounter),
            Rename(OldKeys, "Mover emotes para 5 e 6", MoveEmotes),
            Rename(OldKeys, "Mostrar valor nos slots", ShowSlotValues),
            Rename(OldKeys, "Peso em kg", WeightInKilograms),
            Rename(OldKeys, "Mostrar em reais", ShowReais),
            Rename(OldKeys, "Mostrar total do inventario", ShowInventoryTotal),
            Rename(OldKeys, "Mostrar mira", ShowCrosshair),
            Rename(OldKeys, "Teclas certas nos avisos", KeyPrompts),
            Rename(OldHealing, "Cura gradual", Regen),
            Rename(OldHealing, "Espera antes de curar (s)", RegenDelay),
            Rename(OldHealing, "Segundos por ponto de cura", RegenSecondsPerPoint),
            Rename(OldHealing, "Mostrar vida em numeros", ShowHealthNumbers),
            Rename(OldShip, "Curar ao entrar na nave", ShipHeal),
            Rename(OldShip, "Recarregar baterias na nave", ShipRecharge),
            Rename(OldShip, "Segundos para recarga completa", ShipRechargeSeconds),
            Rename(OldMonsters, "Monstros vendiveis", Remains),
            Rename(OldMonsters, "Mostrar quem matou", ShowKiller),
            Rename(OldMonsters, "Mostrar nome nas caixas", ShowRemainsNames),
            Rename(OldGroup, "Avisar morte de amigos", DeathNotices),
            Rename(OldGroup, "Placar do dia", DailyScoreboard),
            Rename(OldBeltBag, "Sucata na pochete", BeltBagScrap),
            Rename(OldBeltBag, "Limite de sucata na pochete", BeltBagScrapLimit),
            Rename(OldBeltBag, "Peso da sucata na pochete (%)", BeltBagScrapWeight),
            Rename(OldDay, "Duracao do dia (minutos)", DayLengthMinutes),
        };
        // Old names come from MonsterCatalog.ConfigName with Portuguese suffixes and new ones from
        // EnglishConfigName with English suffixes, so the two sides of one pair may differ in name
        // as well as in section.
        foreach (var entry in MonsterCatalog.Entries)
        {
            string name = MonsterCatalog.ConfigName(entry);
            // For an entry whose ConfigName is X, this maps 'X - valor minimo' in '4. Monstros'
            // onto that entry's MonsterMin key in '4. Monsters'.
            renames.Add(Rename(OldMonsters, name + " - valor minimo", MonsterMin(entry)));
            renames.Add(Rename(OldMonsters, name + " - valor maximo", MonsterMax(entry)));
        }
        return renames;
    }

    /// <summary>
    /// Produces two keys per MonsterTier value, named by ConfigPrefix in the old monster section,
    /// plus one old Keys entry; none of them has a current key to move to.
    /// </summary>
    private static List<ConfigKey> BuildObsolete()
    {
        var obsolete = new List<ConfigKey>();
        // Enum.GetValues returns every declared tier, so adding a tier adds two obsolete names.
        foreach (MonsterTier tier in System.Enum.GetValues(typeof(MonsterTier)))
        {
            string prefix = MonsterCatalog.ConfigPrefix(tier);
            obsolete.Add(new ConfigKey(OldMonsters, prefix + " - valor minimo"));
            obsolete.Add(new ConfigKey(OldMonsters, prefix + " - valor maximo"));
        }
        // Unlike 'Largar tudo', which Renames carries over to DropScrap, this old key has no
        // successor.
        obsolete.Add(new ConfigKey(OldKeys, "Largar so sucata"));
        return obsolete;
    }

    /// <summary>
    /// Builds the old key from its section and name and pairs it with the key that replaces it.
    /// </summary>
    private static KeyRename Rename(string oldSection, string oldKey, ConfigKey to) =>
        new(new ConfigKey(oldSection, oldKey), to);

    // Two rows per monster: a minimum and a maximum value.

    public static ConfigKey MonsterMin(MonsterEntry entry) =>
        new(Monsters, MonsterCatalog.EnglishConfigName(entry) + " - min value");

    /// <summary>
    /// Creates a fresh key on every call, named from EnglishConfigName plus ' - max value' in the
    /// current Monsters section; MonsterMin builds the same way and differs only in the suffix.
    /// </summary>
    public static ConfigKey MonsterMax(MonsterEntry entry) =>
        new(Monsters, MonsterCatalog.EnglishConfigName(entry) + " - max value");
}
