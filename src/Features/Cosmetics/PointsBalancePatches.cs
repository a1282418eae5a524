/*
 * Two host-side postfixes change the balance. Resetting the ship sets it to 0, and a sale at the
 * desk adds points based on how much the terminal's credits rose. Both go through SetOnHost, so
 * the result reaches clients.
 */
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

// Resetting the ship (being fired) wipes the points.
[HarmonyPatch(typeof(StartOfRound), "ResetShip")]
internal static class PointsResetShipPatch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        try
        {
            if (!CosmeticPoints.IsHost()) return;
            // The delta is minus the old balance, e.g. 35 becomes 0 with delta -35.
            CosmeticPoints.SetOnHost(0, -CosmeticPoints.Value, PointsReason.Reset);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Falha ao zerar os pontos na demissão: {e}");
        }
    }
}

// The terminal's credits before and after the sale give what was really paid;
// the points come from that amount.
[HarmonyPatch(typeof(DepositItemsDesk), "SellItemsOnServer")]
internal static class PointsSalePatch
{
    [HarmonyPrefix]
    private static void Prefix(out int __state)
    {
        __state = -1;
        try
        {
            if (!CosmeticPoints.IsHost() || !CosmeticPoints.HostEnabled) return;
            if (UnityEngine.Object.FindObjectOfType<Terminal>() is Terminal terminal)
                __state = terminal.groupCredits;
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Falha ao guardar os créditos antes da venda: {e}");
        }
    }

    [HarmonyPostfix]
    private static void Postfix(int __state)
    {
        try
        {
            if (__state < 0 || !CosmeticPoints.IsHost()) return;
            if (UnityEngine.Object.FindObjectOfType<Terminal>() is not Terminal terminal) return;

            // Credits after the sale minus credits before, e.g. 500 to 620 gives 120; zero or less
            // means nothing was credited.
            int paid = terminal.groupCredits - __state;
            if (paid <= 0) return;

            // The percent is the host's clamped 0–100 setting; a result that is not positive
            // awards nothing.
            int earned = PointsRules.EarnedFromSale(paid, CosmeticPoints.HostPercent);
            if (earned <= 0) return;

            CosmeticPoints.SetOnHost(CosmeticPoints.Value + earned, earned, PointsReason.Sale);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Falha ao dar os pontos da venda: {e}");
        }
    }
}
