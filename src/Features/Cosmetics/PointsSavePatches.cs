/*
 * Stores the balance in the host's save file with ES3 under SaveKey. When the terminal starts, the
 * host begins a session from its config and loads the stored value. It uses 0 when saving is not
 * allowed or the read fails, and publishes the value as a Sync. The host writes the current value
 * when the game saves, if SaveRules allows it, and writes 0 when the game resets its saved values.
 */
using ZalleZa.Core;
using ZalleZa.Core.Cosmetics;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Cosmetics;

// The host reads the points from the save when the terminal starts and tells everyone.
[HarmonyPatch(typeof(Terminal), "Start")]
internal static class PointsLoadPatch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        try
        {
            if (!CosmeticPoints.IsHost()) return;

            // Settings are fixed at terminal start; changes to the config take effect the next
            // time the terminal starts.
            CosmeticPoints.StartHostSession(
                Plugin.Cfg.CosmeticPointsEnabled.Value, Plugin.Cfg.CosmeticPointsPercent.Value);

            // Stays 0 when saving is not allowed; ES3.Load also returns 0 when the key is absent.
            int stored = 0;
            if (CosmeticPoints.SavingAllowed())
                try { stored = ES3.Load(CosmeticPoints.SaveKey, GameNetworkManager.Instance.currentSaveFileName, 0); }
                catch (System.Exception e)
                {
                    Plugin.Log.LogWarning(
                        "Não consegui ler os pontos do save (começa com 0): " + e.Message);
                }

            // A negative stored value is loaded as 0.
            if (stored < 0) stored = 0;
            // A Sync with delta 0, so no sale tip appears on load.
            CosmeticPoints.SetOnHost(stored, 0, PointsReason.Sync);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Falha ao carregar os pontos de cosmético: {e}");
        }
    }
}

// Writes the save ourselves, right when the game does its own write.
[HarmonyPatch(typeof(GameNetworkManager), "SaveGameValues")]
internal static class PointsSavePatch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        try
        {
            if (!CosmeticPoints.SavingAllowed()) return;
            StartOfRound sor = StartOfRound.Instance;
            if (sor == null) return;

            RoundManager rm = RoundManager.Instance;
            bool generating = rm != null && rm.dungeonIsGenerating;

            // The first two arguments are fixed here; the rest report the ship phase, whether a
            // new level began loading and whether a dungeon is generating.
            if (!SaveRules.ShouldSavePoints(true, false, sor.inShipPhase, sor.beganLoadingNewLevel, generating))
                return;

            // Saves the host's current State value.
            ES3.Save(CosmeticPoints.SaveKey, CosmeticPoints.Value, GameNetworkManager.Instance.currentSaveFileName);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Falha ao salvar os pontos de cosmético: {e}");
        }
    }
}

// When the game resets its saved values, the points in the save go back to 0 too.
[HarmonyPatch(typeof(GameNetworkManager), "ResetSavedGameValues")]
internal static class PointsResetSavePatch
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        try
        {
            if (!CosmeticPoints.SavingAllowed()) return;
            // Writes 0 under the same key rather than deleting it.
            ES3.Save(CosmeticPoints.SaveKey, 0, GameNetworkManager.Instance.currentSaveFileName);
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError($"Falha ao zerar os pontos no save: {e}");
        }
    }
}
