using System;
using System.Collections.Generic;

namespace ZalleZa.Core;

// When a kill leaves remains: never, at once, or once the death animation has played.
public enum RemainsTiming
{
    None,
    Immediately,
    AfterDeathAnimation,
}

public static class RemainsDeathRule
{
    /// <summary>
    /// Only the host spawns (the box is a network object). An enemy whose object goes away with
    /// the kill (destroyed, or a type destroyed on death) leaves no corpse to wait for, and neither
    /// does a type without a death animation; any other waits for the animation so the box
    /// replaces the corpse. A destroy request on a type that cannot be destroyed is an ordinary death.
    /// </summary>
    public static RemainsTiming Decide(bool isHost, bool enabled, bool deathAnimationEnabled,
        bool wasDestroyed, bool typeCanBeDestroyed, bool destroyOnDeath)
    {
        if (!isHost || !enabled)
            return RemainsTiming.None;
        if ((wasDestroyed && typeCanBeDestroyed) || destroyOnDeath || !deathAnimationEnabled)
            return RemainsTiming.Immediately;
        return RemainsTiming.AfterDeathAnimation;
    }
}

// One box per death: the game may report the same kill more than once.
public sealed class RemainsLedger
{
    private readonly HashSet<ulong> _claimed = new();

    public bool TryClaim(ulong key) => _claimed.Add(key);

    public void Clear() => _claimed.Clear();
}

public static class ValueRoller
{
    /// <summary>
    /// The config clamps min and max each on its own, so they may arrive swapped; both ends are
    /// included. Long arithmetic keeps int.MaxValue as an upper end from overflowing.
    /// </summary>
    public static int Roll(int min, int max, Random rng)
    {
        int low = Math.Min(min, max), high = Math.Max(min, max);
        long span = (long)high - low + 1;
        return (int)(low + (long)(rng.NextDouble() * span));
    }
}

// A side of the unit box that carries the name: its centre and its rotation in degrees.
public sealed class LabelFace
{
    public LabelFace(float x, float y, float z, float rotX, float rotY)
    {
        X = x; Y = y; Z = z; RotX = rotX; RotY = rotY;
    }

    public float X { get; }
    public float Y { get; }
    public float Z { get; }
    public float RotX { get; }
    public float RotY { get; }
}

public static class RemainsLabel
{
    // Just past the half side, so the text never fights the box's surface for the same depth.
    private const float Offset = 0.501f;

    /// <summary>
    /// A world-space canvas reads right when seen against its forward axis, so each face's
    /// forward points into the box: the front (+Z) turns 180, the right (+X) -90, the left 90,
    /// and the top tilts 90 about X to look down.
    /// </summary>
    public static IReadOnlyList<LabelFace> Faces { get; } = new[]
    {
        new LabelFace(0f, 0f, Offset, 0f, 180f),
        new LabelFace(0f, 0f, -Offset, 0f, 0f),
        new LabelFace(Offset, 0f, 0f, 0f, -90f),
        new LabelFace(-Offset, 0f, 0f, 0f, 90f),
        new LabelFace(0f, Offset, 0f, 90f, 0f),
    };

    // The monster's name; monsters of other mods show the generic word.
    public static string TextFor(MonsterEntry entry, Language language) =>
        language == Language.English ? entry.DisplayName : entry.PortugueseName;
}
