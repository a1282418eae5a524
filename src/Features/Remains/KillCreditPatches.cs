/*
 * Credits each enemy kill to a player and shows that name on the remains box that replaced the
 * body. Player hits are recorded per enemy instance ID in KillCredits, and the death time is
 * marked when KillEnemy leaves the enemy dead. CorpseHider's CorpseMatched event, subscribed
 * through Register, then asks KillCredits for the killer. The box's scrap value and its killer
 * arrive in either order. Each is stored by box instance ID, and the second one to arrive calls
 * ApplyKiller, which writes the scan subtext and scores the daily scoreboard. The On* methods
 * reset different parts of this state at ship departure, day end and session start.
 */
using System;
using System.Collections.Generic;
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch]
    internal static class KillCreditPatches
    {
        internal static readonly KillCredits Credits = new KillCredits();
        internal static readonly DailyScoreboard Scoreboard = new DailyScoreboard();
        /// <summary>
        /// KillerByBox and ValueByBox are both keyed by the remains box's GetInstanceID and hold
        /// the two halves that ApplyKiller needs.
        /// </summary>
        private static readonly Dictionary<int, string> KillerByBox = new Dictionary<int, string>();
        private static readonly Dictionary<int, int> ValueByBox = new Dictionary<int, int>();

        // Morto é lido depois do golpe; playerWhoHit é o jogador atrás dele.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(EnemyAI), "HitEnemy")]
        private static void HitEnemyPostfix(EnemyAI __instance, PlayerControllerB playerWhoHit)
        {
            try
            {
                // Hits that carry no player are not recorded at all.
                if (playerWhoHit == null)
                {
                    return;
                }

                bool dead = __instance.isEnemyDead;
                // This is only computed for an enemy that is already dead.
                // KillCredits.IsLateHitAllowed decides from whether this machine owns the enemy,
                // the hitter's client ID and the enemy owner's client ID.
                bool lateHitAllowed = dead && KillCredits.IsLateHitAllowed(
                    __instance.IsOwner,
                    playerWhoHit.OwnerClientId,
                    __instance.OwnerClientId);
                // realtimeSinceStartup is used as the timestamp, so hit and death times are on the
                // same clock as in MarkDead.
                Credits.RecordHit(
                    __instance.GetInstanceID(),
                    playerWhoHit.playerUsername,
                    dead,
                    lateHitAllowed,
                    Time.realtimeSinceStartup);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao registrar o golpe no monstro: {exception}");
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.KillEnemy))]
        private static void KillEnemyPostfix(EnemyAI __instance)
        {
            try
            {
                // The death is marked only if the enemy is flagged dead after KillEnemy has run.
                if (__instance.isEnemyDead)
                {
                    Credits.MarkDead(__instance.GetInstanceID(), Time.realtimeSinceStartup);
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao registrar a morte do monstro: {exception}");
            }
        }

        public static void Register()
        {
            // Each call adds one more subscription to CorpseMatched, and each subscription runs
            // OnCorpseMatched once per matched box.
            CorpseHider.CorpseMatched += OnCorpseMatched;
        }

        // O valor e quem matou chegam em qualquer ordem; quem chegar por último aplica.
        [HarmonyPostfix]
        [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.SetScrapValue))]
        private static void SetScrapValuePostfix(GrabbableObject __instance, int setValueTo)
        {
            try
            {
                if (!RemainsItems.IsRemains(__instance.itemProperties))
                {
                    return;
                }

                int key = __instance.GetInstanceID();
                // The value is stored even when no killer is known yet, so that OnCorpseMatched
                // can apply it later.
                ValueByBox[key] = setValueTo;
                if (KillerByBox.TryGetValue(key, out string killer))
                {
                    ApplyKiller(__instance, setValueTo, killer);
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao mostrar quem matou o monstro: {exception}");
            }
        }

        /// <summary>
        /// Only the scoreboard moves to a new day here. Credits and both box maps are kept.
        /// </summary>
        public static void OnShipLeft()
        {
            Scoreboard.NewDay();
        }

        /// <summary>
        /// KillerByBox is left intact here. Only OnSessionStarted clears all four stores.
        /// </summary>
        public static void OnDayEnded()
        {
            Credits.Clear();
            ValueByBox.Clear();
            Scoreboard.NewDay();
        }

        public static void OnSessionStarted()
        {
            Credits.Clear();
            ValueByBox.Clear();
            KillerByBox.Clear();
            Scoreboard.Clear();
        }

        internal static void OnCorpseMatched(GrabbableObject box, EnemyAI corpse)
        {
            try
            {
                string killer = Credits.KillerOf(corpse.GetInstanceID());
                // A null result means no hit was credited for that enemy, so the box keeps its
                // default subtext and is never scored.
                if (killer == null)
                {
                    return;
                }

                int key = box.GetInstanceID();
                KillerByBox[key] = killer;
                if (ValueByBox.TryGetValue(key, out int value))
                {
                    ApplyKiller(box, value, killer);
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao ligar a caixa de restos a quem matou o monstro: {exception}");
            }
        }

        private static void ApplyKiller(GrabbableObject box, int value, string killer)
        {
            // The config switch only controls the scan subtext. Scoring below still runs when it
            // is off.
            if (Plugin.Cfg.ShowKillerEnabled.Value)
            {
                ScanNodeProperties scanNode = box.GetComponentInChildren<ScanNodeProperties>();
                if (scanNode != null)
                {
                    scanNode.subText = RemainsScanText.Format(value, killer, Plugin.Cfg.ShowReais.Value, Plugin.Cfg.Lang);
                }
            }

            // Com o navio partindo, a caixa fica fora do placar do dia.
            StartOfRound round = StartOfRound.Instance;
            int instanceId = box.GetInstanceID();
            // A missing StartOfRound instance is treated the same as a departing ship, so the box
            // is excluded.
            if (round != null && !round.shipIsLeaving)
            {
                Scoreboard.TryAdd(instanceId, killer, value);
            }
            else
            {
                Scoreboard.Exclude(instanceId);
            }
        }
    }
}
