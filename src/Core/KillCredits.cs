using System.Collections.Generic;

namespace ZalleZa.Core;

// Remains get named by whoever last hit the monster.
public sealed class KillCredits
{
    private readonly Dictionary<int, string> _lastHitBy = new();

    // A hit that arrives this soon after the death may still take the credit, once.
    public const float LateHitWindowSeconds = 0.15f;

    private readonly Dictionary<int, float> _diedAt = new();
    private readonly HashSet<int> _lateHitTaken = new();

    /// <summary>
    /// A late hit counts only on a machine that does not own the enemy, and only from the owner's
    /// client.
    /// </summary>
    public static bool IsLateHitAllowed(bool thisMachineOwnsEnemy, ulong hitterClientId, ulong enemyOwnerClientId) =>
        !thisMachineOwnsEnemy && hitterClientId == enemyOwnerClientId;

    public void RecordHit(int enemyInstanceId, string playerName)
    {
        _lastHitBy[enemyInstanceId] = playerName;
    }

    // Hits on a living enemy always count; after its death only one allowed late hit
    // inside the window does.
    public void RecordHit(int enemyInstanceId, string playerName, bool enemyDead, bool lateHitAllowed, float time)
    {
        if (!enemyDead)
        {
            RecordHit(enemyInstanceId, playerName);
            return;
        }
        if (!lateHitAllowed)
            return;
        // Without a recorded death time there is no late credit. The window is inclusive, and Add
        // fails on a second late hit.
        if (_diedAt.TryGetValue(enemyInstanceId, out var diedAt)
            && time - diedAt <= LateHitWindowSeconds
            && _lateHitTaken.Add(enemyInstanceId))
        {
            _lastHitBy[enemyInstanceId] = playerName;
        }
    }

    /// <summary>
    /// A new death resets the one-late-hit allowance for this id.
    /// </summary>
    public void MarkDead(int enemyInstanceId, float time)
    {
        _diedAt[enemyInstanceId] = time;
        _lateHitTaken.Remove(enemyInstanceId);
    }

    /// <summary>
    /// Null when nobody has hit the enemy.
    /// </summary>
    public string KillerOf(int enemyInstanceId) =>
        _lastHitBy.TryGetValue(enemyInstanceId, out var name) ? name : null;

    public void Clear()
    {
        _lastHitBy.Clear();
        _diedAt.Clear();
        _lateHitTaken.Clear();
    }
}
