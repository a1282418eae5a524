/*
 * Binds the four slot hotkey actions to zero-based item slots 0 to 3 and hands each press to
 * SlotSwitcher.Request while the feature is enabled.
 */
using UnityEngine.InputSystem;

namespace ZalleZa.Features;

internal static class SlotHotkeys
{
    public static void Bind(HotFixesInputs inputs)
    {
        inputs.Slot1.performed += context => OnSlotPressed(context, 0);
        inputs.Slot2.performed += context => OnSlotPressed(context, 1);
        inputs.Slot3.performed += context => OnSlotPressed(context, 2);
        inputs.Slot4.performed += context => OnSlotPressed(context, 3);
    }

    private static void OnSlotPressed(InputAction.CallbackContext context, int slot)
    {
        // Other callback phases and a disabled setting request nothing.
        if (!context.performed || !Plugin.Cfg.SlotHotkeysEnabled.Value) return;

        SlotSwitcher.Request(slot);
    }
}
