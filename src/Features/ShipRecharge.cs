using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZalleZa.Features;

// Models on the floor don't get their batteries recharged, except when we do it.
// The update is done by the hosting player: the vanilla code undoes the values of clients on its
// own, and this makes the recharge happen even for someone without the mod.
// To recharge on screen, the server updates the values of the item itself, so they are applied everywhere
// (no one else can change them), and syncs with a packet.
[HarmonyPatch(typeof(PlayerControllerB), "Update")]
internal static class ShipRecharge
{
    /// <summary>
    /// Per-item sync bookkeeping, keyed by the item's instance id.
    /// </summary>
    private sealed class Entry
    {
        public float LastSyncAt;
        public float LastSeenAt;
        public int LastSent = -1;
        public float Charge;
    }

    private static readonly Dictionary<int, Entry> Entries = new();
    /// <summary>
    /// Reused, because the dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private static readonly List<int> ToRemove = new();

    private static float _lastFloorScan;
    private static float _lastPrune;
    private const float FloorScanInterval = 1f;
    private const float PruneInterval = 10f;
    private const float StaleAfterSeconds = 5f;

    [HarmonyPostfix]
    static void UpdatePostfix(PlayerControllerB __instance)
    {
        try
        {
            var manager = GameNetworkManager.Instance;
            // This postfix runs for every player controller. Only the local one goes on, so the
            // work happens once per frame on each machine.
            if (manager == null || __instance != manager.localPlayerController) return;

            var config = Plugin.Cfg;
            if (!config.ShipRechargeEnabled.Value) return;

            float secondsToFull = config.ShipRechargeSecondsToFull.Value;
            float now = Time.time;

            // The owner runs this code, so they update the values themselves (SetValues on
            // empty is ignored by the game on clients).
            if (!__instance.isPlayerDead && __instance.isPlayerControlled && __instance.isInHangarShipRoom)
            {
                float dt = Time.deltaTime;
                foreach (var item in __instance.ItemSlots) RechargeCarried(item, dt, secondsToFull, now);
                // The utility slot is recharged like the regular slots.
                RechargeCarried(__instance.ItemOnlySlot, dt, secondsToFull, now);
            }

            var netManager = Unity.Netcode.NetworkManager.Singleton;
            // Only the server touches floor items, once per second.
            if (netManager != null && netManager.IsServer && now - _lastFloorScan >= FloorScanInterval)
            {
                float elapsed = now - _lastFloorScan;
                _lastFloorScan = now;
                // The first scan sees the whole time since start, so the step is capped at 5 s. At
                // Time.time 120 it adds 5 s, not 120.
                RechargeFloorItems(Math.Min(elapsed, FloorScanInterval * 5f), secondsToFull, now);
            }

            if (now - _lastPrune >= PruneInterval)
            {
                _lastPrune = now;
                Prune(now);
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Falha na recarga de baterias: {e}");
        }
    }

    private static void RechargeCarried(GrabbableObject item, float dt, float secondsToFull, float now)
    {
        if (item == null || !CanRecharge(item)) return;
        // Only the item's owner sends the sync.
        Step(item, dt, secondsToFull, now, item.IsOwner, isServerRpc: true);
    }

    private static void RechargeFloorItems(float dt, float secondsToFull, float now)
    {
        foreach (var item in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
        {
            // Held items are left to their holder's own carried recharge.
            if (item == null || item.isHeld || !item.isInShipRoom || !CanRecharge(item)) continue;
            // Grabbing the item again takes whatever the owner sent for it before the grab.
            Step(item, dt, secondsToFull, now, canSend: true, isServerRpc: false);
        }
    }

    private static bool CanRecharge(GrabbableObject item)
    {
        var props = item.itemProperties;
        var battery = item.insertedBattery;
        // Stops at full charge and while the item is in use.
        return props != null && props.requiresBattery && battery != null && battery.charge < 1f && !item.isBeingUsed;
    }

    private static void Step(GrabbableObject item, float dt, float secondsToFull, float now, bool canSend, bool isServerRpc)
    {
        int id = item.GetInstanceID();
        if (!Entries.TryGetValue(id, out var entry))
        {
            // If the first sync in a row exceeds the limit, it'll go out in the very next frame.
            entry = new Entry { LastSyncAt = now - SyncThrottle.IntervalSeconds };
            Entries[id] = entry;
        }
        entry.LastSeenAt = now;

        var battery = item.insertedBattery;
        // The sync sets the charge back to the whole percent it carried, here too, so the progress
        // past that percent is kept in the entry. Any other charge was changed by the game.
        float from = battery.charge == entry.LastSent / 100f ? entry.Charge : battery.charge;
        float charge = BatteryRecharge.Next(from, dt, secondsToFull);
        battery.charge = entry.Charge = charge;
        // Any charge above zero clears the empty flag.
        if (charge > 0f) battery.empty = false;

        bool full = charge >= 1f;

        // Not our synchronization turn: the value stays in the item and goes within the limit.
        if (canSend && SyncThrottle.ShouldSync(now, entry.LastSyncAt, full))
        {
            entry.LastSyncAt = now;
            // Sent as a whole percent. A charge of 0.456 goes out as 46, always kept within 0 to
            // 100.
            int charge100 = Mathf.Clamp(Mathf.RoundToInt(charge * 100f), 0, 100);
            entry.LastSent = charge100;
            if (isServerRpc) item.SyncBatteryServerRpc(charge100);
            else item.SyncBatteryClientRpc(charge100);
        }

        // A full item drops its entry. If it drains later, it starts fresh with an immediate first
        // sync.
        if (full) Entries.Remove(id);
    }

    /// <summary>
    /// Every 10 s, entries unseen for over 5 s are removed, such as items that left the ship or
    /// were destroyed.
    /// </summary>
    private static void Prune(float now)
    {
        ToRemove.Clear();
        foreach (var kvp in Entries)
        {
            if (now - kvp.Value.LastSeenAt > StaleAfterSeconds) ToRemove.Add(kvp.Key);
        }
        foreach (var key in ToRemove) Entries.Remove(key);
    }
}
