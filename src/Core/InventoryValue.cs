/*
 * Sums the value of carried scrap, walking into bags through caller-supplied delegates.
 */
using System;
using System.Collections.Generic;

namespace ZalleZa.Core;

// The total value of carried scrap, including scrap inside carried bags.
public static class InventoryValue
{
    /// <summary>
    /// The scrap list and visited set are caller-owned scratch buffers; both are cleared on entry
    /// and again before returning.
    /// </summary>
    public static int Total<T>(IReadOnlyList<T> carried, Func<T, IReadOnlyList<T>> contentsOfBag,
        Func<T, bool> isScrap, Func<T, int> valueOf,
        List<T> scrap, HashSet<T> visitedBags) where T : class
    {
        scrap.Clear();
        visitedBags.Clear();
        for (int i = 0; i < carried.Count; i++)
        {
            var item = carried[i];
            if (item is null)
                continue;
            // Non-scrap items go to BeltBagRules.CollectScrap, which receives visitedBags while
            // collecting scrap from their contents.
            if (isScrap(item))
                scrap.Add(item);
            else
                BeltBagRules.CollectScrap<T>(item, contentsOfBag, isScrap, scrap, visitedBags);
        }
        int total = 0;
        for (int i = 0; i < scrap.Count; i++)
            total += Math.Max(0, valueOf(scrap[i]));
        scrap.Clear();
        visitedBags.Clear();
        return total;
    }

    public static string Label(int total, bool reais) =>
        total > 0 ? "Total " + MoneyText.Format(total, reais) : "";
}
