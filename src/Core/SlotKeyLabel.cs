namespace ZalleZa.Core;

// The key label over a slot, in the style of the game's "[TAB]" over the utility slot.
public static class SlotKeyLabel
{
    // display is the bound key's display string: null or blank when unknown (the slot's own number
    // shows), "-" when the key is unbound.
    public static string Format(string display, int slot)
    {
        if (display == "-")
            return "-";
        return "[" + (string.IsNullOrWhiteSpace(display) ? (slot + 1).ToString() : display.Trim()) + "]";
    }

    // Shown with both options on and not on a controller. The caller only asks for the four hotkey
    // slots (it hides the labels past them itself), so the slot needs no check here.
    public static bool IsVisible(int slot, bool showNumbers, bool hotkeysEnabled, bool usingController) =>
        showNumbers && hotkeysEnabled && !usingController;
}
