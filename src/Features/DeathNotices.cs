using System;
using System.Collections.Generic;
using ZalleZa.Core;
using ZalleZa.Features.Hud;
using GameNetcodeStuff;
using HarmonyLib;

namespace ZalleZa.Features;

/// <summary>
/// When another player dies, the local player gets a HUD tip naming the player and the
/// cause of death. Deaths are found by comparing the roster from one update to the next;
/// deaths that happen while a notice is still queued or showing are added to it.
/// </summary>
[HarmonyPatch(typeof(HUDManager), "Update")]
internal static class DeathNotices
{
    private static readonly DeathWatcher Watcher = new DeathWatcher();
    private static readonly List<PlayerLife> Lives = new List<PlayerLife>();
    /// <summary>
    /// Deaths grouped into the notice currently queued or showing. The whole list is rebuilt into
    /// one tip each time.
    /// </summary>
    private static readonly List<(string Name, string Cause)> Recent = new List<(string, string)>();

    /// <summary>
    /// The TipQueue source shared by every death notice.
    /// </summary>
    private const string TipSource = "morte";

    /// <summary>
    /// A new round instance resets the watcher and the remembered deaths.
    /// </summary>
    private static StartOfRound _lastRound;

    [HarmonyPostfix]
    private static void UpdatePostfix()
    {
        try
        {
            if (!Plugin.Cfg.DeathNoticesEnabled.Value)
            {
                return;
            }

            StartOfRound round = StartOfRound.Instance;
            if (round == null || round.allPlayerScripts == null)
            {
                return;
            }

            // Compared by identity, so any different StartOfRound instance resets the remembered
            // state.
            if (!ReferenceEquals(round, _lastRound))
            {
                _lastRound = round;
                Recent.Clear();
                Watcher.Reset();
            }

            Lives.Clear();
            PlayerControllerB[] players = round.allPlayerScripts;
            for (int i = 0; i < players.Length; i++)
            {
                PlayerControllerB player = players[i];
                if (player == null)
                {
                    continue;
                }

                // A player counts as present when controlled or dead, so a dead player stays in
                // the roster.
                Lives.Add(new PlayerLife(
                    (int)player.playerClientId,
                    player.isPlayerControlled || player.isPlayerDead,
                    player.isPlayerDead));
            }

            IReadOnlyList<int> newlyDead = Watcher.Update(Lives);
            if (newlyDead.Count == 0)
            {
                return;
            }

            PlayerControllerB local = GameNetworkManager.Instance != null
                ? GameNetworkManager.Instance.localPlayerController
                : null;

            // Deaths are only grouped while the previous notice is still queued or showing.
            if (!TipQueue.IsQueuedOrOnScreen(TipSource))
            {
                // Otherwise names already shown in an earlier notice would be repeated.
                Recent.Clear();
            }

            bool announce = false;
            for (int i = 0; i < newlyDead.Count; i++)
            {
                PlayerControllerB who = null;
                for (int j = 0; j < players.Length; j++)
                {
                    if (players[j] != null && (int)players[j].playerClientId == newlyDead[i])
                    {
                        who = players[j];
                        break;
                    }
                }

                // Unknown ids and the local player's own death are skipped. If every new death is
                // skipped, no tip is shown.
                if (who == null || who == local)
                {
                    continue;
                }

                Recent.Add((who.playerUsername, DeathCauseText.For((int)who.causeOfDeath, Plugin.Cfg.Lang)));
                announce = true;
            }

            if (!announce)
            {
                return;
            }

            (string title, string content) = DeathNoticeText.Build(Recent, Plugin.Cfg.Lang);

            // Using the same source each time lets the shown tip list every grouped death.
            TipQueue.Show(TipSource, title, content);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"DeathNotices: {ex}"));
        }
    }
}
