/*
 * Adds logging around RoundManager.DespawnPropsAtEndOfRound without changing what it does. On the
 * server, the prefix logs whether all players are dead, the despawnAllItems flag and how many
 * remains boxes exist. The finalizer logs any exception the original method threw.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch]
    internal static class RemainsWipePatch
    {
        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.DespawnPropsAtEndOfRound))]
        [HarmonyPrefix]
        private static void BeforeDespawnProps(RoundManager __instance, bool despawnAllItems)
        {
            try
            {
                StartOfRound startOfRound = StartOfRound.Instance;
                // Only the server logs, and only when both the RoundManager and StartOfRound are
                // present.
                if (__instance == null || !__instance.IsServer || startOfRound == null)
                {
                    return;
                }

                Plugin.Log.LogInfo($"Limpeza de fim de rodada: todos mortos={startOfRound.allPlayersDead}, "
                    + $"apagar tudo={despawnAllItems}, restos de monstro={CountRemains()}");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao registrar a limpeza de fim de rodada: {e}");
            }
        }

        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.DespawnPropsAtEndOfRound))]
        [HarmonyFinalizer]
        private static void AfterDespawnProps(Exception __exception)
        {
            if (__exception != null)
            {
                Plugin.Log.LogError($"A limpeza de itens do jogo falhou no fim da rodada: {__exception}");
            }
        }

        private static int CountRemains()
        {
            int count = 0;
            // FindObjectsOfType with no arguments skips inactive objects, so the count covers only
            // active remains boxes.
            foreach (GrabbableObject grabbable in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
            {
                if (grabbable != null && RemainsItems.IsRemains(grabbable.itemProperties))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
