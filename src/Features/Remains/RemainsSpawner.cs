/*
 * Creates remains scrap boxes on the host when enemies die. A kill report passes through
 * RemainsDeathRule, which returns no spawn, an immediate spawn, or a delayed one. It is then
 * claimed once per enemy instance in a shared ledger and resolved to a monster entry from the
 * enemy's class names. Immediate spawns happen at once and are handed to kill credit. Delayed ones
 * run as a coroutine on RoundManager that waits out the death animation and then spawns at the
 * corpse. Each spawn rolls a value, network-spawns the box and sends the value again a second
 * later. OnRoundEnded clears the ledger and bumps a round counter that cancels delayed spawns
 * still pending from the previous round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZalleZa.Core;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    internal static class RemainsSpawner
    {
        /// <summary>
        /// Wait before a delayed spawn, followed by a further one-second wait before the value is
        /// sent to clients.
        /// </summary>
        private const float DeathAnimationSeconds = 3f;
        private const float ValueSyncDelaySeconds = 1f;
        /// <summary>
        /// Boxes appear 0.5 units above the enemy's position.
        /// </summary>
        private const float SpawnHeight = 0.5f;

        /// <summary>
        /// Shared by every kill and cleared only in OnRoundEnded. A given enemy instance therefore
        /// yields at most one box per round.
        /// </summary>
        private static readonly RemainsLedger Ledger = new RemainsLedger();
        private static readonly System.Random Rng = new System.Random();

        /// <summary>
        /// Round generation counter. Delayed spawns capture it and do nothing if it has changed by
        /// the time they run.
        /// </summary>
        private static int _round;

        public static void OnEnemyKilled(EnemyAI enemy, bool destroyed)
        {
            try
            {
                // Any exception is logged here, so a failure never propagates back to the code
                // that reported the kill.
                HandleKill(enemy, destroyed);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao criar restos de monstro: {e}");
            }
        }

        public static void OnRoundEnded()
        {
            // Clearing the ledger lets instance IDs be claimed again. Bumping _round makes pending
            // delayed spawns from this round exit without spawning.
            Ledger.Clear();
            _round++;
        }

        private static void HandleKill(EnemyAI enemy, bool destroyed)
        {
            EnemyType type = enemy.enemyType;
            if (type == null)
            {
                return;
            }

            // The decision takes host status, the config switch and the enemy type's death flags.
            // A None result ends handling.
            RemainsTiming timing = RemainsDeathRule.Decide(
                isHost: IsHost(),
                enabled: Plugin.Cfg.RemainsEnabled.Value,
                deathAnimationEnabled: type.canDie,
                wasDestroyed: destroyed,
                typeCanBeDestroyed: type.canBeDestroyed,
                destroyOnDeath: type.destroyOnDeath);

            // The claim is attempted only after timing is known to be non-None. A report that
            // yields None therefore does not use up the enemy's claim.
            if (timing == RemainsTiming.None || !Ledger.TryClaim(LedgerKey(enemy)))
            {
                return;
            }

            // Names run from the enemy's own class through each base class, stopping before
            // EnemyAI. A class B deriving from A deriving from EnemyAI yields "B" then "A".
            MonsterEntry entry = MonsterCatalog.Resolve(TypeNameChain(enemy.GetType()));

            if (timing == RemainsTiming.Immediately)
            {
                GrabbableObject box = Spawn(entry, enemy.transform.position, !enemy.isOutside);
                // No corpse is left for the box's Start to find, so the box and the enemy are
                // handed to the kill credit here.
                if (box != null)
                {
                    KillCreditPatches.OnCorpseMatched(box, enemy);
                }
                return;
            }

            // The round is captured now, at the kill, and not when the coroutine resumes.
            StartOnRoundManager(SpawnAfterDeathAnimation(enemy, entry, _round),
                "restos de " + entry.DisplayName + " não criados");
        }

        private static IEnumerator SpawnAfterDeathAnimation(EnemyAI enemy, MonsterEntry entry, int round)
        {
            // Position and indoor flag are read before waiting, as a fallback in case the enemy
            // object is destroyed during the delay.
            Vector3 position = enemy.transform.position;
            bool inFactory = !enemy.isOutside;

            yield return new WaitForSeconds(DeathAnimationSeconds);

            try
            {
                SpawnAtCorpse(enemy, entry, round, position, inFactory);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao criar restos de monstro: {e}");
            }
        }

        private static void SpawnAtCorpse(EnemyAI enemy, MonsterEntry entry, int round,
            Vector3 fallbackPosition, bool fallbackInFactory)
        {
            // Skips the spawn if a round ended during the wait or this instance is no longer the
            // host.
            if (round != _round || !IsHost())
            {
                return;
            }

            Vector3 position = fallbackPosition;
            bool inFactory = fallbackInFactory;
            // Unity's null check is also true for a destroyed enemy. In that case the position
            // captured before the wait is used.
            if (enemy != null)
            {
                position = enemy.transform.position;
                inFactory = !enemy.isOutside;
            }

            Spawn(entry, position, inFactory);
        }

        /// <summary>
        /// Returns null without spawning when there is no RoundManager. Otherwise the box is
        /// parented under the spawned-scrap container, its hide flags are cleared, its value is
        /// rolled from the configured range, and it is network-spawned.
        /// </summary>
        private static GrabbableObject Spawn(MonsterEntry entry, Vector3 position, bool inFactory)
        {
            RoundManager roundManager = RoundManager.Instance;
            if (roundManager == null)
            {
                Plugin.Log.LogError("RoundManager ausente: restos de " + entry.DisplayName + " não criados.");
                return null;
            }

            Item item = RemainsItems.ItemFor(entry);

            GameObject box = UnityEngine.Object.Instantiate(item.spawnPrefab,
                position + Vector3.up * SpawnHeight, Quaternion.identity, roundManager.spawnedScrapContainer);
            RemainsVisibility.MakeFindable(box);

            GrabbableObject grabbable = box.GetComponent<GrabbableObject>();
            grabbable.isInFactory = inFactory;

            (int min, int max) = Plugin.Cfg.GetValueRange(entry);
            int value = ValueRoller.Roll(min, max, Rng);
            grabbable.scrapValue = value;

            NetworkObject network = box.GetComponent<NetworkObject>();
            // destroyWithScene: false keeps the network object from being destroyed by a scene
            // unload.
            network.Spawn(destroyWithScene: false);

            Plugin.Log.LogInfo($"Restos criados: {item.itemName} (${value})");

            // The consequence text is only logged if the coroutine cannot be started.
            StartOnRoundManager(SyncValueLater(network, value),
                $"valor de {item.itemName} (${value}) não sincronizado; os outros jogadores veem $0");
            return grabbable;
        }

        /// <summary>
        /// After the delay, the value is sent only if the box is still spawned, a RoundManager
        /// exists and this is still the host. The one-element arrays contain only remains, so
        /// RemainsScrapSyncPatch keeps the round counters intact.
        /// </summary>
        private static IEnumerator SyncValueLater(NetworkObject remains, int value)
        {
            yield return new WaitForSeconds(ValueSyncDelaySeconds);

            try
            {
                RoundManager roundManager = RoundManager.Instance;
                if (remains != null && remains.IsSpawned && roundManager != null && IsHost())
                {
                    roundManager.SyncScrapValuesClientRpc(new NetworkObjectReference[] { remains },
                        new int[] { value });
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Falha ao sincronizar o valor dos restos de monstro: {e}");
            }
        }

        /// <summary>
        /// Runs the routine on the RoundManager component, so it ends with that object. Every way
        /// it can fail to start logs the given consequence rather than throwing.
        /// </summary>
        private static void StartOnRoundManager(IEnumerator routine, string consequence)
        {
            RoundManager roundManager = RoundManager.Instance;
            if (roundManager == null)
            {
                Plugin.Log.LogError("RoundManager ausente: " + consequence + ".");
                return;
            }

            Coroutine started;
            try
            {
                started = roundManager.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Falha ao iniciar corrotina: " + consequence + ". " + e);
                return;
            }

            if (started == null)
            {
                Plugin.Log.LogError("Corrotina não iniciada: " + consequence + ".");
            }
        }

        private static bool IsHost()
        {
            NetworkManager network = NetworkManager.Singleton;
            // IsServer is true on a host as well as on a dedicated server.
            return network != null && network.IsServer;
        }

        private static ulong LedgerKey(EnemyAI enemy)
        {
            // Instance IDs are distinct among live objects. Casting a negative ID to ulong wraps
            // it, but distinct IDs still give distinct keys.
            return (ulong)enemy.GetInstanceID();
        }

        private static IEnumerable<string> TypeNameChain(Type type)
        {
            for (Type current = type; current != null && current != typeof(EnemyAI); current = current.BaseType)
            {
                yield return current.Name;
            }
        }
    }
}
