/*
 * Shows the day's kill scoreboard when the ship leaves and resets the kill-credit state at three
 * game points. The ShipLeave postfix shows the formatted scoreboard through TipQueue if the option
 * is on and there is text. In its finally block it always calls OnShipLeft, whether the option is
 * off, the text is empty or formatting threw. EndOfGameClientRpc and StartOfRound.Start reset
 * through OnDayEnded and OnSessionStarted.
 */
using System;
using ZalleZa.Core;
using ZalleZa.Features.Hud;
using ZalleZa.Features.Remains;
using HarmonyLib;

namespace ZalleZa.Features
{
    [HarmonyPatch]
    internal static class ScoreboardPatch
    {
        /// <summary>
        /// Source name passed to TipQueue.Show with the scoreboard tip.
        /// </summary>
        private const string TipSource = "placar";

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.ShipLeave))]
        private static void ShipLeavePostfix()
        {
            try
            {
                if (!Plugin.Cfg.DailyScoreboardEnabled.Value)
                {
                    return;
                }

                string lines = KillCreditPatches.Scoreboard.Format(Plugin.Cfg.ShowReais.Value, Plugin.Cfg.Lang);
                // An empty string means there is nothing to show, and no tip is queued.
                if (lines.Length > 0)
                {
                    TipQueue.Show(TipSource, DailyScoreboard.Header(Plugin.Cfg.Lang), lines);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao mostrar o placar do dia: {e}");
            }
            finally
            {
                // OnShipLeft runs after the scoreboard has been formatted, so the day's data is
                // read before it is cleared.
                ClearSafely(KillCreditPatches.OnShipLeft);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.EndOfGameClientRpc))]
        private static void EndOfGameClientRpcPostfix()
        {
            ClearSafely(KillCreditPatches.OnDayEnded);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        private static void StartPostfix()
        {
            ClearSafely(KillCreditPatches.OnSessionStarted);
        }

        /// <summary>
        /// Every reset goes through here, so an exception is logged instead of propagating into the
        /// patched game method.
        /// </summary>
        private static void ClearSafely(Action clear)
        {
            try
            {
                clear();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao zerar o placar do dia: {e}");
            }
        }
    }
}
