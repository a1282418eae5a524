using ZalleZa.Core;
using System;
using UnityEngine.InputSystem;

namespace ZalleZa.Features;

/// <summary>
/// Entry point for the drop-all key.
/// </summary>
internal static class ScrapKey
{
    public static void Bind(HotFixesInputs inputs)
        => inputs.DropAll.performed += OnPressed;

    private static void OnPressed(InputAction.CallbackContext context)
    {
        try
        {
            if (!context.performed) return;
            if (!Plugin.Cfg.DropScrapEnabled.Value) return;

            // A second press while one is running does nothing instead of doubling it.
            if (InventoryUnloader.IsRunning) return;
            // Without a local player there is nothing to unload.
            if (!LocalPlayerInput.TryGet(out var player, out var state)) return;
            if (!InputGate.CanUnloadScrap(state, InventoryUnloader.InBuildMode())) return;

            // Only uses what the counter can take at that moment and leaves the rest.
            if (Plugin.Cfg.SellAllAtCounterEnabled.Value
                && InventoryUnloader.HasScrapToUnload(player)
                && InventoryUnloader.TryGetCounterInReach(player, out _))
                InventoryUnloader.Start(player, UnloadMode.PlaceOnCounter);
            else
                InventoryUnloader.Start(player, UnloadMode.DropOnFloor);
        }
        catch (Exception e)
        {
            // Caught so an error never escapes into the Input System callback.
            Plugin.Log.LogError($"Falha ao largar a sucata: {e}");
        }
    }
}
