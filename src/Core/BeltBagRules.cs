/*
 * Decides whether scrap or a nested bag may go into the belt bag and how much extra carry weight
 * its scrap adds. It uses only plain numbers and caller-supplied delegates, so it keeps no state.
 * CountScrap walks a tree of bags through CollectScrap, which a caller can also drive directly
 * with its own result list and visited set.
 */
using System.Collections.Generic;

namespace ZalleZa.Core
{
    // Pure policy for the belt bag: capacity, scrap limit and extra carry weight.
    public static class BeltBagRules
    {
        public const int Capacity = 15;

        /// <summary>
        /// All three conditions must hold: a two-handed item is refused, the bag needs a slot below
        /// Capacity, and scrap must be strictly below the limit, so a limit of 5 with 5 scrap
        /// already refuses.
        /// </summary>
        public static bool CanAddScrap(int scrapInBag, int itemsInBag, int scrapLimit, bool twoHanded)
        {
            return !twoHanded && itemsInBag < Capacity && scrapInBag < scrapLimit;
        }

        // Extra weight of the stored scrap: what each item weighs above 1, as a percentage.
        public static float ExtraCarryWeight(IReadOnlyList<float> scrapItemWeights, float weightPercent)
        {
            float total = 0f;
            for (int i = 0; i < scrapItemWeights.Count; i++)
            {
                float penalty = scrapItemWeights[i] - 1f;
                if (penalty > 0f)
                    total += penalty;
            }
            // Example: weights 1.5, 0.8 and 2.0 with weightPercent 50 give penalties 0.5 and 1.0,
            // with 0.8 adding nothing, for a total of 1.5 and a result of 0.75.
            return total * weightPercent / 100f;
        }

        public static bool CanAddBag(int scrapInBag, int scrapInIncomingBag, int scrapLimit)
        {
            // An incoming bag with no scrap is always allowed, even if this bag is already over
            // its limit; otherwise the sum may reach the limit exactly, so 3 plus 2 under a limit
            // of 5 passes.
            if (scrapInIncomingBag <= 0) return true;
            return scrapInBag + scrapInIncomingBag <= scrapLimit;
        }

        public static int CountScrap<T>(
            T bag,
            System.Func<T, IReadOnlyList<T>> contentsOfBag,
            System.Func<T, bool> isScrap) where T : class
        {
            var scrap = new List<T>();
            CollectScrap(bag, contentsOfBag, isScrap, scrap, new HashSet<T>());
            return scrap.Count;
        }

        public static void CollectScrap<T>(
            T bag,
            System.Func<T, IReadOnlyList<T>> contentsOfBag,
            System.Func<T, bool> isScrap,
            List<T> scrap,
            HashSet<T> visitedBags) where T : class
        {
            // The visited set stops cycles and repeats, so a bag reached twice adds its scrap only
            // once.
            if (!visitedBags.Add(bag))
                return;

            var contents = contentsOfBag(bag);
            if (contents == null)
                return;

            for (int i = 0; i < contents.Count; i++)
            {
                var item = contents[i];
                if (item == null)
                    continue;
                // Scrap is counted but not opened; any other item is searched as a possible bag,
                // and null contents end that branch.
                if (isScrap(item))
                    scrap.Add(item);
                else
                    CollectScrap(item, contentsOfBag, isScrap, scrap, visitedBags);
            }
        }
    }
}
