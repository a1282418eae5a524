using ZalleZa.Core;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features;

// Reads the local player's state for the pure core. Null when there is no session or no local player.
internal static class LocalPlayerInput
{
    /// <summary>
    /// The held item's itemId must equal this for the jetpack check to count.
    /// </summary>
    private const int JetpackItemId = 13;

    public static bool TryGet(out PlayerControllerB player, out PlayerInputState state)
    {
        var manager = GameNetworkManager.Instance;
        player = manager != null ? manager.localPlayerController : null;

        if (player == null)
        {
            state = default;
            return false;
        }

        state = new PlayerInputState(
            canAct: CanAct(player),
            busy: IsBusy(player),
            twoHanded: player.twoHanded,
            timeSinceSwitch: player.timeSinceSwitchingSlots,
            currentSlot: player.currentItemSlot,
            slotCount: player.ItemSlots.Length);
        return true;
    }

    /// <summary>
    /// Owner, controlled and alive. On the server, only the host's own player object counts.
    /// </summary>
    private static bool CanAct(PlayerControllerB p)
        => p.IsOwner && p.isPlayerControlled && !p.isPlayerDead && (!p.IsServer || p.isHostPlayerObject);

    /// <summary>
    /// Any of these means the player is mid-action or in a menu, and the unload must not start or
    /// go on.
    /// </summary>
    private static bool IsBusy(PlayerControllerB p)
    {
        if (p.inTerminalMenu) return true;
        if (p.isTypingChat) return true;
        if (p.quickMenuManager != null && p.quickMenuManager.isMenuOpen) return true;
        if (p.inSpecialMenu) return true;
        if (p.isGrabbingObjectAnimation) return true;
        if (p.inSpecialInteractAnimation) return true;
        if (p.throwingObject) return true;
        if (p.activatingItem) return true;
        if (IsUsingJetpack(p)) return true;
        return false;
    }

    // The jetpack flips jetpackControls while it holds the local player off the ground, so
    // switching slots would interrupt it. A death or a cutscene does not flip them.
    private static bool IsUsingJetpack(PlayerControllerB p)
    {
        var held = p.currentlyHeldObjectServer;
        // Either flag can be set while the jetpack is active.
        if (!(p.jetpackControls || p.disablingJetpackControls)) return false;
        return held != null && held.itemProperties.itemId == JetpackItemId;
    }
}
