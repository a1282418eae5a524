using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.InputSystem;

namespace ZalleZa.Features;

// The prompts that name a key are written with it already in place, as plain text, so out of the
// box they all read as the vanilla default (E). Each one is left as it left the game instead, and
// only its key becomes the key each action is really bound to now.
[HarmonyPatch]
internal static class KeyPrompts
{
    // Which keys stand for what, re-read only when controls change. Both prompts share these:
    // they are names the game uses and pressing them always went through the rebindable action.
    private sealed class KeySet
    {
        public KeySet(Dictionary<string, string> cursor, Dictionary<string, string> itemTips)
        {
            Cursor = cursor;
            ItemTips = itemTips;
        }

        public Dictionary<string, string> Cursor { get; }
        public Dictionary<string, string> ItemTips { get; }
    }

    private static KeySet _keys;
    private static bool _listeningToBindings;
    private static bool _loggedHoverError;

    // Below the one that hands an interactable's name to the prompt, so the name is already there.
    [HarmonyPatch(typeof(PlayerControllerB), "SetHoverTipAndCurrentInteractTrigger")]
    [HarmonyPostfix]
    private static void AfterHoverTip(PlayerControllerB __instance)
    {
        try
        {
            if (!Active() || __instance.cursorTip == null) return;

            string text = __instance.cursorTip.text;
            string rewritten = KeyPromptText.RewriteCursorTip(text, LoadKeys().Cursor);
            // Only a new string instance is written back, so unchanged text is never reassigned to
            // the TMP field.
            if (!ReferenceEquals(rewritten, text)) __instance.cursorTip.text = rewritten;
        }
        catch (Exception e)
        {
            // Logged only once, because this hook keeps firing and would flood the log.
            if (!_loggedHoverError)
            {
                _loggedHoverError = true;
                Plugin.Log.LogError($"Falha ao corrigir a tecla do aviso: {e}");
            }
        }
    }

    // This one does not know which line carries the key, so it takes the few that could: the ones
    // it is changing now and the one after, where the game may have written "Take E".
    [HarmonyPatch(typeof(HUDManager), "ChangeControlTip")]
    [HarmonyPostfix]
    private static void AfterChangeControlTip(HUDManager __instance, int toolTipNumber)
    {
        try
        {
            if (Active()) RewriteTipLines(__instance, from: toolTipNumber, to: toolTipNumber + 2);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao corrigir a tecla da dica do item: {e}");
        }
    }

    [HarmonyPatch(typeof(HUDManager), "ForceChangeText")]
    [HarmonyPrefix]
    private static void BeforeForceChangeText(ref string changeTextTo)
    {
        try
        {
            // As a prefix, the text is rewritten before the game puts it on screen.
            if (Active()) changeTextTo = KeyPromptText.Rewrite(changeTextTo, LoadKeys().ItemTips);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao corrigir a tecla da dica do item: {e}");
        }
    }

    [HarmonyPatch(typeof(HUDManager), "ChangeControlTipMultiple")]
    [HarmonyPostfix]
    private static void AfterChangeControlTipMultiple(HUDManager __instance, string[] allLines, bool holdingItem)
    {
        try
        {
            if (!Active()) return;

            int lines = (holdingItem ? 1 : 0) + (allLines != null ? allLines.Length : 0);
            RewriteTipLines(__instance, from: 0, to: lines);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao corrigir as teclas das dicas do item: {e}");
        }
    }

    // Called when the player's bindings and settings are (re)applied.
    [HarmonyPatch(typeof(HUDManager), "SetUtilitySlotKeyText")]
    [HarmonyPostfix]
    private static void AfterSettingsApplied()
    {
        try { ForgetKeys(); }
        catch (Exception e) { Plugin.Log.LogError($"Falha ao atualizar as teclas dos avisos: {e}"); }
    }

    private static void RewriteTipLines(HUDManager hud, int from, int to)
    {
        var lines = hud.controlTipLines;
        if (lines == null) return;

        var keys = LoadKeys().ItemTips;
        // Clamped at both ends, so a line after the last one, or a negative start, is safe.
        for (int i = Math.Max(0, from); i < Math.Min(to, lines.Length); i++)
        {
            var line = lines[i];
            if (line == null) continue;

            string text = line.text;
            string rewritten = KeyPromptText.Rewrite(text, keys);
            if (!ReferenceEquals(rewritten, text)) line.text = rewritten;
        }
    }

    // On a controller the hint names a button, so the key is left as it came.
    private static bool Active()
    {
        var round = StartOfRound.Instance;
        return Plugin.Cfg.KeyPromptsEnabled.Value && (round == null || !round.localPlayerUsingController);
    }

    private static KeySet LoadKeys()
    {
        ListenToBindingsOnce();
        // Built once and cached until ForgetKeys drops it. Both dictionaries are rebuilt together.
        return _keys ??= new KeySet(
            KeyPromptText.KeysByToken(KeyPromptText.CursorActions, KeyFor),
            KeyPromptText.KeysByToken(KeyPromptText.ItemTipActions, KeyFor));
    }

    private static void ForgetKeys() => _keys = null;

    private static void ListenToBindingsOnce()
    {
        // The handler is never removed, so this flag keeps it from being added twice.
        if (_listeningToBindings) return;
        _listeningToBindings = true;

        InputSystem.onActionChange += (_, change) =>
        {
            try
            {
                // This event fires for many action changes. Only a change of bound controls
                // invalidates the cached keys.
                if (change == InputActionChange.BoundControlsChanged) ForgetKeys();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao atualizar as teclas dos avisos: {e}");
            }
        };
    }

    // The keyboard's or mouse's key, spelled out the way the game spells them, and only for what
    // still lives there: whatever was moved to the controller answers nothing.
    private static string KeyFor(string actionName)
    {
        var action = InputSystem.actions?.FindAction(actionName);
        if (action == null) return null;

        var bindings = action.bindings;
        for (int i = 0; i < bindings.Count; i++)
        {
            var binding = bindings[i];
            // Composite bindings and their parts are skipped; only a plain single binding names a
            // key.
            if (binding.isComposite || binding.isPartOfComposite) continue;

            string path = binding.effectivePath;
            if (path == null) continue;
            // The first keyboard or mouse binding in order wins.
            if (!path.StartsWith("<Keyboard>", StringComparison.OrdinalIgnoreCase)
                && !path.StartsWith("<Mouse>", StringComparison.OrdinalIgnoreCase))
                continue;

            // The display string follows the effective path, so a player's rebind shows up here.
            return KeyPromptText.KeyName(action.GetBindingDisplayString(i));
        }

        return null;
    }
}
