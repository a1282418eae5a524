/*
 * When a grabbable object starts and its item is one of the remains items, this looks for the
 * nearest enemy near the box, hides that enemy's renderers and colliders, and raises CorpseMatched
 * with the box and the enemy. The choice is made by CorpsePicker.PickNearest over two parallel
 * lists: Enemies holds the objects, and Candidates holds the position, dead flag and
 * already-hidden flag at the same index. Hidden remembers every enemy body already used, so two
 * boxes never take the same enemy. The static lists are reused and cleared on each search.
 */
using System;
using System.Collections.Generic;
using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch(typeof(GrabbableObject), "Start")]
    internal static class CorpseHider
    {
        /// <summary>
        /// This is the radius argument given to CorpsePicker.PickNearest together with the box
        /// position.
        /// </summary>
        private const float MatchRadius = 3f;

        /// <summary>
        /// The key is the GetInstanceID of each hidden enemy. The reference is kept so that
        /// ForgetDestroyed can spot destroyed enemies through Unity's null comparison.
        /// </summary>
        private static readonly Dictionary<int, EnemyAI> Hidden = new Dictionary<int, EnemyAI>();
        /// <summary>
        /// This is a scratch list of keys to remove, because Hidden cannot be changed while it is
        /// being enumerated.
        /// </summary>
        private static readonly List<int> Destroyed = new List<int>();
        /// <summary>
        /// Enemies is filled in lockstep with Candidates, so the index returned by PickNearest maps
        /// straight back to an EnemyAI.
        /// </summary>
        private static readonly List<EnemyAI> Enemies = new List<EnemyAI>();
        private static readonly List<CorpseCandidate> Candidates = new List<CorpseCandidate>();

        /// <summary>
        /// This is raised only after a body was found and hidden, with the box first and the enemy
        /// second.
        /// </summary>
        internal static event Action<GrabbableObject, EnemyAI> CorpseMatched;

        [HarmonyPostfix]
        private static void StartPostfix(GrabbableObject __instance)
        {
            // corpse stays null when the item is not remains or when the search throws, and the
            // event is skipped in both cases.
            EnemyAI corpse = null;
            try
            {
                if (!RemainsItems.IsRemains(__instance.itemProperties))
                {
                    return;
                }

                corpse = HideNearestCorpse(__instance.transform.position);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao esconder o corpo do monstro: {exception}");
            }

            if (corpse == null)
            {
                return;
            }

            // Subscribers run in a separate try so that a failing handler is logged apart from the
            // hiding, which has already happened.
            try
            {
                CorpseMatched?.Invoke(__instance, corpse);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError($"Falha ao avisar qual corpo a caixa de restos escondeu: {exception}");
            }
        }

        private static EnemyAI HideNearestCorpse(Vector3 box)
        {
            // Destroyed enemies are pruned first so that Hidden does not keep growing with dead
            // entries.
            ForgetDestroyed();

            Enemies.Clear();
            Candidates.Clear();
            foreach (EnemyAI enemy in UnityEngine.Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None))
            {
                Vector3 position = enemy.transform.position;
                Enemies.Add(enemy);
                Candidates.Add(new CorpseCandidate(
                    position.x,
                    position.y,
                    position.z,
                    enemy.isEnemyDead,
                    Hidden.ContainsKey(enemy.GetInstanceID())));
            }

            // O GetInstanceID marca os corpos que já foram escondidos.
            int nearest = CorpsePicker.PickNearest(Candidates, box.x, box.y, box.z, MatchRadius);
            // A negative index means no candidate qualified. Enemies is cleared right away so no
            // enemy references are held between calls.
            EnemyAI corpse = nearest >= 0 ? Enemies[nearest] : null;
            Enemies.Clear();
            if (corpse == null)
            {
                Plugin.Log.LogDebug("Restos sem corpo por perto para esconder.");
                return null;
            }

            // The enemy is recorded before Hide runs. If Hide throws, the entry stays, the
            // exception reaches StartPostfix's catch, and no event is raised.
            Hidden[corpse.GetInstanceID()] = corpse;
            Hide(corpse);
            Plugin.Log.LogInfo($"Corpo escondido: {(corpse.enemyType != null ? corpse.enemyType.enemyName : corpse.name)}");
            return corpse;
        }

        private static void Hide(EnemyAI enemy)
        {
            enemy.overrideSettingEnemyMeshes = true;

            // Passing true also reaches children on inactive objects, so those are switched off as
            // well.
            foreach (Renderer renderer in enemy.GetComponentsInChildren<Renderer>(true))
            {
                if (BelongsToEnemy(renderer))
                {
                    renderer.enabled = false;
                }
            }

            foreach (Collider collider in enemy.GetComponentsInChildren<Collider>(true))
            {
                if (BelongsToEnemy(collider))
                {
                    collider.enabled = false;
                }
            }
        }

        /// <summary>
        /// Renderers and colliders are skipped when they are on, or under, a GrabbableObject, a
        /// player or a DeadBodyInfo. Items or bodies parented to the enemy therefore stay visible
        /// and solid.
        /// </summary>
        private static bool BelongsToEnemy(Component component)
        {
            return component.GetComponentInParent<GrabbableObject>(true) == null
                && component.GetComponentInParent<PlayerControllerB>(true) == null
                && component.GetComponentInParent<DeadBodyInfo>(true) == null;
        }

        /// <summary>
        /// This uses two passes: first collect the keys whose enemy compares equal to null, then
        /// remove them.
        /// </summary>
        private static void ForgetDestroyed()
        {
            Destroyed.Clear();
            foreach (KeyValuePair<int, EnemyAI> entry in Hidden)
            {
                if (entry.Value == null)
                {
                    Destroyed.Add(entry.Key);
                }
            }

            foreach (int key in Destroyed)
            {
                Hidden.Remove(key);
            }
        }
    }
}
