/*
 * Unloads the local player's scrap one slot at a time, either dropping it on the floor or placing
 * it on the deposit counter, as a coroutine run on the player. Start classifies the slots, gets
 * the order from ScrapSelection, claims a shared sequence id and starts Run wrapped in Guarded.
 * Guarded refreshes a heartbeat before every step and releases the id when it ends. Each step
 * switches to a slot, waits for the switch to settle, re-checks the player and the counter, then
 * acts and waits for the hand to empty. Afterwards the slot held at the start is restored when
 * that is still allowed.
 */
using ZalleZa.Core;
using GameNetcodeStuff;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features;

internal static class InventoryUnloader
{
    /// <summary>
    /// RestoreSlot accepts this value as a saved slot even though it lies outside the ItemSlots
    /// index range.
    /// </summary>
    private const int UtilitySlot = 50;
    /// <summary>
    /// Once ObjectsOnCounter reaches this count, CounterStillAccepts refuses further items.
    /// </summary>
    private const int CounterObjectLimit = 150;
    private const float SettleAfterSwitchSeconds = 0.15f;
    private const float PauseBetweenItemsSeconds = 0.15f;
    private const float StepTimeoutSeconds = 1f;
    /// <summary>
    /// IsRunning treats a run whose heartbeat is older than this as finished, so a run that stopped
    /// advancing without releasing its id cannot block new presses forever; the step timeouts and
    /// pauses above stay well below it.
    /// </summary>
    private const float StaleAfterSeconds = 3f;

    /// <summary>
    /// Pre-incremented in Start, so the first id is 1, and 0 in _runningId means no run.
    /// </summary>
    private static int _lastSequenceId;
    private static int _runningId;
    private static PlayerControllerB _runningOn;
    private static float _heartbeat;

    /// <summary>
    /// Cached result of FindCounter; _counterScenesKey records the loaded-scene set it was found
    /// under.
    /// </summary>
    private static DepositItemsDesk _counter;
    private static bool _counterSearched;
    private static int _counterScenesKey;

    /// <summary>
    /// All three must hold: an id is claimed, the player object still exists by Unity's null check,
    /// and Guarded touched the heartbeat within the last three seconds.
    /// </summary>
    public static bool IsRunning => _runningId != 0
        && _runningOn != null
        && Time.time - _heartbeat < StaleAfterSeconds;

    public static void Start(PlayerControllerB player, UnloadMode mode)
    {
        if (IsRunning || player == null || !player.isActiveAndEnabled) return;

        // Saved before any switch so RestoreSlot can return the player to it and UnloadOrder can
        // plan around it.
        int savedSlot = player.currentItemSlot;
        var order = ScrapSelection.UnloadOrder(ClassifySlots(player), savedSlot);
        if (order.Count == 0) return;

        DepositItemsDesk counter = null;
        if (mode == UnloadMode.PlaceOnCounter && !TryGetCounterInReach(player, out counter))
            return;

        // The run is claimed before the coroutine starts; Guarded compares against this id on each
        // step.
        int id = ++_lastSequenceId;
        _runningId = id;
        _runningOn = player;
        _heartbeat = Time.time;

        // If StartCoroutine throws, the claim is released so IsRunning does not report a run that
        // never began.
        try
        {
            player.StartCoroutine(Guarded(id, Run(player, mode, counter, order, savedSlot)));
        }
        catch
        {
            Release(id);
            throw;
        }
    }

    public static bool HasScrapToUnload(PlayerControllerB player)
        => ScrapSelection.SlotsToUnload(ClassifySlots(player)).Count > 0;

    public static bool TryGetCounterInReach(PlayerControllerB player, [NotNullWhen(true)] out DepositItemsDesk desk)
    {
        desk = FindCounter();
        return desk != null && InReach(desk, player);
    }

    public static bool InBuildMode()
    {
        var manager = ShipBuildModeManager.Instance;
        return manager != null && manager.InBuildMode;
    }

    /// <summary>
    /// C# forbids yield return inside a try that has a catch, so each MoveNext runs in the inner
    /// try and the yield sits outside it; an exception from Run is logged and ends the loop instead
    /// of escaping into Unity.
    /// </summary>
    private static IEnumerator Guarded(int id, IEnumerator steps)
    {
        try
        {
            while (true)
            {
                object next;
                try
                {
                    // A newer sequence (a fresh press after this one was released) owns the run.
                    if (_runningId != id) break;
                    // Refreshed before every resume of Run, including after each WaitForSeconds or
                    // null yield, which keeps IsRunning true for a live run.
                    _heartbeat = Time.time;
                    if (!steps.MoveNext()) break;
                    next = steps.Current;
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogError($"Falha ao tirar a sucata dos slots; a sequência parou: {e}");
                    break;
                }

                yield return next;
            }
        }
        finally
        {
            // Runs when the steps finish, when the loop breaks, or when the iterator is disposed;
            // Release ignores ids that are no longer current.
            Release(id);
        }
    }

    /// <summary>
    /// A failed check logs its reason through Stopped and breaks, but the saved slot is still
    /// restored afterwards unless a drop was left unconfirmed.
    /// </summary>
    private static IEnumerator Run(
        PlayerControllerB player,
        UnloadMode mode,
        DepositItemsDesk desk,
        IReadOnlyList<int> order,
        int savedSlot)
    {
        bool canRestoreSlot = true;

        foreach (int slot in order)
        {
            if (!CanStartStep(player, mode, desk, out string moveBlock))
            {
                Stopped(moveBlock);
                break;
            }

            // Already holding this slot: don't resend a switch the game would queue or drop.
            if (player.currentItemSlot != slot)
            {
                // A two-handed item in hand ends the run instead of switching away from it.
                if (player.twoHanded)
                {
                    Stopped("item de duas mãos na mão");
                    break;
                }

                SlotSwitcher.SwitchNow(player, slot);
            }

            // The wait ends when the switch settles, after one second, or once the player stops
            // being the live local player; CanActNow then re-checks settling, so a timeout ends
            // the run.
            float deadline = Time.time + StepTimeoutSeconds;
            while (!SettledAfterSwitch(player) && Time.time < deadline && IsLocalPlayer(player))
                yield return null;

            // The counter call needs to know which slot was just chosen.
            if (mode == UnloadMode.PlaceOnCounter)
                yield return new WaitForEndOfFrame();

            if (!CanActNow(player, mode, desk, out string actBlock))
            {
                Stopped(actBlock);
                break;
            }

            // A slot whose held item is not scrap from that slot, such as an empty slot, a tool,
            // or a switch that did not land, is skipped with only the pause below.
            if (HoldsScrapFrom(player, slot))
            {
                if (mode == UnloadMode.PlaceOnCounter)
                    desk.PlaceItemOnCounter(player);
                else
                    player.DiscardHeldObject();

                // Waits up to one second for throwingObject, which IsBusy counts as busy, to clear
                // before the next switch.
                deadline = Time.time + StepTimeoutSeconds;
                while (player.throwingObject && Time.time < deadline && IsLocalPlayer(player))
                    yield return null;

                if (player.throwingObject)
                {
                    // Never switch again when the game has not confirmed the last item left the hand.
                    canRestoreSlot = false;
                    Plugin.Log.LogWarning("O jogo não confirmou a tempo que o item foi largado; a sequência parou.");
                    break;
                }
            }

            // A fixed 0.15-second gap between slots, also taken after a skipped slot.
            yield return new WaitForSeconds(PauseBetweenItemsSeconds);
        }

        if (canRestoreSlot)
            RestoreSlot(player, savedSlot);
    }

    /// <summary>
    /// Per-slot check before switching: still the same local player, InputGate allows unloading,
    /// and the counter still accepts.
    /// </summary>
    private static bool CanStartStep(PlayerControllerB player, UnloadMode mode, DepositItemsDesk desk, out string reason)
    {
        if (!LocalPlayerInput.TryGet(out var p, out var state) || p != player)
        {
            reason = "o jogador não é mais o jogador local";
            return false;
        }

        if (!InputGate.CanUnloadScrap(state, InBuildMode()))
        {
            reason = "o jogador está ocupado ou não pode agir";
            return false;
        }

        return CounterStillAccepts(player, mode, desk, out reason);
    }

    /// <summary>
    /// Runs after the switch and is stricter than CanStartStep, because it also requires
    /// SettledAfterSwitch and reads CanAct, Busy and build mode straight from the state.
    /// </summary>
    private static bool CanActNow(PlayerControllerB player, UnloadMode mode, DepositItemsDesk desk, out string reason)
    {
        if (!LocalPlayerInput.TryGet(out var p, out var state) || p != player)
        {
            reason = "o jogador não é mais o jogador local";
            return false;
        }

        if (!state.CanAct || state.Busy || InBuildMode() || !SettledAfterSwitch(player))
        {
            reason = "o jogador está ocupado ou não pode agir";
            return false;
        }

        return CounterStillAccepts(player, mode, desk, out reason);
    }

    private static bool CounterStillAccepts(PlayerControllerB player, UnloadMode mode, DepositItemsDesk desk, out string reason)
    {
        // Floor mode has nothing to check, so it passes with an empty reason.
        reason = "";
        if (mode != UnloadMode.PlaceOnCounter) return true;

        // OrderMoreItems flushes the pending batch as soon as this returns, so re-check it
        // against the live state before every single item instead of trusting one check taken
        // at click time.
        if (desk == null || !InReach(desk, player))
        {
            reason = "o balcão saiu do alcance";
            return false;
        }

        if (desk.inGrabbingObjectsAnimation || ObjectsOnCounter(desk) >= CounterObjectLimit)
        {
            reason = "o balcão não está aceitando itens agora";
            return false;
        }

        return true;
    }

    private static void RestoreSlot(PlayerControllerB player, int savedSlot)
    {
        if (player.currentItemSlot == savedSlot) return;
        // Out-of-range saved slots are ignored: with four slots, 0 to 3 or UtilitySlot are
        // restored, while -1 or 4 return without switching.
        if (savedSlot != UtilitySlot && (savedSlot < 0 || savedSlot >= player.ItemSlots.Length)) return;

        // Switch back only while it is still ours: dying or opening a menu keeps its own slot.
        if (!LocalPlayerInput.TryGet(out var p, out var state)
            || p != player
            || !state.CanAct || state.Busy || state.TwoHanded || InBuildMode())
            return;

        SlotSwitcher.SwitchNow(player, savedSlot);
    }

    /// <summary>
    /// Settled means no grab animation and at least 0.15 seconds since the last slot switch.
    /// </summary>
    private static bool SettledAfterSwitch(PlayerControllerB player)
        => !player.isGrabbingObjectAnimation && player.timeSinceSwitchingSlots >= SettleAfterSwitchSeconds;

    private static bool IsLocalPlayer(PlayerControllerB player)
    {
        var manager = GameNetworkManager.Instance;
        return player != null && manager != null && manager.localPlayerController == player && !player.isPlayerDead;
    }

    private static bool HoldsScrapFrom(PlayerControllerB player, int slot)
    {
        // The held object must be the very object stored in that slot, so a switch that landed
        // elsewhere cannot discard the wrong item.
        if (slot < 0 || slot >= player.ItemSlots.Length || player.currentItemSlot != slot || !player.isHoldingObject)
            return false;

        var item = player.currentlyHeldObjectServer;
        return item != null && player.ItemSlots[slot] == item && Classify(item) == SlotItemKind.Scrap;
    }

    private static SlotItemKind[] ClassifySlots(PlayerControllerB player)
    {
        var slots = player.ItemSlots;
        var kinds = new SlotItemKind[slots.Length];
        for (int i = 0; i < slots.Length; i++) kinds[i] = Classify(slots[i]);
        return kinds;
    }

    private static SlotItemKind Classify(GrabbableObject item)
    {
        // Items without itemProperties fall through to Tool below and are kept.
        if (item == null) return SlotItemKind.Empty;

        // Weapons and flashlights are not scrap: never drop those.
        return item.itemProperties != null && item.itemProperties.isScrap ? SlotItemKind.Scrap : SlotItemKind.Tool;
    }

    private static DepositItemsDesk FindCounter()
    {
        int key = LoadedScenesKey();
        // A destroyed Unity object still holds a reference but compares equal to null through
        // Unity's overloaded ==, which is what this pair of checks detects.
        bool lost = !ReferenceEquals(_counter, null) && _counter == null; // destroyed: a null that is not assigned
        // Searches again on first use, when the set of loaded scenes changes, or after the cached
        // desk was destroyed; a failed search stays null until one of those happens.
        if (!_counterSearched || key != _counterScenesKey || lost)
        {
            _counter = Object.FindObjectOfType<DepositItemsDesk>();
            _counterScenesKey = key;
            _counterSearched = true;
        }

        // Turns a destroyed object into a real null so callers' null checks and NotNullWhen hold.
        return _counter == null ? null : _counter;
    }

    private static int LoadedScenesKey()
    {
        unchecked
        {
            // Order-dependent hash of scene handles with wrapping overflow; for handles 1 then 2
            // it gives (17*31+1)*31+2 = 16370.
            int key = 17;
            for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
                key = key * 31 + UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).handle;
            return key;
        }
    }

    /// <summary>
    /// Reach means the item holder's position lies inside the trigger collider's axis-aligned
    /// bounds; a missing collider or holder counts as out of reach.
    /// </summary>
    private static bool InReach(DepositItemsDesk desk, PlayerControllerB player)
        => desk.triggerCollider != null
        && player.localItemHolder != null
        && desk.triggerCollider.bounds.Contains(player.localItemHolder.position);

    private static int ObjectsOnCounter(DepositItemsDesk desk)
    {
        // A missing container counts as int.MaxValue objects, so the counter is treated as full.
        if (desk.deskObjectsContainer == null) return int.MaxValue;
        return desk.deskObjectsContainer.GetComponentsInChildren<GrabbableObject>().Length;
    }

    private static void Stopped(string reason)
        => Plugin.Log.LogInfo($"Tirar a sucata dos slots parou no meio: {reason}.");

    private static void Release(int id)
    {
        // Only the run holding the current id can clear it, so a late finally from an older run
        // leaves a newer one untouched.
        if (_runningId == id)
        {
            _runningId = 0;
            _runningOn = null;
        }
    }
}
