namespace ZalleZa.Core.Cosmetics;

// Why the host's total changed; sent with every message, so the values are part of the wire format.
public enum PointsReason : byte { Sync = 0, Sale = 1, Purchase = 2, Reset = 3 }

// What the host tells every player: the new total, the change, why, and the host's own settings
// (clients follow the host's switch and percentage, not their own).
public readonly struct PointsMessage
{
    public PointsMessage(int points, int delta, PointsReason reason, bool enabled, int percent)
    {
        Points = points;
        Delta = delta;
        Reason = reason;
        Enabled = enabled;
        Percent = percent;
    }

    public int Points { get; }
    public int Delta { get; }
    public PointsReason Reason { get; }
    public bool Enabled { get; }
    public int Percent { get; }
}
