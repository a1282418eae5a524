using System.Collections.Generic;

namespace ZalleZa.Core;

/// <summary>
/// Position and state of one body; only bodies that are dead and not hidden can be picked.
/// </summary>
public readonly struct CorpseCandidate
{
    public CorpseCandidate(float x, float y, float z, bool isDead, bool isHidden)
    {
        X = x;
        Y = y;
        Z = z;
        IsDead = isDead;
        IsHidden = isHidden;
    }

    public float X { get; }
    public float Y { get; }
    public float Z { get; }
    public bool IsDead { get; }

    public bool IsHidden { get; }
}

public static class CorpsePicker
{
    public const float MaxDistance = 3f;

    // Full 3D distance: the bodies can sit at different heights.
    public static int PickNearest(IReadOnlyList<CorpseCandidate> candidates, float x, float y, float z,
        float maxDistance = MaxDistance)
    {
        // Squared so the loop needs no square root; the default 3 becomes 9.
        float limit = maxDistance * maxDistance;
        // Stays -1 when the list is empty or no body qualifies.
        int picked = -1;
        float best = float.MaxValue;
        for (int i = 0; i < candidates.Count; i++)
        {
            var c = candidates[i];
            if (!c.IsDead || c.IsHidden)
                continue;
            float dx = c.X - x;
            float dy = c.Y - y;
            float dz = c.Z - z;
            float d = dx * dx + dy * dy + dz * dz;
            // A distance exactly at the limit still counts; on equal distances the earlier
            // candidate wins.
            if (d > limit || d >= best)
                continue;
            picked = i;
            best = d;
        }
        return picked;
    }
}

public enum CrosshairPixel
{
    None,
    Outline,
    Fill,
}

// The shape of the crosshair, without UnityEngine.
public static class Crosshair
{
    public const int TextureSize = 16;

    // A plus sign in a square: both bars are two pixels thick, cross at the centre and
    // stop size/8 short of each edge. A one-pixel outline around the fill keeps it
    // readable over any scenery; everything else is left transparent.
    public static CrosshairPixel PixelAt(int x, int y, int size)
    {
        // Fill is tested first, so a fill pixel never turns into outline.
        if (IsFill(x, y, size))
            return CrosshairPixel.Fill;

        // Neighbours include diagonals, so the outline also wraps bar ends and corners.
        for (int ox = -1; ox <= 1; ox++)
        {
            for (int oy = -1; oy <= 1; oy++)
            {
                if (IsFill(x + ox, y + oy, size))
                    return CrosshairPixel.Outline;
            }
        }
        return CrosshairPixel.None;
    }

    private static bool IsFill(int x, int y, int size)
    {
        // Neighbours outside the texture are never fill, so edge pixels can be probed without
        // bounds checks.
        if (x < 0 || y < 0 || x >= size || y >= size)
            return false;

        // For size 16: both bars cover indices 7 and 8 and run from 2 to 13.
        int lo = size / 2 - 1;
        int hi = size / 2;
        int left = size / 8;
        int right = size - 1 - size / 8;
        bool vertical = x >= lo && x <= hi && y >= left && y <= right;
        bool horizontal = y >= lo && y <= hi && x >= left && x <= right;
        return vertical || horizontal;
    }

    public static bool ShouldShow(bool enabled, bool playing, bool inTerminal, bool menuOpen,
        bool interactIconShown)
    {
        return enabled && playing && !inTerminal && !menuOpen && !interactIconShown;
    }
}
