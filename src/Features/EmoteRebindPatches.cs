/*
 * Moves the Emote1 and Emote2 bindings by applying binding overrides wherever EmoteRemap.NewPath
 * returns a new path for a binding's effective path. The remap runs after settings load, and again
 * after keybinds are reset or changes discarded, where the keybind menu is refreshed only if an
 * override was applied.
 */
using System;
using ZalleZa.Core;
using HarmonyLib;
using UnityEngine.InputSystem;

namespace ZalleZa.Features;

/// <summary>
/// Moves the emote bindings to their new keys through binding overrides, after the
/// settings are loaded and after keybinds are reset or changes discarded, and refreshes the
/// keybind menu when anything moved.
/// </summary>
[HarmonyPatch]
internal static class EmoteRebindPatches
{
    /// <summary>
    /// Looked up by name in InputSystem.actions; a name that is not found is skipped.
    /// </summary>
    private static readonly string[] EmoteActions = { "Emote1", "Emote2" };

    /// <summary>
    /// After loading, only the remap runs; the menu is not refreshed here.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(IngamePlayerSettings), nameof(IngamePlayerSettings.LoadSettingsFromPrefs))]
    private static void AfterLoadSettings()
    {
        ApplyEmoteRemap();
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(IngamePlayerSettings), nameof(IngamePlayerSettings.DiscardChangedSettings))]
    private static void AfterDiscardChanges(IngamePlayerSettings __instance)
    {
        RefreshKeybindMenuIfChanged(__instance);
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(IngamePlayerSettings), nameof(IngamePlayerSettings.ResetAllKeybinds))]
    private static void AfterResetKeybinds(IngamePlayerSettings __instance)
    {
        RefreshKeybindMenuIfChanged(__instance);
    }

    /// <summary>
    /// Rebuilds the keybind options only when at least one override was applied.
    /// </summary>
    private static void RefreshKeybindMenuIfChanged(IngamePlayerSettings settings)
    {
        if (!ApplyEmoteRemap())
        {
            return;
        }

        try
        {
            settings.UpdateAllKeybindOptions();
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(
                FormattableString.Invariant($"Falha ao atualizar o menu de Controles: {ex}"));
        }
    }

    /// <summary>
    /// Returns true if any binding was overridden, and false when the feature is off, there is no
    /// action asset, or an exception was logged.
    /// </summary>
    private static bool ApplyEmoteRemap()
    {
        try
        {
            if (!Plugin.Cfg.MoveEmotesEnabled.Value)
            {
                return false;
            }

            InputActionAsset asset = InputSystem.actions;
            if (asset == null)
            {
                return false;
            }

            bool changed = false;
            foreach (string actionName in EmoteActions)
            {
                InputAction action = asset.FindAction(actionName, false);
                if (action == null)
                {
                    continue;
                }

                for (int i = 0; i < action.bindings.Count; i++)
                {
                    // effectivePath includes any override already present; a null result leaves
                    // that binding as it is.
                    string replacement = EmoteRemap.NewPath(
                        actionName, action.bindings[i].effectivePath);
                    if (replacement != null)
                    {
                        // The override targets the binding by index within the action.
                        action.ApplyBindingOverride(i, replacement);
                        changed = true;
                    }
                }
            }

            return changed;
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(
                FormattableString.Invariant($"Falha ao mover os emotes para 5 e 6: {ex}"));
            return false;
        }
    }
}
