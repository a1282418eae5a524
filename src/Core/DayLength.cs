using System;
using System.Collections.Generic;

namespace ZalleZa.Core;

public static class DayLength
{
    public const float MinSpeed = 0.05f;

    public const float MaxSpeed = 20f;

    /// <summary>
    /// Host game-time gap after which the next sync is expected; CapToNextSync keeps the client
    /// from running further ahead than this.
    /// </summary>
    public const float SyncStep = 10f;

    private const float AutomaticLeaveTime = 0.998f;

    // Host: the remaining game time divided by the real seconds the day should last.
    public static float HostSpeed(float remainingGameSeconds, float minutes)
    {
        // The negated comparisons also catch NaN; zero, negative or NaN input gives the normal
        // rate 1.
        if (!(minutes > 0f) || !(remainingGameSeconds > 0f))
            return 1f;
        // Example: 900 game seconds over 10 minutes gives 900 / 600 = 1.5. Results stay between
        // 0.05 and 20.
        return Clamp(remainingGameSeconds / (minutes * 60f));
    }

    // Whether the host left before the ship's own automatic leave.
    public static bool LeavingEarly(float shipLeaveAutomaticallyTime) =>
        shipLeaveAutomaticallyTime < 0.9979f;

    // Client: full rate while the host leaves early, otherwise the host's measured rate.
    public static float ClientSpeed(float? measuredHostSpeed, bool leavingEarly) =>
        leavingEarly ? 1f : measuredHostSpeed ?? 1f;

    // Client: the global time, capped at the point the next host sync is due.
    public static float CapToNextSync(float clientGlobalTime, float? lastHostTime) =>
        lastHostTime is { } lastHost ? Math.Min(clientGlobalTime, lastHost + SyncStep) : clientGlobalTime;

    /// <summary>
    /// Negative remaining time counts as zero.
    /// </summary>
    public static float GameMinutes(float remainingGameSeconds) =>
        Math.Max(0f, remainingGameSeconds) / 60f;

    internal static float Clamp(float speed) => Math.Min(MaxSpeed, Math.Max(MinSpeed, speed));
}

// Measures the host's rate from the real time between its syncs.
public sealed class HostRateEstimator
{
    // Shorter spans are too noisy to give a rate.
    public const float MinSampleSeconds = 5f;

    private bool _hasFirst;
    private float _firstHostTime;
    private float _firstRealTime;
    private float _lastHostTime;

    // Null until a first sync has been seen.
    public float? LastHostTime => _hasFirst ? _lastHostTime : (float?)null;

    // A new round: the next sync re-seeds.
    public void Reset() => _hasFirst = false;

    // Returns the rate since the first sample, or null while there is not enough span yet.
    // A host time that went backwards starts over.
    public float? AddSync(float hostGlobalTime, float realTime)
    {
        // The first sync only seeds; no rate can come from a single point.
        if (!_hasFirst || hostGlobalTime < _lastHostTime)
        {
            _hasFirst = true;
            _firstHostTime = hostGlobalTime;
            _firstRealTime = realTime;
            _lastHostTime = hostGlobalTime;
            return null;
        }

        // Updated even when no rate is returned yet, so LastHostTime keeps advancing.
        _lastHostTime = hostGlobalTime;
        float elapsed = realTime - _firstRealTime;
        if (elapsed < MinSampleSeconds)
            return null;
        // Rate over the whole span since seeding, not the last gap. Example: 30 host seconds over
        // 20 real seconds gives 1.5.
        return DayLength.Clamp((hostGlobalTime - _firstHostTime) / elapsed);
    }
}

// Tracks player life states between updates and reports who just died.
public sealed class DeathWatcher
{
    private readonly Dictionary<int, bool> _aliveLastTime = new();

    public IReadOnlyList<int> Update(
        IReadOnlyList<PlayerLife> players)
    {
        var died = new List<int>();
        for (int i = 0; i < players.Count; i++)
        {
            var p = players[i];
            // Reported only on a change from alive to dead; a player first seen already dead is
            // never reported.
            if (p.Controlled && p.Dead && _aliveLastTime.TryGetValue(p.Id, out var wasAlive) && wasAlive)
                died.Add(p.Id);
            // Not controlled counts as not alive, so a player who loses control and then dies is
            // not reported.
            _aliveLastTime[p.Id] = p.Controlled && !p.Dead;
        }
        return died;
    }

    public void Reset() => _aliveLastTime.Clear();
}

public readonly struct PlayerLife
{
    public PlayerLife(int id, bool controlled, bool dead)
    {
        Id = id;
        Controlled = controlled;
        Dead = dead;
    }

    public int Id { get; }
    public bool Controlled { get; }
    public bool Dead { get; }
}
