using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using ZalleZa.Core;
using ZalleZa.Features;
using ZalleZa.Features.Cosmetics;
using ZalleZa.Features.Remains;

namespace ZalleZa;

/// <summary>
/// The hard dependencies keep BepInEx from loading this plugin without LethalLib and InputUtils.
/// The soft one only sets the load order. When Quadenex Cosmetics is installed, it loads first, so
/// its GUID is already in the plugin list checked in Awake.
/// </summary>
[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.rune580.LethalCompanyInputUtils", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("Quadenex.Cosmetics", BepInDependency.DependencyFlags.SoftDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "Quadenex.HotFixes";
    public const string PluginName = "ZalleZa";
    public const string PluginVersion = "1.8.0";

    /// <summary>
    /// These are set in Awake. Anything that reads them before Awake runs still gets null.
    /// </summary>
    public static Plugin Instance { get; private set; } = null!;
    public static ManualLogSource Log { get; private set; } = null!;
    public static PluginConfig Cfg { get; private set; } = null!;

    /// True when the Hot Fixes own cosmetics should load. When Quadenex Cosmetics is installed it
    /// owns the suits: both mods would rename the same game suits, so the Hot Fixes set switches off.
    public static bool CosmeticsActive { get; private set; } = true;

    private void Awake()
    {
        // Log is set before the config is built, because PluginConfig writes its errors through
        // Plugin.Log.
        Instance = this;
        Log = Logger;
        // BepInEx loads its config while Unity is starting, before the game has chosen its language:
        // only the computer's own language is known at this point.
        Cfg = new PluginConfig(base.Config, Application.systemLanguage == SystemLanguage.Portuguese);
        Log.LogInfo($"Idioma dos textos do mod: {Cfg.Lang} (opção {Cfg.LanguageOption.Value}, Windows em {Application.systemLanguage})");

        CosmeticsActive = !Chainloader.PluginInfos.ContainsKey("Quadenex.Cosmetics");
        if (!CosmeticsActive)
        {
            Log.LogWarning(Cfg.Lang == Language.English
                ? "Quadenex Cosmetics is installed: the Hot Fixes cosmetics stay off and Quadenex Cosmetics keeps handling them. Uninstall Quadenex Cosmetics, which now comes inside Hot Fixes."
                : "O Quadenex Cosmetics está instalado: os cosméticos do Hot Fixes ficam desligados e o Quadenex Cosmetics continua cuidando deles. Desinstale o Quadenex Cosmetics, que agora vem dentro do Hot Fixes.");
        }

        // Each registration has its own try, so one failure is logged and the rest of the mod
        // still loads.
        try { RemainsItems.CreateAndRegister(); }
        catch (Exception e) { Log.LogError($"Falha ao registrar os restos de monstro: {e}"); }
        try { KillCreditPatches.Register(); }
        catch (Exception e) { Log.LogError($"Falha ao ligar quem matou às caixas de restos: {e}"); }
        if (CosmeticsActive)
        {
            try { JokeSuits.Register(); }
            catch (Exception e) { Log.LogError($"Falha ao registrar as roupas: {e}"); }
        }

        try { SetUpInputs(); }
        catch (Exception e) { Log.LogError($"Falha ao criar as teclas do mod (1-4 e C ficam sem efeito): {e}"); }

        PatchEachClass(new Harmony(PluginGuid));
        Log.LogInfo($"{PluginName} {PluginVersion} carregado");
    }

    /// One failing class reports one message instead of breaking every feature behind one big Patch.
    /// When Quadenex Cosmetics is installed it owns the suits, so the Hot Fixes patches in the
    /// JokeSuits namespace are skipped.
    private static void PatchEachClass(Harmony harmony)
    {
        string? cosmeticsNamespace = typeof(JokeSuits).Namespace;
        foreach (Type type in AccessTools.GetTypesFromAssembly(typeof(Plugin).Assembly))
        {
            // This is an exact match, so types in namespaces nested under the JokeSuits one are
            // still patched.
            if (!CosmeticsActive && type.Namespace == cosmeticsNamespace) continue;
            try { harmony.CreateClassProcessor(type).Patch(); }
            catch (Exception e) { Log.LogError($"Falha ao aplicar os patches de {type.Name}: {e}"); }
        }
    }

    // NoInlining: the keys use the Unity Input System assembly. JIT-ed alone, a failure
    // against that assembly only skips the mod's keys instead of the whole Awake method.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void SetUpInputs()
    {
        // Create comes first because both Bind calls read HotFixesInputs.Instance.
        HotFixesInputs.Create();
        SlotHotkeys.Bind(HotFixesInputs.Instance);
        ScrapKey.Bind(HotFixesInputs.Instance);
    }
}
