/*
 * Binds every option of the mod to the BepInEx config file in one pass and moves or removes
 * options from older layouts. The constructor first reads the raw file text into a ConfigFileState
 * and turns off per-change saving. It then binds all current entries, with the language first
 * because every other description is chosen by the resolved language. After that it migrates old
 * keys and writes the file once. Bound entries are kept by ConfigKey so renames can find their
 * target, and monster value ranges are kept in a second dictionary that GetValueRange reads. A
 * failure in one migration or in the save is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using ZalleZa.Core;
using ZalleZa.Features;
using ZalleZa.Features.Cosmetics;
using ZalleZa.Features.Remains;

namespace ZalleZa;

/// Every option of the mod. The section and key names live in ConfigKeys.
public class PluginConfig
{
    /// <summary>
    /// Holds the stored choice, including Auto. Lang is derived from it once in BindAll, so
    /// changing this entry while the game runs leaves Lang as it was.
    /// </summary>
    public ConfigEntry<LanguageSetting> LanguageOption { get; private set; } = null!;
    /// The resolved language of the texts, from the option and the computer's language.
    public Language Lang { get; private set; }
    public ConfigEntry<bool> SlotHotkeysEnabled { get; private set; } = null!;
    public ConfigEntry<float> SlotSwitchCooldownSeconds { get; private set; } = null!;
    public ConfigEntry<bool> ShowSlotNumbers { get; private set; } = null!;
    public ConfigEntry<bool> SellAllAtCounterEnabled { get; private set; } = null!;
    public ConfigEntry<bool> DropScrapEnabled { get; private set; } = null!;
    public ConfigEntry<bool> MoveEmotesEnabled { get; private set; } = null!;
    public ConfigEntry<bool> ShowSlotValues { get; private set; } = null!;
    public ConfigEntry<bool> WeightInKilograms { get; private set; } = null!;
    public ConfigEntry<bool> KeyPromptsEnabled { get; private set; } = null!;
    public ConfigEntry<bool> ShowReais { get; private set; } = null!;
    public ConfigEntry<bool> ShowInventoryTotal { get; private set; } = null!;
    public ConfigEntry<bool> ShowCrosshair { get; private set; } = null!;
    public ConfigEntry<bool> RegenEnabled { get; private set; } = null!;
    /// <summary>
    /// With the defaults of 20 and 3, healing starts 20 s after the last hit, and 50 missing points
    /// take 50 × 3 = 150 s to come back.
    /// </summary>
    public ConfigEntry<float> RegenDelaySeconds { get; private set; } = null!;
    public ConfigEntry<float> RegenSecondsPerPoint { get; private set; } = null!;
    public ConfigEntry<bool> ShowHealthNumbers { get; private set; } = null!;
    public ConfigEntry<bool> ShipHealEnabled { get; private set; } = null!;
    public ConfigEntry<bool> ShipRechargeEnabled { get; private set; } = null!;
    public ConfigEntry<float> ShipRechargeSecondsToFull { get; private set; } = null!;
    // Monster remains
    public ConfigEntry<bool> RemainsEnabled { get; private set; } = null!;
    public ConfigEntry<bool> ShowKillerEnabled { get; private set; } = null!;
    public ConfigEntry<bool> ShowRemainsNames { get; private set; } = null!;
    public ConfigEntry<bool> DeathNoticesEnabled { get; private set; } = null!;
    public ConfigEntry<bool> DailyScoreboardEnabled { get; private set; } = null!;
    // Belt bag
    public ConfigEntry<bool> BeltBagScrapEnabled { get; private set; } = null!;
    public ConfigEntry<int> BeltBagScrapLimit { get; private set; } = null!;
    /// <summary>
    /// A percentage from 0 to 500: at 500 a 20 lb item counts as 20 × 5 = 100 lb for whoever
    /// carries the bag.
    /// </summary>
    public ConfigEntry<float> BeltBagScrapWeightPercent { get; private set; } = null!;

    // Shared day clock, host only: real minutes from landing to launch
    public ConfigEntry<float> DayLengthMinutes { get; private set; } = null!;
    // Cosmetic points

    public ConfigEntry<bool> CosmeticPointsEnabled { get; private set; } = null!;
    /// <summary>
    /// Ranges from 0 to 100. By the option's own description, the default 20 turns a 300 sale into
    /// 60 points.
    /// </summary>
    public ConfigEntry<int> CosmeticPointsPercent { get; private set; } = null!;

    /// <summary>
    /// Reads the current Value of both entries on every call, so edits made while the game runs are
    /// seen at once. The dictionary indexer throws KeyNotFoundException for an entry that was not
    /// in MonsterCatalog.Entries when BindAll ran. Each bound is range-checked on its own, so the
    /// pair comes back exactly as stored.
    /// </summary>
    public (int min, int max) GetValueRange(MonsterEntry entry)
    {
        (ConfigEntry<int> min, ConfigEntry<int> max) = _valueRanges[entry];
        return (min.Value, max.Value);
    }

    /// <summary>
    /// systemIsPortuguese only feeds the Auto language choice. The raw text is read before anything
    /// is bound, so ConfigFileState sees the file as the previous run left it.
    /// </summary>
    public PluginConfig(ConfigFile config, bool systemIsPortuguese)
    {
        ConfigFileState state = ConfigFileState.Read(ReadFile(config.ConfigFilePath));

        // While SaveOnConfigSet is true, BepInEx saves the whole file after each Bind. Turning it
        // off here means all the bindings and migrations end in the single write of SaveSafely.
        bool saveOnSet = config.SaveOnConfigSet;
        config.SaveOnConfigSet = false;
        try
        {
            // BindAll must run before CleanUpOldOptions. The migrations look up their targets in
            // _entries and write to RegenDelaySeconds and RegenSecondsPerPoint, which stay null
            // until they are bound.
            BindAll(config, systemIsPortuguese, state);
            CleanUpOldOptions(config, state.UpgradingFromPortuguese);
            SaveSafely(config);
        }
        finally
        {
            // Restored in finally, so even if BindAll throws, later Set calls on this ConfigFile
            // save as they did before.
            config.SaveOnConfigSet = saveOnSet;
        }
    }

    private void BindAll(ConfigFile config, bool systemIsPortuguese, ConfigFileState state)
    {
        // Bound first and described in both languages at once, because T needs Lang, and Lang is
        // only known after this entry is read.
        LanguageOption = Add(config, ConfigKeys.Language, LanguageSetting.Auto,
            "Language of the mod's texts in the game and of these descriptions. Auto follows the computer's language: Portuguese for Portuguese, English for everything else. Takes effect the next time the game starts. / Idioma dos textos do mod no jogo e destas descrições. Auto segue o idioma do computador. Vale ao abrir o jogo de novo.");
        // When the state reports an upgrade from Portuguese, the option is forced to Portugues
        // over whatever was read. This happens before Lang is resolved, so that player keeps
        // Portuguese texts and descriptions.
        if (state.UpgradingFromPortuguese) LanguageOption.Value = LanguageSetting.Portugues;
        // From here on, every T call picks its text by this value.
        Lang = LanguageChoice.Resolve(LanguageOption.Value, systemIsPortuguese);
        SlotHotkeysEnabled = Add(config, ConfigKeys.SlotHotkeys, true,
            T("As teclas 1, 2, 3 e 4 selecionam os slots do inventário. Dá para remapear no menu de Controles do jogo.",
              "Keys 1, 2, 3 and 4 select the inventory slots. They can be rebound in the game's Controls menu."));
        // AcceptableValueRange makes BepInEx clamp values outside 0.05 to 1, so 2.0 in the file
        // reads back as 1.
        SlotSwitchCooldownSeconds = Add(config, ConfigKeys.SlotSwitchInterval, 0.1f,
            T("Tempo mínimo entre duas trocas pelas teclas 1 a 4. Um aperto dentro desse tempo não se perde: a troca acontece assim que o tempo passa. A rolagem do mouse continua com o tempo do jogo (0,3 s).",
              "Minimum time between two switches with keys 1 to 4. A press inside this time is not lost: the switch happens as soon as the time is up. The mouse wheel keeps the game's own timing (0.3 s)."),
            new AcceptableValueRange<float>(0.05f, 1f));
        ShowSlotNumbers = Add(config, ConfigKeys.ShowSlotNumbers, true,
            T("Mostra [1], [2], [3] e [4] em cima dos slots, como o [TAB] do slot extra. Se a tecla for trocada no menu de Controles, o texto acompanha.",
              "Shows [1], [2], [3] and [4] above the slots, like the [TAB] of the utility slot. If a key is rebound in the Controls menu, the text follows it."));
        SellAllAtCounterEnabled = Add(config, ConfigKeys.SellAllAtCounter, true,
            T("No balcão da Companhia, a tecla C põe a sucata no balcão, um item por vez, em vez de largar no chão. As ferramentas ficam com você.",
              "At the Company counter, the C key puts your scrap on the counter, one item at a time, instead of dropping it on the floor. Your tools stay with you."));
        DropScrapEnabled = Add(config, ConfigKeys.DropScrap, true,
            T("Uma tecla (C por padrão) larga no chão só a sucata dos slots normais, um item por vez. Ferramentas e o item do slot extra ficam com você. No balcão da Companhia, põe a sucata no balcão (opção \"Sell all at the counter\"). Dá para remapear no menu de Controles do jogo.",
              "A key (C by default) drops only the scrap in your normal slots, one item at a time. Tools and the utility slot item stay with you. At the Company counter it puts your scrap on the counter (option \"Sell all at the counter\"). It can be rebound in the game's Controls menu."));
        MoveEmotesEnabled = Add(config, ConfigKeys.MoveEmotes, true,
            T("Move os emotes do jogo (dançar e apontar) das teclas 1 e 2 para 5 e 6, liberando 1 a 4 para os slots.",
              "Moves the game's emotes (dance and point) from keys 1 and 2 to 5 and 6, freeing 1 to 4 for the slots."));
        ShowSlotValues = Add(config, ConfigKeys.ShowSlotValues, true,
            T("Mostra o valor de venda de cada sucata embaixo do slot em que ela está.",
              "Shows the sale value of each scrap item under its slot."));
        WeightInKilograms = Add(config, ConfigKeys.WeightInKilograms, true,
            T("Mostra o peso que você carrega em quilos (kg) em vez de libras (lb).",
              "Shows the weight you carry in kilograms (kg) instead of pounds (lb)."));
        // The default follows the resolved language, so a fresh file gets true only when the texts
        // are Portuguese. A value already in the file wins over this default.
        ShowReais = Add(config, ConfigKeys.ShowReais, Lang == Language.Portuguese,
            T("Mostra os valores com R$ em vez de $: embaixo dos slots, no total do inventário, no scanner e no placar do dia. Só muda o símbolo, os números são os do jogo. Terminal, cota e créditos continuam com $.",
              "Shows values with R$ (Brazilian reais) instead of $: under the slots, in the inventory total, in the scanner and in the daily scoreboard. Only the symbol changes; the numbers are the game's own. The terminal, quota and credits keep $."));
        ShowInventoryTotal = Add(config, ConfigKeys.ShowInventoryTotal, true,
            T("Mostra ao lado dos slots o valor total da sucata que você carrega, contando a que está dentro da pochete.",
              "Shows next to the slots the total value of the scrap you carry, including the scrap inside your belt bag."));
        ShowCrosshair = Add(config, ConfigKeys.ShowCrosshair, true,
            T("Mostra um + no meio da tela. Ele some quando o jogo mostra a mãozinha de interagir, no terminal e nos menus.",
              "Shows a + in the middle of the screen. It hides when the game shows its interact hand, in the terminal and in menus."));
        KeyPromptsEnabled = Add(config, ConfigKeys.KeyPrompts, true,
            T("Os avisos do jogo (\"Grab : [E]\", portas, escadas, \"Drop : [G]\" e as dicas do item na mão) mostram a tecla escolhida no menu de Controles, em vez da tecla padrão escrita pelo jogo. Com controle, fica como o jogo já faz.",
              "The game's prompts (\"Grab : [E]\", doors, ladders, \"Drop : [G]\" and the held item tips) show the key you chose in the Controls menu instead of the default key the game writes. With a controller, prompts stay as the game shows them."));
        RegenEnabled = Add(config, ConfigKeys.Regen, true,
            T("Recupera vida aos poucos depois de levar dano, até 100. A regeneração nativa do jogo (abaixo de 20) continua igual.",
              "Slowly heals you after taking damage, up to 100. The game's own healing below 20 health is unchanged."));
        RegenDelaySeconds = Add(config, ConfigKeys.RegenDelay, 20f,
            T("Segundos sem levar dano antes de a cura gradual começar. Qualquer dano reinicia a contagem.",
              "Seconds without taking damage before gradual healing starts. Any damage restarts the wait."));
        RegenSecondsPerPoint = Add(config, ConfigKeys.RegenSecondsPerPoint, 3f,
            T("Quantos segundos leva para recuperar 1 ponto de vida durante a cura gradual.",
              "How many seconds it takes to heal 1 health point during gradual healing."));
        ShowHealthNumbers = Add(config, ConfigKeys.ShowHealthNumbers, true,
            T("Mostra sua vida em números (por exemplo 75/100) perto do ícone do jogador.",
              "Shows your health as numbers (for example 75/100) next to the player icon."));
        ShipHealEnabled = Add(config, ConfigKeys.ShipHeal, true,
            T("Ao entrar na nave, a vida volta a 100 na hora e o estado de gravemente ferido é removido.",
              "When you enter the ship, your health goes back to 100 at once and the critically injured state ends."));
        ShipRechargeEnabled = Add(config, ConfigKeys.ShipRecharge, true,
            T("Itens com bateria que você carrega recarregam sozinhos dentro da nave. Quem hospeda a partida também recarrega os itens soltos na nave.",
              "Battery items you carry recharge on their own inside the ship. The host also recharges the items lying in the ship."));
        // The range is 1 to 300 seconds, so clamping keeps the value above zero.
        ShipRechargeSecondsToFull = Add(config, ConfigKeys.ShipRechargeSeconds, 20f,
            T("Quantos segundos uma bateria vazia leva para chegar a 100% dentro da nave.",
              "How many seconds an empty battery takes to reach 100% inside the ship."),
            new AcceptableValueRange<float>(1f, 300f));
        RemainsEnabled = Add(config, ConfigKeys.Remains, true,
            T("Monstros mortos viram um item carregável que pode ser vendido na Companhia como sucata.",
              "Dead monsters turn into a box you can carry and sell at the Company as scrap."));
        ShowKillerEnabled = Add(config, ConfigKeys.ShowKiller, true,
            T("O scanner da caixa de restos mostra quem matou o monstro: o último jogador que acertou um golpe nele. Monstros que nenhum jogador acertou (mortos por mina, torreta ou queda) não mostram ninguém.",
              "The scanner of a remains box shows who killed the monster: the last player who hit it. Monsters no player hit (killed by a mine, a turret or a fall) show no one."));
        ShowRemainsNames = Add(config, ConfigKeys.ShowRemainsNames, true,
            T("Escreve o nome do monstro nos quatro lados e no topo da caixa de restos. Monstros sem nome próprio (de outros mods) aparecem como \"Monstro\".",
              "Writes the monster's name on the four sides and the top of the remains box. Monsters without a name of their own (from other mods) show as \"Monster\"."));
        DeathNoticesEnabled = Add(config, ConfigKeys.DeathNotices, true,
            T("Mostra um aviso na tela com o nome e a causa da morte quando outro jogador morre.",
              "Shows a notice with the name and cause of death when another player dies."));
        DailyScoreboardEnabled = Add(config, ConfigKeys.DailyScoreboard, true,
            T("No fim do dia, quando a nave decola, mostra quantos monstros cada jogador matou e o valor dos restos.",
              "At the end of the day, when the ship takes off, shows how many monsters each player killed and the value of their remains."));
        BeltBagScrapEnabled = Add(config, ConfigKeys.BeltBagScrap, true,
            T("A pochete (belt bag) também guarda sucata de uma mão: mire na sucata e aperte Q com a pochete na mão. Sucata de duas mãos e caixas de restos de monstro não entram.",
              "The belt bag also holds one-handed scrap: aim at the scrap and press Q with the belt bag in your hand. Two-handed scrap and monster remains boxes don't fit."));
        BeltBagScrapLimit = Add(config, ConfigKeys.BeltBagScrapLimit, 5,
            T("Quantos dos 15 espaços da pochete podem ter sucata. Os outros continuam só para ferramentas.",
              "How many of the belt bag's 15 spaces can hold scrap. The rest stay for tools only."),
            new AcceptableValueRange<int>(0, 15));
        BeltBagScrapWeightPercent = Add(config, ConfigKeys.BeltBagScrapWeight, 150f,
            T("Quanto pesa a sucata dentro da pochete para quem carrega a pochete, em porcentagem do peso normal. 150 = 50% a mais (um item de 20 lb pesa 30 lb). 0 = não pesa nada. Pochete no chão ou na nave não pesa para ninguém.",
              "How much the scrap inside the belt bag weighs for whoever carries the bag, as a percentage of its normal weight. 150 = 50% more (a 20 lb item weighs 30 lb). 0 = weightless. A belt bag on the floor or in the ship weighs nothing for anyone."),
            new AcceptableValueRange<float>(0f, 500f));
        // Day clock: 0 keeps the game's own day length
        DayLengthMinutes = Add(config, ConfigKeys.DayLengthMinutes, 0f,
            T("Minutos de verdade do pouso até a nave ir embora sozinha, em qualquer lua. 0 = como no jogo. O relógio anda mais devagar ou mais rápido e o prazo da cota continua contando em dias. Só vale a opção de quem hospeda a partida: o relógio dos amigos acompanha sozinho. Uma mudança vale a partir do próximo pouso.",
              "Real minutes from landing until the ship leaves on its own, on any moon. 0 = as in the game. The clock runs slower or faster, and the quota deadline still counts in days. Only the host's setting counts: the other players' clocks follow it. A change takes effect from the next landing."),
            new AcceptableValueRange<float>(0f, 120f));
        CosmeticPointsEnabled = Add(config, ConfigKeys.CosmeticPoints, true,
            T("Pontos de cosmético: vender sucata dá pontos, e as roupas e decorações da nave da loja custam pontos em vez de créditos. Vale a opção de quem hospeda: os amigos seguem.",
              "Cosmetic points: selling scrap gives points, and suits and ship decorations from the store cost points instead of credits. Only the host's setting counts: the other players follow it."));
        CosmeticPointsPercent = Add(config, ConfigKeys.PointsFromSales, 20,
            T("Porcentagem do dinheiro da venda de sucata que vira pontos de cosmético. Vale a de quem hospeda.",
              "Percentage of the scrap sale money that becomes cosmetic points. The host's value is used."),
            new AcceptableValueRange<int>(0, 100));
        // One range object is shared by every monster's min and max entries. Each bound is clamped
        // to 1 to 10000 on its own.
        AcceptableValueRange<int> monsterRange = new AcceptableValueRange<int>(1, 10000);
        foreach (MonsterEntry monster in MonsterCatalog.Entries)
        {
            // Entries of tier Other get a generic wording instead of their display name. Both
            // names are built because T picks only one of them.
            string ptName = monster.Tier == MonsterTier.Other ? "outros monstros" : monster.DisplayName;
            string enName = monster.Tier == MonsterTier.Other ? "other monsters" : monster.DisplayName;
            ConfigEntry<int> min = Add(config, ConfigKeys.MonsterMin(monster), monster.MinValue,
                T($"Valor mínimo de venda dos restos de {ptName}.", $"Minimum sale value of {enName} remains."), monsterRange);
            ConfigEntry<int> max = Add(config, ConfigKeys.MonsterMax(monster), monster.MaxValue,
                T($"Valor máximo de venda dos restos de {ptName}.", $"Maximum sale value of {enName} remains."), monsterRange);
            // Stored by entry, so GetValueRange can reach the bound pair without rebuilding the
            // keys.
            _valueRanges[monster] = (min, max);
        }
    }

    /// Every option this mod used before: renamed ones move into the new keys, obsolete ones are removed.
    private void CleanUpOldOptions(ConfigFile config, bool moveValues)
    {
        // Legacy regen values are carried only when moveValues is true, and even then only through
        // CarryCustom, with 5 and 1.5 as the old keys' defaults. The old key is removed in every
        // case.
        Safely(ConfigKeys.LegacyRegenDelay, () => CarryCustom(config, ConfigKeys.LegacyRegenDelay, 5f, RegenDelaySeconds, moveValues));
        Safely(ConfigKeys.LegacyRegenSecondsPerPoint, () => CarryCustom(config, ConfigKeys.LegacyRegenSecondsPerPoint, 1.5f, RegenSecondsPerPoint, moveValues));
        // Renames move values only on an upgrade from Portuguese; otherwise the old key is still
        // taken out and its value dropped. _entries[rename.To] throws when the target was never
        // bound, and Safely logs that as a failed migration.
        foreach (KeyRename rename in ConfigKeys.Renames)
        {
            Safely(rename.From, () => Move(config, rename.From, _entries[rename.To], moveValues));
        }
        // English renames always carry the value, whatever the state says.
        foreach (KeyRename rename in ConfigKeys.EnglishRenames)
        {
            Safely(rename.From, () => Move(config, rename.From, _entries[rename.To], moveValue: true));
        }
        // Obsolete keys are only removed, and TakeOld's return value is ignored.
        foreach (ConfigKey obsolete in ConfigKeys.Obsolete)
        {
            Safely(obsolete, () => TakeOld(config, obsolete));
        }
    }

    /// One broken option loses only its own migration, never another option or the whole config.
    private static void Safely(ConfigKey key, Action action)
    {
        // Catches any exception from the action, such as a missing _entries key. It logs the error
        // with the old key and lets the loop go on to the next option.
        try { action(); }
        catch (System.Exception e) { Plugin.Log.LogError($"Falha ao passar a opção antiga {key} para a nova: {e}"); }
    }

    private static void Move(ConfigFile config, ConfigKey from, ConfigEntryBase to, bool moveValue)
    {
        // The old key is taken out before the moveValue check, so a rename that does not move the
        // value still deletes the old line.
        string? oldValue = TakeOld(config, from);
        // SetSerializedValue reads the old text with the target entry's own type, so the new
        // entry's type, not the old one, decides how the text is understood.
        if (oldValue is not null && moveValue) to.SetSerializedValue(oldValue);
    }

    /// Carries an old number over only when it was a custom one; unreadable values and the old default are dropped.
    private static void CarryCustom(ConfigFile config, ConfigKey from, float oldDefault, ConfigEntry<float> to, bool moveValue)
    {
        // As in Move, the old key is gone after TakeOld even when nothing is carried.
        string? oldValue = TakeOld(config, from);
        if (oldValue is null || !moveValue) return;
        // Parsed with the invariant culture, so "2.5" reads as 2.5 on any system locale. Text that
        // does not parse gives null, nothing is written, and the new default stays. Otherwise
        // ConfigMigration.CustomValue decides, and only a non-null result reaches the entry.
        if ((float.TryParse(oldValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? ConfigMigration.CustomValue(f, oldDefault) : null) is { } v)
        {
            // Neither regen entry has an acceptable range, so the carried number is stored exactly
            // as returned.
            to.Value = v;
        }
    }

    private static void SaveSafely(ConfigFile config)
    {
        // A failed write is only logged. The bound values stay in memory and apply for this run.
        try { config.Save(); }
        catch (System.Exception e) { Plugin.Log.LogError($"Falha ao gravar o arquivo de config (as opções valem nesta partida): {e}"); }
    }

    /// Reads the whole file for ConfigFileState. A missing or unreadable file counts as no old file.
    private static string ReadFile(string path)
    {
        // A missing file also gives the empty string, so ConfigFileState cannot tell a missing
        // file from an unreadable one.
        try { return File.Exists(path) ? File.ReadAllText(path) : ""; }
        catch (System.Exception e) { Plugin.Log.LogError($"Falha ao ler o arquivo de config antes de abrir: {e}"); return ""; }
    }

    /// Returns and removes an old config line by binding it under the old name and deleting that entry
    private static string? TakeOld(ConfigFile config, ConfigKey key)
    {
        // Binding the old section and key as a string picks up the value BepInEx loaded for it
        // from the file. If the file has no such line, the Absent default comes back instead.
        ConfigDefinition definition = new ConfigDefinition(key.Section, key.Key);
        string value = config.Bind(definition, Absent, null).Value;
        // Removing the entry keeps the next Save from writing the old line back.
        config.Remove(definition);
        // Absent marks a key with no line in the file, so null means there is nothing to migrate.
        // Any real text, even an empty one, is returned as it is.
        return value == Absent ? null : value;
    }

    /// <summary>
    /// Sentinel default for TakeOld; it only has to differ from anything a real config line would
    /// hold.
    /// </summary>
    private const string Absent = "\u0001";

    /// <summary>
    /// Binds one current option and records it by ConfigKey in _entries, so a second call with the
    /// same key replaces the recorded entry. A null acceptable gives a description with no value
    /// check.
    /// </summary>
    private ConfigEntry<T> Add<T>(ConfigFile config, ConfigKey key, T defaultValue, string description,
        AcceptableValueBase? acceptable = null)
    {
        ConfigEntry<T> entry = config.Bind(new ConfigDefinition(key.Section, key.Key), defaultValue, new ConfigDescription(description, acceptable));
        _entries[key] = entry;
        return entry;
    }

    /// <summary>
    /// Any Lang value other than English gives the Portuguese text.
    /// </summary>
    private string T(string portuguese, string english) => Lang == Language.English ? english : portuguese;

    /// <summary>
    /// Filled by Add during BindAll and read by the rename migrations.
    /// </summary>
    private readonly Dictionary<ConfigKey, ConfigEntryBase> _entries = new Dictionary<ConfigKey, ConfigEntryBase>();
    /// <summary>
    /// Holds one min and max entry pair per catalog monster, filled in BindAll.
    /// </summary>
    private readonly Dictionary<MonsterEntry, (ConfigEntry<int> min, ConfigEntry<int> max)> _valueRanges = new Dictionary<MonsterEntry, (ConfigEntry<int> min, ConfigEntry<int> max)>();
}
