/*
 * Stops the remains value sync from disturbing the round's scrap counters. A Harmony prefix on
 * RoundManager.SyncScrapValuesClientRpc checks whether every object in the call is a remains box.
 * If so, it saves the level total, collected count and found value, together with the sum of the
 * synced values. The postfix then writes the three counters back, with the total raised by that
 * sum. Any call that includes other scrap, or cannot be resolved, leaves __state null and runs
 * unchanged.
 */
using HarmonyLib;
using Unity.Netcode;

namespace ZalleZa.Features.Remains
{
    [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.SyncScrapValuesClientRpc))]
    internal static class RemainsScrapSyncPatch
    {
        [HarmonyPrefix]
        private static void Prefix(RoundManager __instance, NetworkObjectReference[] spawnedScrap,
            int[] allScrapValue, out SavedTotals __state)
        {
            // Stays null on every failure path, which tells the postfix to leave the original
            // results alone.
            __state = null;
            try
            {
                if (!TrySumOnlyRemains(spawnedScrap, allScrapValue, out int remainsSum))
                {
                    return;
                }

                __state = new SavedTotals
                {
                    TotalScrapValueInLevel = __instance.totalScrapValueInLevel,
                    ScrapCollectedInLevel = __instance.scrapCollectedInLevel,
                    ValueOfFoundScrapItems = __instance.valueOfFoundScrapItems,
                    RemainsValue = remainsSum
                };
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"Falha ao preservar os contadores de sucata: {e}");
            }
        }

        [HarmonyPostfix]
        private static void Postfix(RoundManager __instance, SavedTotals __state)
        {
            if (__state == null)
            {
                return;
            }

            // Example: a saved total of 500 and remains worth 40 leave the total at 540, whatever
            // the original method set. The collected count and found value go back to their saved
            // values.
            __instance.totalScrapValueInLevel = __state.TotalScrapValueInLevel + __state.RemainsValue;
            __instance.scrapCollectedInLevel = __state.ScrapCollectedInLevel;
            __instance.valueOfFoundScrapItems = __state.ValueOfFoundScrapItems;
        }

        /// <summary>
        /// Fails on null arrays, an empty scrap array, fewer values than references, any reference
        /// that does not resolve, or any object that is not remains. Example: two remains boxes
        /// with values [30, 12] give a sum of 42 and true.
        /// </summary>
        private static bool TrySumOnlyRemains(NetworkObjectReference[] spawnedScrap, int[] values, out int sum)
        {
            sum = 0;
            if (spawnedScrap == null || values == null
                || spawnedScrap.Length == 0 || values.Length < spawnedScrap.Length)
            {
                return false;
            }

            for (int i = 0; i < spawnedScrap.Length; i++)
            {
                if (!spawnedScrap[i].TryGet(out NetworkObject network) || network == null)
                {
                    return false;
                }

                GrabbableObject grabbable = network.GetComponent<GrabbableObject>();
                if (grabbable == null || !RemainsItems.IsRemains(grabbable.itemProperties))
                {
                    return false;
                }

                sum += values[i];
            }

            return true;
        }

        /// <summary>
        /// A class rather than a struct, so null can mean "nothing to restore".
        /// </summary>
        internal sealed class SavedTotals
        {
            public float TotalScrapValueInLevel;
            public int ScrapCollectedInLevel;
            public int ValueOfFoundScrapItems;
            public int RemainsValue;
        }
    }
}
