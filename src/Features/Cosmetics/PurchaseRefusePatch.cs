/*
 * Prefix on the purchase server RPC that may cancel a purchase priced in points. The checks run
 * only on the host during the RPC's execute stage. No point price, a bad index or any exception
 * lets the purchase proceed. When PurchaseRules.ShouldRefuse says to refuse, the prefix puts the
 * RPC stage back to send. It then sends every client the terminal's current credits with -1 as the
 * item, logs why, and skips the original body.
 */
using System;
using System.Collections.Generic;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

// The host refuses a purchase priced in points when the points don't cover it
// or when it was paid in credits instead.
[HarmonyPatch(typeof(StartOfRound), "BuyShipUnlockableServerRpc")]
internal static class PurchaseRefusePatch
{
    [HarmonyPrefix]
    private static bool Prefix(StartOfRound __instance, int unlockableID, int newGroupCreditsAmount)
    {
        try
        {
            // Anywhere other than the host's execute stage, the game's code runs untouched.
            if (!PurchaseGuardState.IsHostExecution(__instance)) return true;

            bool byPoints = TerminalCosmetics.TryGetPointPrice(unlockableID, out int pointPrice);
            if (!byPoints) return true;

            List<UnlockableItem> unlockables = __instance.unlockablesList?.unlockables;
            if (unlockables == null || unlockableID < 0 || unlockableID >= unlockables.Count) return true;

            UnlockableItem item = unlockables[unlockableID];
            // Counts both a player unlock and a suit unlocked from the start.
            bool owned = item.hasBeenUnlockedByPlayer || item.alreadyUnlocked;
            Terminal terminal = UnityEngine.Object.FindObjectOfType<Terminal>();

            // The client sent fewer credits than the terminal holds: 900 sent against 1000 held
            // means 100 credits spent on a points item. Without a terminal this is false.
            bool paidInMoney = terminal != null && newGroupCreditsAmount < terminal.groupCredits;

            if (!PurchaseRules.ShouldRefuse(byPoints, pointPrice, owned, CosmeticPoints.Value, paidInMoney))
                return true;

            // The clients get the unchanged credits back with -1 as the item.
            try
            {
                // Puts the stage back to send before calling the ClientRpc from inside the server
                // RPC; when the field is missing, IsHostExecution returned false and this line is
                // never reached.
                PurchaseGuardState.ResetStage(__instance);
                if (terminal != null)
                    __instance.BuyShipUnlockableClientRpc(terminal.groupCredits, -1);
                else
                    Plugin.Log.LogError("Terminal não encontrado ao recusar a compra; os créditos não foram reenviados.");

                if (paidInMoney)
                    Plugin.Log.LogInfo(
                        $"Compra de {item.unlockableName} recusada: foi paga em créditos ({newGroupCreditsAmount} " +
                        $"de {terminal.groupCredits}), mas custa {pointPrice} pontos");
                else
                    Plugin.Log.LogInfo(
                        $"Compra de {item.unlockableName} recusada: faltam pontos ({CosmeticPoints.Value}/{pointPrice})");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(
                    $"Falha ao recusar a compra por falta de pontos (a compra continua recusada): {e}");
            }
            // The original body is skipped, so the item is not unlocked here even if the resend
            // above failed.
            return false;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao conferir os pontos da compra (a compra segue): {e}");
            // If the check itself fails, the purchase goes ahead as the game would handle it.
            return true;
        }
    }
}
