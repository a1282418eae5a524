/*
 * Hooks the game terminal with Harmony so that cosmetics can be bought with points. Awake adds the
 * balance command words. Start and each ship decor rotation rebuild the point prices. Every
 * post-processed text gets point prices and the balance filled in, and a purchase is stopped when
 * points are short. Each hook catches and logs its own exceptions instead of letting them reach
 * the game.
 */
using System;
using ZalleZa.Features.Cosmetics;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics
{
    // Estes são da loja do terminal: preços em pontos, o comando do saldo e a recusa da compra sem pontos.

    [HarmonyPatch(typeof(Terminal), "Awake")]
    internal static class PointsCommandPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Terminal __instance)
        {
            // AddPointsCommands can run again on a later terminal: it reuses the keyword objects
            // it made and skips words the terminal already owns.
            try { TerminalCosmetics.AddPointsCommands(__instance); }
            catch (Exception e) { Plugin.Log.LogError($"Falha ao criar o comando do saldo no terminal: {e}"); }
        }
    }

    [HarmonyPatch(typeof(Terminal), "Start")]
    internal static class PointPricesStartPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Terminal __instance)
        {
            try { TerminalCosmetics.Rebuild(__instance, "início"); }
            catch (Exception e) { Plugin.Log.LogError($"Falha ao montar os preços em pontos: {e}"); }
        }
    }

    [HarmonyPatch(typeof(Terminal), "RotateShipDecorSelection")]
    internal static class PointPricesRotatePatch
    {
        [HarmonyPostfix]
        private static void Postfix(Terminal __instance)
        {
            // A rotation can change the ShipDecorSelection nodes that Rebuild walks, so prices are
            // redone here. The text argument only tags the summary log line.
            try { TerminalCosmetics.Rebuild(__instance, "rodízio"); }
            catch (Exception e) { Plugin.Log.LogError($"Falha ao conferir os preços em pontos no rodízio: {e}"); }
        }
    }

    [HarmonyPatch(typeof(Terminal), "TextPostProcess")]
    internal static class PointPricesTextPatch
    {
        [HarmonyPostfix]
        private static void Postfix(TerminalNode node, ref string __result)
        {
            try
            {
                // ProcessText calls IndexOf on the text, so null or empty results are passed
                // through untouched.
                if (string.IsNullOrEmpty(__result)) return;
                __result = TerminalCosmetics.ProcessText(__result, node);
            }
            catch (Exception e) { Plugin.Log.LogError($"Falha ao mostrar os preços em pontos no terminal: {e}"); }
        }
    }

    [HarmonyPatch(typeof(Terminal), "LoadNewNodeIfAffordable")]
    internal static class PointPricesAffordPatch
    {
        [HarmonyPrefix]
        private static bool Prefix(Terminal __instance, TerminalNode node)
        {
            // The price is declared outside the try so the log line and the warning node below can
            // use the value LacksPoints wrote.
            int price;
            try
            {
                if (!TerminalCosmetics.LacksPoints(node, out price))
                    return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao conferir os pontos da compra: {e}");
                // If the check itself fails, returning true lets the game's own purchase run.
                return true;
            }

            try
            {
                Plugin.Log.LogInfo($"Terminal: faltam pontos para o desbloqueável {node.shipUnlockableID} " +
                    $"(custa {price}, tem {CosmeticPoints.Value})");
                __instance.LoadNewNode(TerminalCosmetics.NotEnoughNode(price));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao mostrar o aviso de pontos insuficientes: {e}");
            }
            // Once points are known to be short, false is returned even if showing the warning
            // failed, so the original method is skipped either way.
            return false;
        }
    }
}
