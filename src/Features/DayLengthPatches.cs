using System;
using ZalleZa.Core;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ZalleZa.Features;

/// <summary>
/// Stretches the day to the configured length in real minutes. The host slows its clock
/// down and returns to normal speed once the crew votes to leave early; clients follow the
/// host's measured clock rate and never run ahead of the next expected sync.
/// </summary>
[HarmonyPatch]
internal static class DayLengthPatches
{
    /// <summary>
    /// Set once a day's clock runs. The first update after currentDayTimeStarted turns false then
    /// calls EndDay exactly once.
    /// </summary>
    private static bool _dayRunning;
    private static bool _hostSpeedApplied;
    /// <summary>
    /// Host clock rate measured from syncs. It is null until the estimator yields a value and is
    /// cleared when the day ends.
    /// </summary>
    private static float? _measuredHostSpeed;
    /// <summary>
    /// True while this side has changed globalTimeSpeedMultiplier, so the multiplier is only put
    /// back to 1 when this code changed it.
    /// </summary>
    private static bool _speedChanged;

    private static readonly HostRateEstimator HostRate = new HostRateEstimator();

    /// <summary>
    /// After vanilla's update: the host applies its clock speed once per day, a client
    /// follows the measured host rate, and the state is reset once the day is over.
    /// </summary>
    [HarmonyPatch(typeof(TimeOfDay), "Update")]
    [HarmonyPostfix]
    private static void AfterUpdate(TimeOfDay __instance)
    {
        try
        {
            if (GameNetworkManager.Instance == null
                || GameNetworkManager.Instance.localPlayerController == null)
            {
                return;
            }

            if (!__instance.currentDayTimeStarted)
            {
                if (_dayRunning)
                {
                    EndDay(__instance);
                }

                return;
            }

            // The day has started but its clock is not running yet, so nothing is marked or
            // changed.
            if (!__instance.timeHasStarted)
            {
                return;
            }

            if (!_dayRunning)
            {
                _dayRunning = true;
                _hostSpeedApplied = false;
            }

            bool leavingEarly = DayLength.LeavingEarly(__instance.shipLeaveAutomaticallyTime);

            if (__instance.IsServer)
            {
                UpdateHost(__instance, leavingEarly);
            }
            else
            {
                UpdateClient(__instance, leavingEarly);
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao ajustar a duração do dia: {ex}"));
        }
    }

    /// <summary>
    /// Feeds each host time sync and its arrival time to the rate estimator on clients.
    /// </summary>
    [HarmonyPatch(typeof(TimeOfDay), "SyncTimeClientRpc")]
    [HarmonyPostfix]
    private static void AfterSyncTime(TimeOfDay __instance, float time)
    {
        try
        {
            // The host does not measure its own rate.
            if (__instance.IsServer)
            {
                return;
            }

            float? measured = HostRate.AddSync(time, Time.realtimeSinceStartup);
            if (measured.HasValue)
            {
                _measuredHostSpeed = measured.Value;
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError(FormattableString.Invariant(
                $"Falha ao acompanhar o relógio do anfitrião: {ex}"));
        }
    }

    private static void UpdateHost(TimeOfDay time, bool leavingEarly)
    {
        // The speed is computed once per day from the time left when the clock first runs. A
        // config change takes effect the next day.
        if (!_hostSpeedApplied)
        {
            _hostSpeedApplied = true;
            ApplyHostSpeed(time);
        }

        if (leavingEarly && _speedChanged)
        {
            time.globalTimeSpeedMultiplier = 1f;
            _speedChanged = false;
            Plugin.Log.LogInfo("Votação para sair mais cedo: o relógio volta à velocidade normal");
        }
    }

    private static void UpdateClient(TimeOfDay time, bool leavingEarly)
    {
        float speed = DayLength.ClientSpeed(_measuredHostSpeed, leavingEarly);
        if (speed != 1f || _speedChanged)
        {
            time.globalTimeSpeedMultiplier = speed;
            _speedChanged = speed != 1f;
        }

        float capped = DayLength.CapToNextSync(time.globalTime, HostRate.LastHostTime);
        if (capped < time.globalTime)
        {
            // Time pulled back is added to timeUntilDeadline. Example: globalTime 500 capped to
            // 480 sets globalTime to 480 and adds 20.
            time.timeUntilDeadline += time.globalTime - capped;
            time.globalTime = capped;
        }
    }

    private static void ApplyHostSpeed(TimeOfDay time)
    {
        float minutes = Plugin.Cfg.DayLengthMinutes.Value;
        float remaining = time.globalTimeAtEndOfDay - time.globalTime;

        // This negated test also catches NaN, so zero, negative or NaN leaves the normal speed.
        if (!(minutes > 0f))
        {
            if (_speedChanged)
            {
                time.globalTimeSpeedMultiplier = 1f;
                _speedChanged = false;
            }

            return;
        }

        float speed = DayLength.HostSpeed(remaining, minutes);
        time.globalTimeSpeedMultiplier = speed;
        _speedChanged = true;

        // Example: remaining 600 at speed 0.5 gives 600 / 0.5 / 60 = 20 real minutes.
        float realMinutes = remaining / speed / 60f;
        Plugin.Log.LogInfo(string.Format(
            "Duração do dia: {0:0.#} min (no jogo seriam {1:0.#} min); velocidade do relógio {2:0.###}",
            realMinutes, DayLength.GameMinutes(remaining), speed));
    }

    private static void EndDay(TimeOfDay time)
    {
        _dayRunning = false;
        _hostSpeedApplied = false;
        _measuredHostSpeed = null;
        HostRate.Reset();

        if (_speedChanged)
        {
            time.globalTimeSpeedMultiplier = 1f;
            _speedChanged = false;
        }
    }
}
