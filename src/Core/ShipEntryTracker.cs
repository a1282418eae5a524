namespace ZalleZa.Core;

// Fed every frame; reports the frame a living player enters the ship, once per entry.
public sealed class ShipEntryTracker
{
    private bool _wasInside;

    // A dead player never counts as inside, so coming back to life in the ship counts as entering.
    public bool Update(bool inShip, bool alive)
    {
        bool inside = inShip && alive;
        bool entered = inside && !_wasInside;
        _wasInside = inside;
        return entered;
    }
}
