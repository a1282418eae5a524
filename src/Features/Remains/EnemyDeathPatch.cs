using HarmonyLib;

namespace ZalleZa.Features.Remains
{
    /// <summary>
    /// Avisa o RemainsSpawner da morte de cada monstro e do fim da rodada.
    /// </summary>
    [HarmonyPatch]
    internal static class EnemyDeathPatch
    {
        /// <summary>
        /// Runs after every KillEnemy call and passes on whether the enemy object is being
        /// destroyed too.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.KillEnemy))]
        private static void KillEnemyPostfix(EnemyAI __instance, bool destroy)
        {
            RemainsSpawner.OnEnemyKilled(__instance, destroy);
        }

        /// <summary>
        /// The end of UnloadSceneObjectsEarly is taken as the end of the round.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(RoundManager), "UnloadSceneObjectsEarly")]
        private static void UnloadSceneObjectsEarlyPostfix()
        {
            RemainsSpawner.OnRoundEnded();
        }
    }
}
