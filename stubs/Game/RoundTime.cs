// Stand-in for the game's TimeOfDay (Lethal Company): the day's clock, its sync to clients and the vote to leave early; only what the plug-in calls.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public partial class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance;

    /// <summary>Game seconds per hour and hours per day: the day lasts lengthOfHours * numberOfHours game seconds.</summary>
    public float lengthOfHours = 60f;
    public int numberOfHours = 13;
    public float totalTime;
    public float globalTime, globalTimeAtEndOfDay, globalTimeSpeedMultiplier = 1f;
    public float currentDayTime, normalizedTimeOfDay, timeUntilDeadline;
    public bool currentDayTimeStarted, timeHasStarted;
    /// <summary>The fraction of the day at which the ship leaves by itself.</summary>
    public float shipLeaveAutomaticallyTime = 0.998f;
    public int votesForShipToLeaveEarly;
    /// <summary>Game seconds between the host's clock syncs.</summary>
    public float syncInterval = 10f;
    private float _globalTimeAtStartOfDay, _lastSyncedTime;

    private void Awake()
    {
        Instance = this;
        totalTime = lengthOfHours * numberOfHours;
        // The quota's deadline: three days away.
        timeUntilDeadline = totalTime * 3;
    }

    /// <summary>The ship has landed: the day's clock runs from 0.</summary>
    public void StartDay()
    {
        totalTime = lengthOfHours * numberOfHours;
        _globalTimeAtStartOfDay = _lastSyncedTime = globalTime;
        globalTimeAtEndOfDay = globalTime + totalTime;
        currentDayTime = normalizedTimeOfDay = 0f;
        shipLeaveAutomaticallyTime = 0.998f;
        votesForShipToLeaveEarly = 0;
        currentDayTimeStarted = timeHasStarted = true;
    }

    /// <summary>The ship has left: the clock stops until the next landing.</summary>
    public void StopDay() => currentDayTimeStarted = timeHasStarted = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!currentDayTimeStarted || !timeHasStarted) return;
        var round = StartOfRound.Instance;
        if (round != null && !round.shipHasLanded) return;
        float step = Time.deltaTime * globalTimeSpeedMultiplier;
        globalTime += step;
        timeUntilDeadline -= step;
        currentDayTime = Mathf.Clamp(globalTime - _globalTimeAtStartOfDay, 0f, totalTime);
        normalizedTimeOfDay = totalTime > 0f ? currentDayTime / totalTime : 0f;
        if (!IsServer) return;
        if (globalTime - _lastSyncedTime >= syncInterval)
        {
            _lastSyncedTime = globalTime;
            SyncTimeClientRpc(globalTime, (int)timeUntilDeadline);
        }
        if (normalizedTimeOfDay >= shipLeaveAutomaticallyTime && round != null && !round.shipIsLeaving)
            round.ShipLeave();
    }

    /// <summary>The host's clock reaches the clients, which take its time.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncTimeClientRpc(float time, int deadline)
    {
        if (IsServer) return;
        globalTime = time;
        timeUntilDeadline = deadline;
        currentDayTime = Mathf.Clamp(globalTime - _globalTimeAtStartOfDay, 0f, totalTime);
        normalizedTimeOfDay = totalTime > 0f ? currentDayTime / totalTime : 0f;
    }

    /// <summary>A dead player's vote to leave early; the host moves the leave time once enough have voted.</summary>
    public void VoteShipToLeaveEarly() => SetShipLeaveEarlyServerRpc();

    public void SetShipLeaveEarlyServerRpc()
    {
        if (!IsServer) return;
        votesForShipToLeaveEarly++;
        var round = StartOfRound.Instance;
        int needed = round != null ? Mathf.Max(1, round.allPlayerScripts.Length - 1) : 1;
        if (votesForShipToLeaveEarly >= needed)
            SetShipLeaveEarlyClientRpc(normalizedTimeOfDay + 0.1f, votesForShipToLeaveEarly);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShipLeaveEarlyClientRpc(float timeToLeaveEarly, int votes)
    {
        shipLeaveAutomaticallyTime = timeToLeaveEarly;
        votesForShipToLeaveEarly = votes;
    }
}
