namespace ZalleZa.Core;

// Owns the rule for when a quick slot switch may happen at all.
public readonly struct PlayerInputState
{
    public PlayerInputState(int currentSlot, int slotCount, bool canAct, bool busy, bool twoHanded, float timeSinceSwitch)
    {
        CurrentSlot = currentSlot;
        SlotCount = slotCount;
        CanAct = canAct;
        Busy = busy;
        TwoHanded = twoHanded;
        TimeSinceSwitch = timeSinceSwitch;
    }

    public int CurrentSlot { get; }
    public int SlotCount { get; }
    public bool CanAct { get; }
    public bool Busy { get; }
    public bool TwoHanded { get; }
    public float TimeSinceSwitch { get; }
}

public enum SwitchDecision
{
    Ignore,
    Wait,
    Switch,
}

public static class InputGate
{
    public const float DefaultSwitchCooldown = 0.1f;

    // How long after a slot switch scrap may be dropped.
    public const float DropCooldown = 0.2f;

    // Decides what a keyboard switch should do given the player's state and the time since
    // the last switch. No switch while busy or carrying a two-handed item.
    public static SwitchDecision DecideSwitch(in PlayerInputState s, int targetSlot, float cooldown)
    {
        // A blocked press returns Ignore, not Wait, so it is dropped rather than retried.
        if (!s.CanAct || s.Busy || s.TwoHanded)
            return SwitchDecision.Ignore;
        if (targetSlot < 0 || targetSlot >= s.SlotCount || targetSlot == s.CurrentSlot)
            return SwitchDecision.Ignore;

        // Only a valid press that came too soon returns Wait, so the caller can retry it after the
        // cooldown.
        return s.TimeSinceSwitch < cooldown ? SwitchDecision.Wait : SwitchDecision.Switch;
    }

    /// <summary>
    /// Needs at least 0.2 s since the last switch, whatever cooldown DecideSwitch was given.
    /// </summary>
    public static bool CanUnloadScrap(in PlayerInputState s, bool inBuildMode) =>
        s.CanAct && !s.Busy && !inBuildMode && s.TimeSinceSwitch >= DropCooldown;
}
