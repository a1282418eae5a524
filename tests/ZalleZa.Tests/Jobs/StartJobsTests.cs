/*
 * Checks what the plug-in does when it starts: the config file it writes, the items, suits and key
 * actions it registers, the classes Harmony patches, and its load message. Some starts depend on
 * state fixed at Awake, such as the computer's culture or another plug-in being present. These run
 * through IsolatedStart.Run, which calls the named static method in a start of its own. The
 * upgrade test builds PluginConfig directly on a temporary file, so it reads and rewrites that
 * file with no game around it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LethalLib.Modules;
using Xunit;
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using ZalleZa.Features;
using ZalleZa.Features.Cosmetics;
using Object = UnityEngine.Object;

namespace ZalleZa.Tests.Jobs;

public class StartJobsTests
{
    /// <summary>
    /// The config file is named after the plug-in's GUID and lives in the test config folder.
    /// </summary>
    private static string ConfigFile => Path.Combine(TestGame.ConfigFolder, Plugin.PluginGuid + ".cfg");

    [Fact]
    public void StartWritesEveryOptionAndRegistersEverything()
    {
        TestGame.New();
        string written = File.ReadAllText(ConfigFile);
        foreach (ConfigKey key in ConfigKeys.All)
        {
            // The option's line follows the comment lines that open with its description.
            string description = Plugin.Instance.Config[key.Section, key.Key].Description.Description;
            // Each option must appear as a "## " line with its description, then any further "#"
            // lines, then "key = ". Multiline mode lets the match start on any line.
            Assert.Matches("(?m)^## " + Regex.Escape(description) + "\n(#.*\n)*" + Regex.Escape(key.Key) + " = ", written);
        }

        // Items are registered with LethalLib in the catalog's order, with names in the configured
        // language.
        Assert.Equal(MonsterCatalog.Entries.Select(e => e.ItemNameIn(Plugin.Cfg.Lang)), Items.LethalLibItemList.Select(i => i.itemName));
        Assert.Equal(JokeSuitCatalog.Suits.Select(s => s.Name), JokeSuits.Items.Select(u => u.unlockableName));
        HotFixesInputs keys = HotFixesInputs.Instance;
        Assert.Equal(new[] { "<Keyboard>/1", "<Keyboard>/2", "<Keyboard>/3", "<Keyboard>/4", "<Keyboard>/c" },
            new[] { keys.Slot1, keys.Slot2, keys.Slot3, keys.Slot4, keys.DropAll }.Select(a => a.bindings[0].path));

        var patchClasses = AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly)
            .Where(t => t.IsDefined(typeof(HarmonyPatch)) || t.GetMethods(AccessTools.all).Any(m => m.IsDefined(typeof(HarmonyPatch)))).ToHashSet();
        Assert.NotEmpty(patchClasses);
        // Every such class must have been patched at start.
        Assert.Subset(IsolatedStart.PatchedClasses(), patchClasses);

        int loaded = Logger.Lines.IndexOf($"[Info: ZalleZa] {Plugin.PluginName} {Plugin.PluginVersion} carregado");
        Assert.True(loaded >= 0);
        // The load line is written in Portuguese, and no error may be logged before it.
        Assert.DoesNotContain(Logger.Lines.Take(loaded), l => l.StartsWith("[Error"));
    }

    [Fact]
    public void AutoFollowsThePortugueseComputerAndTheOptionOverridesIt()
    {
        // Runs twice, without and then with the English option, each time in a start of its own.
        IsolatedStart.Run(typeof(StartJobsTests), nameof(StartOnPortugueseComputer), false);
        IsolatedStart.Run(typeof(StartJobsTests), nameof(StartOnPortugueseComputer), true);
    }

    /// Runs in an isolated start: the language is read once, at Awake.
    internal static void StartOnPortugueseComputer(bool englishOption)
    {
        // The culture must be set before TestGame.New, because it is read once at start.
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
        Directory.CreateDirectory(TestGame.ConfigFolder);
        // A file written before start with Language = English must win over the culture.
        if (englishOption) File.WriteAllText(ConfigFile, $"[{ConfigKeys.General}]\nLanguage = English\n");
        TestGame.New();
        Assert.Contains(englishOption ? "## Keys 1, 2, 3 and 4 select the inventory slots." : "## As teclas 1, 2, 3 e 4 selecionam os slots do inventário.", File.ReadAllText(ConfigFile));
        // The item with id 41000 is the hoarding bug remains, named in the chosen language.
        Assert.Equal(englishOption ? "Hoarding bug remains" : "Restos de Hoarding bug", StartOfRound.Instance.allItemsList.itemsList.Single(i => i.itemId == 41000).itemName);
    }

    [Fact]
    public void OldPortugueseFileIsUpgraded()
    {
        TestGame.New();
        string path = Path.Combine(Path.GetTempPath(), "zalleza-old-" + Guid.NewGuid().ToString("N") + ".cfg");
        MonsterEntry bug = MonsterCatalog.Entries[0];
        var old = ConfigKeys.OldSections;
        // The old file uses the old section names and the old Portuguese keys.
        File.WriteAllText(path, $"[{old[0]}]\nTrocar slot com numeros = false\nLargar so sucata = true\n\n[{old[1]}]\nEspera apos dano (s) = 8\n" +
            $"Segundos por ponto de vida = 1.5\n\n[{old[3]}]\n{MonsterCatalog.ConfigName(bug)} - valor minimo = 33\n");
        var cfg = new PluginConfig(new ConfigFile(path, true), false);
        Assert.False(cfg.SlotHotkeysEnabled.Value);
        Assert.Equal(8f, cfg.RegenDelaySeconds.Value);
        // The old 1.5 is not copied as it is: the new option reads 3.
        Assert.Equal(3f, cfg.RegenSecondsPerPoint.Value);
        Assert.Equal(33, cfg.GetValueRange(bug).min);
        // Language becomes Portugues after reading the old file.
        Assert.Equal(LanguageSetting.Portugues, cfg.LanguageOption.Value);
        string saved = File.ReadAllText(path);
        // The old keys and their section headers are all gone from the saved file.
        foreach (string gone in new[] { "Trocar slot", "Largar so sucata", "Espera apos dano", "Segundos por ponto de vida", "valor minimo" }.Concat(old.Select(s => $"[{s}]")))
            Assert.DoesNotContain(gone, saved);
        Assert.Contains("## As teclas 1, 2, 3 e 4 selecionam os slots do inventário.", saved);
        Assert.Contains("Language = Portugues", saved);

        // An old key under the current Keys section is upgraded too, and then removed.
        File.WriteAllText(path, $"[{ConfigKeys.Keys}]\nDrop all key = false\n");
        Assert.False(new PluginConfig(new ConfigFile(path, true), false).DropScrapEnabled.Value);
        Assert.DoesNotContain("Drop all key", File.ReadAllText(path));
    }

    [Fact]
    public void OtherCosmeticsPluginKeepsOursOffAndTheRestWorks()
    {
        IsolatedStart.Run(typeof(StartJobsTests), nameof(StartWithOtherCosmeticsPlugin));
    }

    /// Runs in an isolated start: the patches applied at Awake last for the process.
    internal static void StartWithOtherCosmeticsPlugin()
    {
        // The plug-in looks for the other cosmetics plug-in in Chainloader, so it must be
        // registered there before start.
        Chainloader.PluginInfos["Quadenex.Cosmetics"] = new PluginInfo { Metadata = new BepInPlugin("Quadenex.Cosmetics", "Quadenex Cosmetics", "1.0.0") };
        TestGame.New();
        // A warning names the other plug-in.
        Assert.Contains(Logger.Lines, l => l.StartsWith("[Warning: ZalleZa]") && l.Contains("Quadenex Cosmetics"));
        Assert.Empty(JokeSuits.Items);
        var patched = IsolatedStart.PatchedClasses();
        // No cosmetics patches are applied, while the input patches still are.
        Assert.DoesNotContain(patched, t => t.Namespace == typeof(JokeSuits).Namespace);
        Assert.Contains(patched, t => t.Namespace == typeof(HotFixesInputs).Namespace);
        Terminal terminal = Object.FindObjectOfType<Terminal>();
        terminal.Submit("store");
        // The store still lists the game's Green suit.
        Assert.Contains("* Green suit  //  Price: $60\n", terminal.currentText);
        Assert.Contains($"\n{ConfigKeys.SlotHotkeys.Key} = true\n", File.ReadAllText(ConfigFile));
        // Monster items still register, one per catalog entry.
        Assert.Equal(MonsterCatalog.Entries.Count, Items.LethalLibItemList.Count);
    }
}
