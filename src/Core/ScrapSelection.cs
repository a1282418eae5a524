using System.Collections.Generic;

namespace ZalleZa.Core;

public enum SlotItemKind
{
    Empty,
    Scrap,
    Tool,
}

public enum UnloadMode
{
    DropOnFloor,
    PlaceOnCounter,
}

// Which slots the scrap key unloads, and in what order. Tools and empty slots are never touched.
public static class ScrapSelection
{
    public static IReadOnlyList<int> SlotsToUnload(SlotItemKind[] kinds) => UnloadOrder(kinds, 0);

    // Starts at the held slot, so the first item needs no switch, and wraps round the others. A held
    // slot outside the normal slots (the utility slot) starts from slot 0.
    public static IReadOnlyList<int> UnloadOrder(SlotItemKind[] kinds, int savedSlot)
    {
        var order = new List<int>();
        int start = savedSlot >= 0 && savedSlot < kinds.Length ? savedSlot : 0;
        for (int i = 0; i < kinds.Length; i++)
        {
            int slot = (start + i) % kinds.Length;
            if (kinds[slot] == SlotItemKind.Scrap)
                order.Add(slot);
        }
        return order;
    }
}
