namespace ZalleZa.Core;

// The key label over a slot, in the style of the game's "[TAB]" over the utility slot.
public static class SlotKeyLabel
{
    private const int HotkeySlots = 4;

    // display is the bound key's display string: null or blank when unknown (the slot's own number
    // shows), "-" when the key is unbound.
    public static string Format(string display, int slot)
    {
        if (display == "-")
            return "-";
        return "[" + (string.IsNullOrWhiteSpace(display) ? (slot + 1).ToString() : display.Trim()) + "]";
    }

    // Shown only for the four hotkey slots, with both options on and not on a controller.
    public static bool IsVisible(int slot, bool showNumbers, bool hotkeysEnabled, bool usingController) =>
        slot >= 0 && slot < HotkeySlots && showNumbers && hotkeysEnabled && !usingController;
}
