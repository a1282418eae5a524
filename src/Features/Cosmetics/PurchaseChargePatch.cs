/*
 * Charges points when the host unlocks a ship object priced in points. The prefix records whether
 * the item was owned before the call. If that lookup fails, it leaves the default of true, which
 * treats the item as owned. On the host, the postfix checks for a point price and the ownership
 * after the call, then asks PurchaseRules.ShouldCharge. It sets the balance from PointsRules.Spend
 * and reports a delta of minus the price.
 */
using System;
using System.Collections.Generic;
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

[HarmonyPatch(typeof(StartOfRound), "UnlockShipObject")]
internal static class PurchaseChargePatch
{
    [HarmonyPrefix]
    private static void Prefix(StartOfRound __instance, int unlockableID, out bool __state)
    {
        // Whether the item was already owned before the unlock.
        __state = true;
        try
        {
            List<UnlockableItem> unlockables = __instance.unlockablesList?.unlockables;
            // An out-of-range id leaves the default, which treats the item as owned.
            if (unlockables == null || unlockableID < 0 || unlockableID >= unlockables.Count) return;

            UnlockableItem item = unlockables[unlockableID];
            // Counts both a player unlock and a suit unlocked from the start.
            __state = item.hasBeenUnlockedByPlayer || item.alreadyUnlocked;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao guardar o estado do cosmético antes de liberar: {e}");
        }
    }

    [HarmonyPostfix]
    private static void Postfix(StartOfRound __instance, int unlockableID, bool __state)
    {
        try
        {
            if (!CosmeticPoints.IsHost()) return;

            // Items without a point price are left to the game's credit purchase.
            bool byPoints = TerminalCosmetics.TryGetPointPrice(unlockableID, out int pointPrice);
            if (!byPoints) return;

            List<UnlockableItem> unlockables = __instance.unlockablesList?.unlockables;
            if (unlockables == null || unlockableID < 0 || unlockableID >= unlockables.Count) return;

            // After the unlock, only hasBeenUnlockedByPlayer is read.
            bool owned = unlockables[unlockableID].hasBeenUnlockedByPlayer;
            if (!PurchaseRules.ShouldCharge(byPoints, pointPrice, __state, owned)) return;

            // For example, a balance of 50 and a price of 20 goes to Spend(50, 20) with delta -20.
            CosmeticPoints.SetOnHost(
                PointsRules.Spend(CosmeticPoints.Value, pointPrice), -pointPrice, PointsReason.Purchase);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha ao descontar os pontos da compra: {e}");
        }
    }
}
