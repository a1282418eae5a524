namespace ZalleZa.Core.Cosmetics;

// What this player knows of the host's points: nothing until the first message arrives.
public sealed class HostCosmeticsState
{
    public bool Known { get; private set; }
    public int Points { get; private set; }
    public bool Enabled { get; private set; }
    public int Percent { get; private set; }

    // The store shows points only once the host said so; before that, and with points off, it
    // keeps the game's credit prices.
    public bool PricesInPoints => Known && Enabled;

    /// <summary>Takes the host's values; true when the store switched between credits and points.</summary>
    public bool Apply(PointsMessage message)
    {
        bool before = PricesInPoints;
        Known = true;
        Points = message.Points;
        Enabled = message.Enabled;
        Percent = message.Percent;
        return before != PricesInPoints;
    }

    /// <summary>Forgets the host (left the session); true when the store goes back to credits.</summary>
    public bool Reset()
    {
        bool before = PricesInPoints;
        Known = false;
        Points = 0;
        Enabled = false;
        Percent = 0;
        return before != PricesInPoints;
    }
}
