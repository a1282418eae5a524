using ZalleZa.Core;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ZalleZa.Features;

/// <summary>
/// Two health behaviours, both run on the local player's own instance: entering the ship
/// heals the player to full (also lifting the critically injured state), and lost health
/// regenerates gradually over time.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB), "Update")]
internal static class HealthPatches
{
    private const int MaxHealth = 100;

    /// <summary>
    /// Health at which the critically injured state is lifted.
    /// </summary>
    private const int VanillaFloor = 20;

    /// <summary>
    /// Clamp floors for the configured delay and regen rate.
    /// </summary>
    private const float MinDelaySeconds = 0f;

    /// <summary>
    /// Caps regen at 10 points per second.
    /// </summary>
    private const float MinSecondsPerPoint = 0.1f;

    private static readonly ShipEntryTracker Ship = new ShipEntryTracker();

    private static RegenTracker _regen;
    private static float _regenDelay;
    private static float _regenSecondsPerPoint;

    [HarmonyPostfix]
    private static void UpdatePostfix(PlayerControllerB __instance)
    {
        GameNetworkManager networkManager = GameNetworkManager.Instance;
        if (networkManager == null || __instance != networkManager.localPlayerController)
        {
            return;
        }

        if (__instance.isPlayerDead)
        {
            // Regen starts over after death. The ship tracker is still fed, with false as the
            // second argument.
            _regen?.Reset();
            Ship.Update(__instance.isInHangarShipRoom, false);
            return;
        }

        if (!__instance.isPlayerControlled)
        {
            return;
        }

        PluginConfig cfg = Plugin.Cfg;

        // The ship heal is independent of regen.
        if (Ship.Update(__instance.isInHangarShipRoom, true) && cfg.ShipHealEnabled.Value)
        {
            HealToFullInShip(__instance);
        }

        if (cfg.RegenEnabled.Value)
        {
            RegenerateGradually(__instance, cfg);
        }
        else
        {
            _regen?.Reset();
        }
    }

    private static void HealToFullInShip(PlayerControllerB player)
    {
        // When already full and not critical, nothing is done, so there is no UI update and no
        // log.
        if (player.health >= MaxHealth && !player.criticallyInjured)
        {
            return;
        }

        player.health = MaxHealth;
        if (player.criticallyInjured)
        {
            player.MakeCriticallyInjured(false);
        }

        HUDManager.Instance.UpdateHealthUI(MaxHealth, false);
        Plugin.Log.LogInfo("Cura na nave");
    }

    /// <summary>
    /// Adds the points the tracker reports for this frame and lifts the critically injured
    /// state once health reaches the floor.
    /// </summary>
    private static void RegenerateGradually(PlayerControllerB player, PluginConfig cfg)
    {
        // The tracker is fed Time.deltaTime each frame and returns whole points gained.
        int gained = EnsureRegenMatchesConfig(cfg).Tick(player.health, Time.deltaTime);

        if (gained <= 0)
        {
            return;
        }

        player.health += gained;
        HUDManager.Instance.UpdateHealthUI(player.health, false);
        // The critical state is lifted once health reaches 20, not on every point gained.
        if (player.health >= VanillaFloor && player.criticallyInjured)
        {
            player.MakeCriticallyInjured(false);
        }
    }

    /// <summary>
    /// Rebuilds the tracker whenever the clamped delay or rate differs from the values it
    /// was built with.
    /// </summary>
    private static RegenTracker EnsureRegenMatchesConfig(PluginConfig cfg)
    {
        float delay = Mathf.Max(cfg.RegenDelaySeconds.Value, MinDelaySeconds);
        // Example: a configured 0.02 becomes 0.1 seconds per point.
        float secondsPerPoint = Mathf.Max(cfg.RegenSecondsPerPoint.Value, MinSecondsPerPoint);

        // Exact float comparison. Any change rebuilds the tracker and drops its progress.
        if (_regen == null || delay != _regenDelay || secondsPerPoint != _regenSecondsPerPoint)
        {
            _regenDelay = delay;
            _regenSecondsPerPoint = secondsPerPoint;
            _regen = new RegenTracker(delay, secondsPerPoint, MaxHealth, VanillaFloor);
        }

        return _regen;
    }
}
